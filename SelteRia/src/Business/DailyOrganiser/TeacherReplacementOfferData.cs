/*
 * Sends SMS offers of replacement work to teachers for an absence, and records their replies and
 * acceptances. Offers go out through SendOfferUpdate, which looks up each recipient's first name
 * and mobile, sends one ClickSend batch, and marks a recipient Sent with the returned MessageID
 * only when the send succeeds. ProcessMessageResponse later finds the recipient by that MessageID,
 * so the ID must be saved before a reply can be matched. The first "Y" reply fixes the replacement
 * teacher, then two stored procedures record the absence detail and build its rota entries. Each
 * public method opens and disposes its own primary-database context.
 */
using Microsoft.EntityFrameworkCore;
using System.Diagnostics;
using System.Threading.Tasks;
using System;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Model.Daily;
using SelteRia.Model.TDArchive;
using SelteRia.Model;
using ZenvaFen.ClickSend;
using static SelteRia.Messaging.Types;
using Microsoft.IdentityModel.Tokens;
using ZenvaFen.Communication;
using ZenvaFen;
using ZenvaFen.Session;

namespace SelteRia.Business.DailyOrganiser;

public class TeacherReplacementOfferData
{
    /// <summary>
    /// Returns every offer whose absence is on the given calendar and day, with its replacement,
    /// absence and offered teachers loaded. The time part of date is dropped, so any time on that
    /// day matches, and results come back in Id order.
    /// </summary>
    public static async Task<IEnumerable<DO_TeacherReplacementOffer>> ListTeacherReplacementOffers(int calendarId, DateTime date, int requestorId)
    {
        using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
        {
            return await db.DO_TeacherReplacementOffers
                .Include(a => a.TeacherReplacement)
                .Include(a => a.TeacherReplacement.TeacherAbsence)
                .Include(a => a.OfferedTeachers)
                .Where(a => a.TeacherReplacement.TeacherAbsence.CalendarID == calendarId &&
                a.TeacherReplacement.TeacherAbsence.Date == date.Date)
                .OrderBy(a => a.Id)
                .ToArrayAsync();
        }
    }

