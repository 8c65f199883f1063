/*
 * Manages replacement offers for absent teachers that are sent to candidate teachers by SMS and
 * answered by reply. Adding an offer texts each offered teacher not yet sent to, and stores the
 * returned message ID on that teacher's record. An inbound reply is matched to its offer through
 * that message ID, so replies only work for teachers an earlier send marked as sent. A Y reply
 * assigns the teacher to the replacement and texts everyone involved, while withdrawing an offer
 * texts all sent recipients. SendOfferUpdate looks up each recipient's mobile, sends one batch and
 * marks the successful recipients.
 */
using System.Linq;
using System;
using SelteRia.Model.Daily;
using System.Collections.Generic;
using SelteRia.Model;
using AutoMapper;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;
using ZenvaFen.Security.Errors;
using ZenvaFen.Session;
using System.Threading.Tasks;
using ZenvaFen;
using SelteRia.DBData.Primary.Model;
using System.Diagnostics;

namespace SelteRia.Business.DailyOrganiser
{
    public class TeacherReplacementOfferData
    {
        /// <summary>
        /// Runs the calendar access check before opening the context. Completed offers are
        /// included, withdrawn ones are not. An offer is kept when its replacement belongs to an
        /// absence on this calendar whose date matches on the day only, so times on either value
        /// are ignored.
        /// </summary>
        public static async Task<IEnumerable<SelteRia.DBData.Primary.Model.DO_TeacherReplacementOffer>> ListTeacherReplacementOffers(int calendarId, DateTime date, int requestorId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, requestorId);

            using var db = new TDSContext(TDSContext.ConnectionType.Primary, false, true);

            return await db.DO_TeacherReplacementOffers
                .Include(o => o.OfferedTeachers)
                .Where(o => !o.Withdrawn && db.DO_TeacherAbsences.Any(a => a.CalendarID == calendarId && a.Date.Date == date.Date
                    && a.DO_TeacherReplacements.Any(r => r.Id == o.TeacherReplacementID)))
                .ToArrayAsync();
        }

