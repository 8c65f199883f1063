/*
 * Reads single preferences-file entries, lists their ids, and emails parents to confirm a
 * submitted receipt. GetWP_Student loads one live entry with the person's numbers, addresses,
 * emails, users and contacts, while the id methods defer to GetWP_Student_List. EmailConfirmations
 * renders the receipt to a PDF once. It then sends one email through the message store to each
 * parent confirmation that is still unset, marks it, and saves all the marks together at the end.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Messaging;
using SelteRia.Model.WebPreferences;
using ZenvaFen.HTML;
using ZenvaFen.Printing;
using ZenvaFen.Settings;
using SelteRia.Configuration;

namespace SelteRia.Business.WebPreferences
{
    public partial class StudentData
    {
        public static async Task<SelteRia.Model.WebPreferences.WP_Student> GetWP_Student(long studentId, int requestorId)
        {
            // The access check runs first. A recycled entry, or one whose student is deleted or
            // archived, returns null rather than throwing.
            await DataAccessSecurity.CheckWPStudentAccess(studentId, requestorId);

            using (var ctx = new TDSContext(TDSContext.ConnectionType.Primary, false, true))
            {
                return await ctx.WP_Students
                    .Include(a => a.Student.Person.Users)
                    .Include(a => a.Student.Person.PersonNumbers).ThenInclude(a => a.Number)
                    .Include(a => a.Student.Person.PersonAddresses).ThenInclude(a => a.Address)
                    .Include(a => a.Student.Person.PersonEmailAddresses).ThenInclude(a => a.EmailAddress)
                    .Include(a => a.Student.Person.Contacts).ThenInclude(a => a.Person.PersonEmailAddresses).ThenInclude(a => a.EmailAddress)  // parents
                    .Where(a => a.ID == studentId && !a.RecycledOn.HasValue && !a.Student.IsDeleted && !a.Student.IsArchived)
                    .Select(SelteRia.Model.WebPreferences.WP_Student.LoadModel)
                    .FirstOrDefaultAsync();
            }
        }

        /// <summary>
        /// Builds an unsaved blank model with the given code, status on, confirmation required and
        /// prerequisite breaches allowed, without touching the database.
        /// </summary>
        public static SelteRia.Model.WebPreferences.WP_Student GetNewWP_Student(int fileId, string code, int requestorId)
        {
            return new SelteRia.Model.WebPreferences.WP_Student { FileID = 0, Code = code, Title = "", FirstName = "", LastName = "", UnitCutoff = 0, Status = true, ConfirmationRequired = true, AllowPrerequisiteBreaches = true };
        }

        /// <summary>
        /// Passes straight through to GetAllStudentIds.
        /// </summary>
        public static async Task<IEnumerable<long>> GetStudentIds(int schoolId, int wpFileId, int requestorId, Filter filters)
        {
            return await GetAllStudentIds(schoolId, wpFileId, requestorId, filters);
        }

        /// <summary>
        /// The file's students (not recycled, student neither deleted nor archived) that the filter
        /// selects, by Code; a null filter selects all of them.
        /// </summary>
        public static async Task<IEnumerable<long>> GetAllStudentIds(int schoolId, int wpFileId, int requestorId, Filter filters)
        {
            // Sorting by Code happens in memory after the list is loaded, and the array is built
            // so callers can enumerate the result more than once.
            return (await GetWP_Student_List(wpFileId, true, requestorId, filters)).OrderBy(a => a.Code).Select(a => a.ID).ToArray();
        }

        public static async Task EmailConfirmations(int receiptId, HtmlPackage package, int requestorId)
        {
            await DataAccessSecurity.CheckWPReceiptAccess(receiptId, requestorId);
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                // An unknown receipt ID sends nothing and saves nothing.
                var receipt = db.WP_Receipts.FirstOrDefault(x => x.ID == receiptId);
                if (receipt != null)
                {
                    var student = receipt.WP_Student.Student;

                    Person person = student.Person;
                    // OtherNames, when set, replaces the first name: OtherNames Jo, FirstName
                    // Joanna and LastName Lee give Jo Lee.
                    string studentName = (!string.IsNullOrEmpty(person.OtherNames) ? person.OtherNames : person.FirstName) + " " + person.LastName;

                    // The renderer's result is decoded from base64, so a response that is not
                    // base64 throws FormatException before any email goes out. The PDF is rendered
                    // once and attached to every parent's email.
                    byte[] receiptPdf = Convert.FromBase64String(await ReportRendering.RequestReportRender(null, "StudentPreferences.pdf", null, new HtmlPackage
                    {
                        Body = package.Body,
                        Styles = package.Styles,
                        Configuration = package.Configuration,
                        Header = $"{studentName}'s preferences",
                        Footer = ""
                    }));
                    var authURL = Settings.GetSetting("TDS_AuthenticationPath", "");
                    foreach (var pc in receipt.WP_ParentConfirmations)
                    {
                        // A confirmation with SetOn already set is skipped, so repeat calls email
                        // only the parents still waiting.
                        if (pc.SetOn.HasValue)
                            continue;

                        var parentEmails = pc.Contact.PersonEmailAddresses;
                        var parentEmail = parentEmails.FirstOrDefault(x => x.EmailAddress.Primary && !string.IsNullOrEmpty(x.EmailAddress.Address)) // primary first
                            ?? parentEmails.FirstOrDefault(x => !string.IsNullOrEmpty(x.EmailAddress.Address));     // if no valid primary, first available
                        // A parent with no non-empty address is skipped and keeps SetOn unset.
                        if (parentEmail == null)
                            continue;

                        // The template is fetched again for each parent, and First throws if no
                        // template is returned.
                        MessageTemplate template = (await Messaging.Messaging.GetSystemMessageTemplates("GenericEmailTemplate", 1)).First();
                        
                        // The link carries the confirmation's ResponseID and confirmed=true,
                        // appended to the TDS_AuthenticationPath setting.
                        string emailContent = $@"
                        <p style=""text-align: left"">
                            {studentName} has submitted subject preferences, which are now ready for you to review in the attached document.
                        </p>
                        <p style=""text-align: left"">
                            <a href=""{authURL}/ParentConfirmation/{pc.ResponseID}?confirmed=true"">
                                <span style=""font-size: 20pt"">☐</span>
                                I, parent/caregiver ({parentEmail.EmailAddress.Address}), confirm and accept these preferences
                            </a>
                        </p>
                        ";

                        // Template attachments with these names are left out of the email.
                        string[] excludedAttachments = new[]{
                          "tick.png",
                          "cross.png",
                          "question.png"
                        };
                        
                        // The [EmailTitle] and [EmailContent] placeholders are filled by plain
                        // string replacement. The message goes by email only, to the one chosen
                        // parent address, with RecipientID set to the contact.
                        Message message = new Message
                        {
                            Sender = (int)Types.StandardUser.Bot,
                            SchoolID = receipt.WP_File.SchoolID,
                            ClientSystemID = 7,
                            Title = $"Please review the submitted subject preferences for {studentName}",
                            Content = template.Body.Replace("[EmailTitle]", "Subject Preferences Submitted").Replace("[EmailContent]", emailContent),
                            Distribution = [Messaging.Types.DistributionType.Email],
                            Recipients =
                            [
                                new MessageRecipient
                                {
                                  RecipientType = Messaging.Types.RecipientType.User,
                                  CustomTarget = parentEmail.EmailAddress.Address,
                                  RecipientID = pc.ContactID
                                }
                            ],
                            Attachments = [
                                ..template.Attachments.Where(a => !excludedAttachments.Contains(a.Name)).Select(x => new MessageAttachment
                                {
                                    Id = Guid.NewGuid(),
                                    Mime = x.Mime,
                                    Title = x.Name,
                                    Content = x.Data,
                                    Embedded = true
                                }),
                                new MessageAttachment
                                {
                                    Id = Guid.NewGuid(),
                                    Mime = "application/pdf",
                                    Title = $"StudentPreferences.pdf",
                                    Content = receiptPdf
                                }]
                        };
                        await message.Store();  // will send

                        // SetOn is set to local DateTime.Now and only after Store returns.
                        pc.SetOn = DateTime.Now;
                    }
                    // All marks are saved once after the loop, so an exception from a later parent
                    // leaves the earlier marks unsaved.
                    await db.SaveChangesAsync();
                }
            }
        }
    }
}