    /// <summary>
    /// Handles an SMS reply by matching its MessageID to an offered teacher. It always returns
    /// true, even when no teacher has that MessageID; such a reply is ignored and nothing is saved.
    /// </summary>
    public static async Task<bool> ProcessMessageResponse(string messageId, string response)
    {
        using(TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
        {
            DO_TeacherReplacementOfferTeacher? offerTeacher = await db.DO_TeacherReplacementOfferTeachers
                .Where(a => a.MessageID == messageId)
                .FirstOrDefaultAsync();

            if (offerTeacher != null)
            {
                // Every reply is stored as received, but only an exact "Y" can accept; "y" or "N"
                // is only recorded.
                offerTeacher.Response = response;
                offerTeacher.ResponseReceivedOn = DateTime.UtcNow;

                //first accepted offer wins
                if (response == "Y") {

                    DO_TeacherReplacementOffer? offer = await db.DO_TeacherReplacementOffers
                        .FirstOrDefaultAsync(a => a.Id == offerTeacher.OfferID);

                    if(offer != null)
                    {
                        // AcceptedOn being null means nobody has accepted yet, so the first "Y"
                        // takes the offer; later "Y" replies keep their response but change
                        // neither the offer nor the rota.
                        if(offer.AcceptedOn == null)
                        {
                            offer.AcceptedOn = DateTime.UtcNow;
                            offer.ReplacementTeacherCode = offerTeacher.TeacherCode;

                            DO_TeacherAbsence? absence = await db.DO_TeacherAbsences
                                .Include(a => a.DO_TeacherReplacements)
                                .FirstOrDefaultAsync(a => a.DO_TeacherReplacements.Any(b => b.Id == offer.TeacherReplacementID));

                            if(absence != null)
                            {
                                School? school = await db.Schools.Where(a => a.CalendarID == absence.CalendarID).FirstOrDefaultAsync();

                                if(school != null)
                                {
                                    // The action "C" and type 'R' go to the procedure as given;
                                    // its scalar result is read as the new detail's id and passed
                                    // on to the second procedure.
                                    TdsStoredProcedure sp = new TdsStoredProcedure("SP_DO_PROCESS_TEACH_ABSENCE_DETAIL");
                                    sp.AddBatchParameter("@ACTION", "C");
                                    sp.AddBatchParameter("@DATE", absence.Date);
                                    sp.AddBatchParameter("@TYPE", 'R');
                                    sp.AddBatchParameter("@TTCODE", 0);
                                    sp.AddBatchParameter("@TEACHER", offerTeacher.TeacherCode);
                                    sp.AddBatchParameter("@PERIODS", absence.Periods);
                                    // The replacement type is sent as the first character of its
                                    // enum name, e.g. a value named "Casual" becomes 'C'.
                                    sp.AddBatchParameter("@REPL_TYPE", offer.ReplacementType.ToString()[0]);
                                    sp.AddBatchParameter("@APPROVED_BY", "Teacher");
                                    sp.AddBatchParameter("@SCHOOL", school.SchoolNo);

                                    string result = await sp.ExecuteScalarAsync(db);

                                    // An empty result skips the rota step, but AcceptedOn and
                                    // ReplacementTeacherCode set above are still saved by the
                                    // final SaveChangesAsync.
                                    if(!result.IsNullOrEmpty())
                                    {
                                        // needs to happen before the sql to create the rota entries, just in case...
                                        offerTeacher.Response = "Processed";

                                        await db.SaveChangesAsync();

                                        TdsStoredProcedure sp2 = new TdsStoredProcedure("SP_DO_DAILY_ORGANISER_SINGLE_PROCESSING");
                                        sp2.AddBatchParameter("@DATE", absence.Date);
                                        // Convert.ToInt32 throws if the scalar result is not
                                        // numeric, which ends the method before the final save.
                                        sp2.AddBatchParameter("@DETAIL_ID", Convert.ToInt32(result));
                                        sp2.AddBatchParameter("@DETAIL_ACTION", "C");
                                        sp2.AddBatchParameter("@TYPE", 'R');
                                        sp2.AddBatchParameter("@TTCODE", 0);
                                        sp2.AddBatchParameter("@PERIODS", absence.Periods);
                                        sp2.AddBatchParameter("@REPL_TYPE", offer.ReplacementType.ToString()[0]);
                                        sp2.AddBatchParameter("@SCHOOL", school.SchoolNo);

                                        DODailyOrganiserSPResult[] spresult = await sp2.ExecuteAsync<DODailyOrganiserSPResult>(db);
                                    }
                                }
                            }
                        }

                        // FirstAsync throws when no school or absence matches, unlike the
                        // FirstOrDefault lookups in the acceptance step. This part runs for every
                        // "Y" reply, not only the one that won the offer.
                        School school2 = await db.Schools.Where(a => a.CalendarID == offer.CalendarID).FirstAsync();
                        DO_TeacherAbsence absence2 = await db.DO_TeacherAbsences
                            .Include(a => a.DO_TeacherReplacements)
                            .Where(a => a.DO_TeacherReplacements.Any(b => b.Id == offer.TeacherReplacementID))
                            .FirstAsync();

                        string message = $"Hello [NAME], Your replacement at {school2.ShortName} on {absence2.Date.ToString("d MMM")} has been confirmed.";

                        // Only the teacher who holds the offer gets the confirmation. Because this
                        // test also runs on a repeated "Y" from that teacher, it sends them the
                        // confirmation again. A teacher who accepted too late gets no message.
                        if (offer.ReplacementTeacherCode == offerTeacher.TeacherCode)
                            await SendOfferUpdate(new[] { offerTeacher }, message);
                    }
                }

                // Saves the stored response and any acceptance. When the stored procedures ran,
                // much of this was already saved at the earlier SaveChangesAsync.
                await db.SaveChangesAsync();
            }
            return true;
        }
    }

    /// <summary>
    /// Creates a new offer when Id is 0, or adds recipients to an existing offer, then texts every
    /// offered teacher not yet marked Sent. The access check runs first and is expected to throw
    /// when the requestor may not act on this replacement.
    /// </summary>
    public static async Task<DO_TeacherReplacementOffer> AddTeacherReplacementOffer(DO_TeacherReplacementOffer offer, int requestorId)
    {
        await DataAccessSecurity.CheckTeacherReplacementAccess(offer.TeacherReplacementID, requestorId);

        using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, true))
        {
            DO_TeacherAbsence? absence = await db.DO_TeacherAbsences
                .Include(a => a.DO_TeacherReplacements)
                .Where(a => a.DO_TeacherReplacements.Any(b => b.Id == offer.TeacherReplacementID))
                .FirstOrDefaultAsync();

            if (absence != null)
            {
                // Every call clears Withdrawn, so sending again to a withdrawn offer makes it
                // active again.
                offer.Withdrawn = false;

                // A new offer starts with no acceptance and is added to the context. The Sent
                // flags set by SendOfferUpdate on its teachers are then saved with it.
                if (offer.Id == 0)
                {
                    offer.Completed = false;
                    offer.AcceptedOn = null;
                    offer.ReplacementTeacherCode = null;
                    offer.CreatedOn = DateTime.UtcNow;
                    offer.CreatedBy = requestorId;

                    db.DO_TeacherReplacementOffers.Add(offer);
                }

                // The school comes from the session's SchoolID claim and user, not from the
                // absence, so the offer text names the requestor's school.
                TDS_School school = await SchoolData.GetSchool(SessionAccess.GetClaim<int>("SchoolID"), SessionAccess.UserID);

                string message = $"Hello [NAME], {school.DisplayName} replacement available, {offer.Message} on {absence.Date.Date.ToString("d MMM")}, reply Accept(Y)/Reject(N)";

                // Teachers already marked Sent are skipped, so calling again sends only to newly
                // added recipients.
                DO_TeacherReplacementOfferTeacher[] sendingTeachers = offer.OfferedTeachers.Where(a => !a.Sent).ToArray();

                if (sendingTeachers.Any())
                {
                    await SendOfferUpdate(sendingTeachers, message);

                    // An existing offer passed in is not tracked by this context. Its loaded copy
                    // is updated instead: a sent teacher is added if absent, or its Sent and
                    // MessageID are copied over. Recipients whose send failed are not added to a
                    // saved offer.
                    if (offer.Id > 0)
                    {
                        DO_TeacherReplacementOffer dbOffer = await db.DO_TeacherReplacementOffers
                            .Include(a => a.OfferedTeachers)
                            .FirstAsync(a => a.Id == offer.Id);

                        foreach (DO_TeacherReplacementOfferTeacher sentTeacher in sendingTeachers)
                        {
                            if (sentTeacher.Sent)
                            {
                                DO_TeacherReplacementOfferTeacher? dbTeacher = dbOffer.OfferedTeachers.FirstOrDefault(a => a.TeacherCode == sentTeacher.TeacherCode);

                                if (dbTeacher == null)
                                {
                                    dbOffer.OfferedTeachers.Add(sentTeacher);
                                }
                                else
                                {
                                    dbTeacher.Sent = sentTeacher.Sent;
                                    dbTeacher.MessageID = sentTeacher.MessageID;
                                }
                            }
                        }
                    }
                }

                await db.SaveChangesAsync();
            }
            else
            {
                throw new Exception("The absence for this replacement could not be found");
            }
        }