        /// <summary>
        /// Returns true whenever an open offer holds this message ID, even if the reply changed
        /// nothing. Returns false when no offer is found, or when the matching offer is already
        /// completed or withdrawn.
        /// </summary>
        public static async Task<bool> ProcessMessageResponse(string messageId, string response)
        {
            using var db = new TDSContext(TDSContext.ConnectionType.Primary, false, true);

            var offer = await db.DO_TeacherReplacementOffers.Include(a => a.OfferedTeachers).Where(a => !a.Completed && !a.Withdrawn && a.OfferedTeachers.Any(a => a.MessageID == messageId)).FirstOrDefaultAsync();

            if (offer != null)
            {
                var teacher = offer.OfferedTeachers.First(a => a.MessageID == messageId);

                // Only the first character counts, after upper-casing, so "yes" reads as 'Y' and
                // "no thanks" as 'N'. Any other first letter falls through with no change.
                switch (response.ToUpper()[0])
                {
                    case 'N':
                        teacher.Rejected = true;
                        await db.SaveChangesAsync();
                        break;
                    case 'Y':
                        // The absence supplies the calendar and date for the assignment and the
                        // notices. If it is missing, nothing is changed or saved.
                        var absence = await db.DO_TeacherAbsences.Include(a => a.DO_TeacherReplacements).Where(a => a.DO_TeacherReplacements.Any(b => b.Id == offer.TeacherReplacementID)).FirstOrDefaultAsync();

                        if (absence != null)
                        {
                            teacher.Accepted = true;
                            offer.ReplacementTeacherCode = teacher.TeacherCode;
                            offer.AcceptedOn = DateTime.UtcNow;
                            offer.Completed = true;

                            // The assignment runs before the offer's own changes are saved, and it
                            // is made under the identity of the offer's creator rather than the
                            // replying teacher.
                            await TeacherReplacementData.AssignReplacementTeacher(absence.CalendarID, absence.Date.Date, new SelteRia.Model.Daily.ReplacementTeacherAssignment()
                            {
                                ReplacementID = offer.TeacherReplacementID,
                                TeacherCode = offer.ReplacementTeacherCode,
                                AllInComposite = true,
                            }, offer.CreatedBy);

                            // Saves the acceptance before any notices go out, so a failed send
                            // cannot undo it.
                            await db.SaveChangesAsync();

                            var school = await db.Schools.Join(db.DO_Calendars, a => a.ID, b => b.SchoolID, (a, b) => new { a, b }).Where(a => a.b.Id == absence.CalendarID).Select(a => a.a).FirstOrDefaultAsync();

                            // Recipients are already marked as sent, so SendOfferUpdate keeps
                            // their stored message IDs. A later reply to the original text can
                            // still find this offer, but it is now completed and is skipped.
                            var recipients = offer.OfferedTeachers.Where(a => a.Sent && a.MessageID != messageId);
                            await SendOfferUpdate(recipients, $"{school.DisplayName} replacement {offer.Message} on {absence.Date.Date.ToString("d MMM")} is no longer available");

                            // The accepting teacher is picked by message ID and gets a separate
                            // confirmation text.
                            recipients = offer.OfferedTeachers.Where(a => a.Sent && a.MessageID == messageId);
                            await SendOfferUpdate(recipients, $"You have been assigned {school.DisplayName} replacement {offer.Message} on {absence.Date.Date.ToString("d MMM")}");
                        }

                        break;
                }

                return true;

            }

            return false;
        }
        /// <summary>
        /// Handles both a new offer (Id 0) and an existing offer that is being sent to more
        /// teachers. The absence lookup ties the replacement back to its date and throws when it is
        /// missing.
        /// </summary>
        public static async Task<DO_TeacherReplacementOffer> AddTeacherReplacementOffer(DO_TeacherReplacementOffer offer, int requestorId)
        {
            await DataAccessSecurity.CheckUserHasAccess_TeacherReplacements(offer.TeacherReplacementID, requestorId);
            using var db = new TDSContext(TDSContext.ConnectionType.Primary, false, true);

            var absence = await db.DO_TeacherAbsences.Include(a => a.DO_TeacherReplacements)
                .Where(a => a.DO_TeacherReplacements.Any(b => b.Id == offer.TeacherReplacementID)).FirstOrDefaultAsync();

            if (absence != null)
            {
                offer.Withdrawn = false;

                // A new offer is added to the context, so the Sent and MessageID values that
                // SendOfferUpdate sets on its teacher records are saved with it.
                if (offer.Id == 0)
                {
                    offer.Completed = false;
                    offer.AcceptedOn = null;
                    offer.ReplacementTeacherCode = null;
                    offer.CreatedOn = DateTime.UtcNow;
                    offer.CreatedBy = requestorId;

                    db.DO_TeacherReplacementOffers.Add(offer);
                }

                // The school name comes from the session's SchoolID claim, not from the absence's
                // calendar as in the other methods.
                var school = await SchoolData.GetSchool((SessionAccess.GetClaim<int>("SchoolID")), SessionAccess.UserID);

                // [NAME] is replaced with each recipient's first name at send time, and the Y/N
                // prompt is what ProcessMessageResponse parses.
                string message = $"Hello [NAME], {school.DisplayName} replacement available, {offer.Message} on {absence.Date.Date.ToString("d MMM")}, reply Accept(Y)/Reject(N)";

                // Only teachers not yet sent to are texted, so repeating the call does not resend
                // to earlier recipients.
                var sendingTeachers = offer.OfferedTeachers.Where(a => !a.Sent).ToArray();

                if (sendingTeachers.Any())
                {
                    await SendOfferUpdate(sendingTeachers, message);

                    // Existing offer has been continued for a further period
                    if (offer.Id > 0)
                    {
                        // The incoming offer object is not tracked by this context, so send
                        // results are copied onto the stored offer. FirstAsync throws when the Id
                        // and replacement pair does not match a stored offer.
                        var dbOffer = await db.DO_TeacherReplacementOffers.Include(a => a.OfferedTeachers).FirstAsync(a => a.Id == offer.Id && a.TeacherReplacementID == offer.TeacherReplacementID);

                        foreach (var sentTeacher in sendingTeachers)
                        {
                            // Teachers whose send failed are not saved here, so a later call will
                            // try them again.
                            if (sentTeacher.Sent)
                            {
                                // Stored teacher rows are matched by TeacherCode. An unknown
                                // teacher is added, while an existing row only takes the new Sent
                                // flag and message ID.
                                var dbTeacher = dbOffer.OfferedTeachers.FirstOrDefault(a => a.TeacherCode == sentTeacher.TeacherCode);

                                if (dbTeacher == null)
                                    dbOffer.OfferedTeachers.Add(sentTeacher);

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
                throw new Exception("The absence for this replacement could not be found");

            return offer;
        }

        /// <summary>
        /// Throws InvalidInputException if the offer is missing, already withdrawn, or both
        /// accepted and completed.
        /// </summary>
        public static async Task<DO_TeacherReplacementOffer> WithdrawTeacherReplacementOffer(DO_TeacherReplacementOffer offer, int requestorId)
        {
            await DataAccessSecurity.CheckUserHasAccess_TeacherReplacements(offer.TeacherReplacementID, requestorId);

            using var db = new TDSContext(TDSContext.ConnectionType.Primary, false, true);

            var dbOffer = await db.DO_TeacherReplacementOffers.Where(a => a.Id == offer.Id && a.TeacherReplacementID == offer.TeacherReplacementID).FirstOrDefaultAsync();

            if (dbOffer == null) throw new InvalidInputException("Could not find replacement offer");
            if (dbOffer.AcceptedOn.HasValue && dbOffer.Completed) throw new InvalidInputException("This replacement offer has been accepted and completed");
            if (dbOffer.Withdrawn) throw new InvalidInputException("This replacement offer has already been withdrawn");

            var absence = await db.DO_TeacherAbsences.Include(a => a.DO_TeacherReplacements).Where(a => a.DO_TeacherReplacements.Any(b => b.Id == offer.TeacherReplacementID)).FirstOrDefaultAsync();

            if (absence != null)
            {
                // Marking the offer completed as well as withdrawn keeps ProcessMessageResponse
                // from matching later replies to it.
                dbOffer.Withdrawn = true;
                dbOffer.Completed = true;

                // Saves before sending the notice, so the withdrawal stands even if the SMS fails.
                await db.SaveChangesAsync();

                var school = await db.Schools.Join(db.DO_Calendars, a => a.ID, b => b.SchoolID, (a, b) => new { a, b }).Where(a => a.b.Id == absence.CalendarID).Select(a => a.a).FirstOrDefaultAsync();

                // Recipients come from the caller's offer, because the stored offer is loaded
                // without its teacher records.
                var recipients = offer.OfferedTeachers.Where(a => a.Sent);

                await SendOfferUpdate(recipients, $"{school.DisplayName} replacement {offer.Message} on {absence.Date.Date.ToString("d MMM")} is no longer available");
            }

            else
                throw new Exception("The absence for this replacement could not be found");

            return offer;
        }

        /// <summary>
        /// Pairs the first name used for [NAME] with the mobile number a recipient's record
        /// resolves to.
        /// </summary>
        private class TeacherDetails
        {
            public string FirstName { get; set; }
            public string Mobile { get; set; }
            public TeacherDetails(string firstName, string mobile)
            {
                FirstName = firstName; Mobile = mobile;
            }
        }

        /// <summary>
        /// Send failures inside the try block are traced and swallowed. A missing account SID or an
        /// unknown recipient type still throws out to the caller. It returns at once for an empty
        /// recipient list, before any settings are read.
        /// </summary>
        private static async Task SendOfferUpdate(IEnumerable<DO_TeacherReplacementOfferTeacher> recipients, string message)
        {
            if (!recipients.Any()) return;

            var accountSID = await SettingsData.GetGlobalSetting("SMSAccountSID");
            var authToken = await SettingsData.GetGlobalSetting("SMSAuthToken");
            var fromNumber = await SettingsData.GetGlobalSetting("SMSNumber");

            if (String.IsNullOrEmpty(accountSID)) throw new Exception("SMS configuration is not correct");

            Dictionary<DO_TeacherReplacementOfferTeacher, TeacherDetails> teacherNumbers = new Dictionary<DO_TeacherReplacementOfferTeacher, TeacherDetails>();

            foreach (var teacher in recipients)
            {
                var teacherDetails = await GetContextPhoneNumber(teacher);

                // Recipients with no mobile number are skipped and stay unsent.
                if (!String.IsNullOrEmpty(teacherDetails.Mobile))
                {
                    teacherDetails.Mobile = teacherDetails.Mobile.Replace(" ", "").Replace(" ", "").Replace(" ", "");

                    // A number beginning with 04 loses its leading 0 and gets +61 in front, so
                    // "0412345678" becomes "+61412345678".
                    if (teacherDetails.Mobile.StartsWith("04")) teacherDetails.Mobile = "+61" + teacherDetails.Mobile.Substring(1, teacherDetails.Mobile.Length - 1);

                    teacherNumbers.Add(teacher, teacherDetails);
                }
            }

            if (teacherNumbers.Any())
            {
                try
                {
                    // An empty configured number sends a null source. Each message body gets that
                    // recipient's first name.
                    var response = await DespatchSMSAync(accountSID, authToken, fromNumber, teacherNumbers.Select(a => new ZenvaFen.ClickSend.Message() { Source = String.IsNullOrEmpty(fromNumber) ? null : fromNumber, Body = message.Replace("[NAME]", a.Value.FirstName), To = a.Value.Mobile }));

                    // Any reply other than HTTP 200 leaves every recipient unsent.
                    if (response.HttpCode == 200)
                    {
                        foreach (var teacher in teacherNumbers)
                        {
                            // Recipients that were already sent keep their first message ID, which
                            // ProcessMessageResponse depends on.
                            if (!teacher.Key.Sent)
                            {
                                // Results are matched to recipients by normalised mobile number,
                                // and only a SUCCESS status marks the teacher as sent.
                                var teacherResponse = response.Data.Messages.FirstOrDefault(a => a.To == teacher.Value.Mobile);

                                if (teacherResponse?.Status == "SUCCESS")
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
                    Trace.TraceError(ex.Message);
                }
            }
        }

        /// <summary>
        /// Chooses the source record from the recipient type and throws for any other type. A user
        /// or archive teacher with no mobile gives a null or empty number, which the caller skips.
        /// </summary>
        private static async Task<TeacherDetails> GetContextPhoneNumber(DO_TeacherReplacementOfferTeacher recipient)
        {
            switch (recipient.Type)
            {

                case Messaging.Types.RecipientType.User:

                    var user = await UserData.GetUser(recipient.TeacherID, 1, false);
                    return new TeacherDetails(user.FirstName, user.Numbers.FirstOrDefault(a => a.Type == NORLAVEX_Number.NumberType.Mobile)?.Number);

                case Messaging.Types.RecipientType.Teacher:

                    var teacher = await TeacherData.GetTeacher(recipient.TeacherID, 1);
                    return new TeacherDetails(teacher.FirstName, teacher.Numbers.FirstOrDefault(a => a.Type == NORLAVEX_Number.NumberType.Mobile)?.Number ?? "");

                case Messaging.Types.RecipientType.EmergencyTeacher:

                    var emergencyTeacher = await EmergencyTeacherData.GetEmergencyTeacher(recipient.TeacherID, 1);
                    return new TeacherDetails(emergencyTeacher.FirstName, emergencyTeacher.Mobile);

                case Messaging.Types.RecipientType.ArchiveTeacher:

                    var archiveTeacher = await TDArchiveData.Teachers_Single(recipient.TeacherID, 1);
                    return new TeacherDetails(archiveTeacher.FirstName, archiveTeacher.Mobile);

                default:
                    throw new Exception("Phone number not found");
            }
        }

        /// <summary>
        /// The account SID and auth token are used as the connector's username and password, and
        /// all messages are sent in one collection.
        /// </summary>
        private static async Task<ZenvaFen.ClickSend.ClickSendResponse> DespatchSMSAync(string accountSID, string authToken, string fromNumber, IEnumerable<ZenvaFen.ClickSend.Message> messages)
        {
            var smsApi = new ZenvaFen.ClickSend.ClickSendConnector()
            {
                Username = accountSID,
                Password = authToken
            };

            return await smsApi.SmsSend(new ZenvaFen.ClickSend.MessageCollection()
            {
                Messages = new List<ZenvaFen.ClickSend.Message>(messages)
            });
        }

    }
}