        return offer;
    }

    /// <summary>
    /// Marks the offer and its texted recipients withdrawn, saves, then tells those recipients by
    /// SMS. When no stored offer has the given Id, nothing happens and the offer passed in is
    /// returned unchanged.
    /// </summary>
    public static async Task<DO_TeacherReplacementOffer> WithdrawTeacherReplacementOffer(DO_TeacherReplacementOffer offer, int requestorId)
    {
        using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
        {
            DO_TeacherAbsence? absence = await db.DO_TeacherAbsences
                .Include(a => a.DO_TeacherReplacements)
                .Where(a => a.DO_TeacherReplacements.Any(b => b.Id == offer.TeacherReplacementID))
                .FirstOrDefaultAsync();

            if (absence != null)
            {
                DO_TeacherReplacementOffer? dbOffer = await db.DO_TeacherReplacementOffers
                    .Include(a => a.OfferedTeachers)
                    .Where(a => a.Id == offer.Id)
                    .FirstOrDefaultAsync();

                if (dbOffer != null)
                {
                    // The flag is copied from the caller's offer, while WithdrawnOn and
                    // WithdrawnBy are always set to now and to the requestor.
                    dbOffer.Withdrawn = offer.Withdrawn;
                    dbOffer.WithdrawnOn = DateTime.UtcNow;
                    dbOffer.WithdrawnBy = requestorId;

                    // Only recipients who were sent the offer and not yet withdrawn are chosen. A
                    // later withdrawal therefore never texts the same teacher twice, and unsent
                    // recipients get no message.
                    DO_TeacherReplacementOfferTeacher[] toWithdraw = dbOffer.OfferedTeachers.Where(a => a.Sent && !a.Withdrawn).ToArray();

                    foreach (DO_TeacherReplacementOfferTeacher withdrawTeacher in toWithdraw)
                    {
                        withdrawTeacher.Withdrawn = true;
                    }

                    // The withdrawal is saved before the SMS goes out, so a failed send still
                    // leaves it recorded.
                    await db.SaveChangesAsync();

                    School school = await db.Schools.Where(a => a.CalendarID == absence.CalendarID).FirstAsync();

                    string message = $"A work opportunity on {absence.Date.Date.ToString("d MMM")} at {school.ShortName} has been withdrawn.";

                    await SendOfferUpdate(toWithdraw, message);
                }
            }
            else
            {
                throw new Exception("The absence for this replacement could not be found");
            }
        }

        return offer;
    }

    /// <summary>
    /// Sends one SMS per recipient with a usable mobile. On a 200 reply, each recipient not yet
    /// Sent is marked Sent with its MessageID. It changes only the entities; the caller must save
    /// them.
    /// </summary>
    private static async Task SendOfferUpdate(IEnumerable<DO_TeacherReplacementOfferTeacher> recipients, string message)
    {
        if (!recipients.Any()) return;

        string? accountSID = await SettingsData.GetGlobalSetting("SMSAccountSID");
        string? authToken = await SettingsData.GetGlobalSetting("SMSAuthToken");
        string? fromNumber = await SettingsData.GetGlobalSetting("SMSNumber");

        // Only the account SID is checked, and it is checked before any lookup, so a missing SID
        // stops the whole send with an exception.
        if (accountSID == null || accountSID.Length == 0) throw new Exception("SMS configuration is not correct");

        Dictionary<DO_TeacherReplacementOfferTeacher, TeacherDetails> teacherNumbers = new Dictionary<DO_TeacherReplacementOfferTeacher, TeacherDetails>();

        foreach (DO_TeacherReplacementOfferTeacher teacher in recipients)
        {
            // A lookup failure, including an unknown recipient type, is thrown from here. It is
            // outside the try below, so it reaches the caller.
            TeacherDetails teacherDetails = await GetContextPhoneNumber(teacher);

            // Recipients with no mobile (null or empty) are skipped and stay unsent.
            if (!string.IsNullOrEmpty(teacherDetails.Mobile))
            {
                // Spaces are removed. Then a local "04" number becomes international, e.g. "0412
                // 345 678" → "0412345678" → "+61412345678", because Substring drops only the
                // leading zero.
                teacherDetails.Mobile = teacherDetails.Mobile.Replace(" ", "").Replace(" ", "").Replace(" ", "");

                if (teacherDetails.Mobile.StartsWith("04"))
                    teacherDetails.Mobile = "+61" + teacherDetails.Mobile.Substring(1, teacherDetails.Mobile.Length - 1);

                teacherNumbers.Add(teacher, teacherDetails);
            }
        }

        if (teacherNumbers.Any())
        {
            try
            {
                // All messages go out in one request. [NAME] in the text is replaced by each
                // recipient's first name, and an empty sender number is sent as null.
                ClickSendResponse response = await DespatchSMSAync(accountSID, authToken, fromNumber, teacherNumbers.Select(a =>
                {
                    return new Message() { Source = fromNumber.IsNullOrEmpty() ? null : fromNumber, Body = message.Replace("[NAME]", a.Value.FirstName), To = a.Value.Mobile };
                }));

                if (response.HttpCode == 200)
                {
                    foreach (var teacher in teacherNumbers)
                    {
                        if (!teacher.Key.Sent)
                        {
                            // Results are matched back by destination number. If two recipients
                            // share a mobile, both take the first matching MessageID.
                            MessageResponse? teacherResponse = response.Data.Messages.FirstOrDefault(a => a.To == teacher.Value.Mobile);

                            if (teacherResponse != null && teacherResponse.Status == "SUCCESS")
                            {
                                teacher.Key.Sent = true;
                                teacher.Key.MessageID = teacherResponse.MessageID;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Send failures are only traced, not rethrown. The recipients stay unsent and are
                // picked up by a later AddTeacherReplacementOffer call.
                Trace.TraceError(ex.Message);
            }
        }
    }

    /// <summary>
    /// Holds the name and mobile used for one message. Mobile is rewritten in place when the number
    /// is normalised.
    /// </summary>
    private class TeacherDetails
    {
        public string FirstName { get; set; }

        public string Mobile { get; set; }

        public TeacherDetails(string firstName, string mobile)
        {
            this.FirstName = firstName;
            this.Mobile = mobile;
        }
    }

    /// <summary>
    /// Finds the name and mobile in the store that matches the recipient's type, using TeacherID as
    /// the key in each case. A User with no mobile number gives null, and a Teacher with none gives
    /// an empty string; the caller skips both.
    /// </summary>
    private static async Task<TeacherDetails> GetContextPhoneNumber(DO_TeacherReplacementOfferTeacher recipient)
    {
        switch (recipient.Type)
        {
            case RecipientType.User:
                SelteRia.Model.User teacher = await UserData.GetUser(recipient.TeacherID, 1, false);
                return new TeacherDetails(teacher.FirstName, teacher.Numbers.FirstOrDefault(a => a.Type == SelteRia.Model.NORLAVEX_Number.NumberType.Mobile)?.Number);
            case RecipientType.Teacher:
                SelteRia.Model.Teacher stTeacher = await TeacherData.GetTeacher(recipient.TeacherID, 1);
                return new TeacherDetails(stTeacher.FirstName, stTeacher.Numbers.FirstOrDefault(a => a.Type == SelteRia.Model.NORLAVEX_Number.NumberType.Mobile)?.Number ?? "");
            case RecipientType.EmergencyTeacher:
                EmergencyTeacher emTeacher = await EmergencyTeacherData.GetEmergencyTeacher(recipient.TeacherID, 1);
                return new TeacherDetails(emTeacher.FirstName, emTeacher.Mobile);
            case RecipientType.ArchiveTeacher:
                TDS_TeachersArchive archiveTeacher = await TDArchiveData.Teachers_Single(recipient.TeacherID, 1);
                return new TeacherDetails(archiveTeacher.FirstName, archiveTeacher.Mobile);
            default:
                throw new Exception("Phone number not found");
        }
    }

    /// <summary>
    /// Sends the batch through ClickSend, using the account SID as the username and the auth token
    /// as the password; fromNumber goes unused here because each message already carries its own
    /// Source.
    /// </summary>
    private static async Task<ClickSendResponse> DespatchSMSAync(string accountSID, string authToken, string fromNumber, IEnumerable<Message> messages)
    {
        ClickSendConnector smsApi = new ClickSendConnector()
        {
            Username = accountSID,
            Password = authToken
        };

        return await smsApi.SmsSend(new MessageCollection()
        {
            Messages = new List<Message>(messages)
        });
    }
}
