/*
 * Holds the message-side operations the rest of the app calls: merge fields and merge data,
 * placeholder replacement for outgoing bodies, CRUD for email templates, contact lookup and
 * verification, and the conversation views (summary, unread, thread). Every public method that
 * takes a schoolId awaits a DataAccessSecurity check before it opens any context. Each call opens
 * its own TDSContext and disposes it before returning, so no state is shared between methods.
 * Templates and merge fields come from the Primary connection, conversations from the Messaging
 * connection, and contacts from the school's own database, whose name is looked up through
 * AuthContext.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Mail;
using System.Threading.Tasks;
using AutoMapper;
using HtmlAgilityPack;
using Newtonsoft.Json;
using ZenvaFen;
using ZenvaFen.Extensions;
using ZenvaFen.Hashing;
using ZenvaFen.Settings;
using SelteRia.Business;
using SelteRia.Business.DailyOrganiser;
using SelteRia.DBData.Authentication;
using SelteRia.DBData.Authentication.Model;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Model;
using Debug = System.Diagnostics.Debug;

namespace SelteRia.Messaging
{
    public partial class Messaging
    {
        /// <summary>
        /// Returns a list of possible fields for replacement
        /// </summary>
        /// <param name="context">The specific type of context to retreive for (Teacher, Student, Testing, etc)</param>
        /// <param name="schoolId">The current selected school</param>
        /// <param name="requestorId">The current user</param>
        public static async Task<IEnumerable<NORLAVEX_MergeField>> GetMergeFields(string context, int schoolId, int requestorId)
        {
            // Awaited before the context opens, so a failed check stops the call before any field
            // is read.
            await Business.DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            // ReSharper disable once RedundantAssignment
            NORLAVEX_MergeField[] fields = new NORLAVEX_MergeField[0];

            using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // A null context becomes empty, and an empty context matches every field.
                // Otherwise both sides are lower-cased, so "Teacher" matches a stored "teacher".
                context = context ?? "";
                fields = (from f in db.MergeFields
                          where string.IsNullOrEmpty(context) || f.Context.ToLower().Equals(context.ToLower())
                          select new NORLAVEX_MergeField(f)).ToArray();
            }

            return fields;
        }

        /// <summary>
        /// Fills at most one of the five MergeData members, chosen by type, and leaves the others
        /// null. An unknown type falls to default and gives a MergeData whose members are all null.
        /// requestorId is passed on to each loader.
        /// </summary>
        static async Task<MergeData> GetMergeData(Types.RecipientType type, int recipientId, int requestorId)
        {
            Model.Teacher teacher = null;
            Model.Student student = null;
            NORLAVEX_Student tdsStudent = null;
            TDS_Teacher tdsTeacher = null;
            Model.User user = null;

            switch (type)
            {
                case Types.RecipientType.Teacher:
                    teacher = await TeacherData.GetTeacher(recipientId, requestorId);
                    break;
                case Types.RecipientType.EmergencyTeacher:
                    tdsTeacher = await EmergencyTeacherData.GetEmergencyTeacher(recipientId, requestorId);
                    break;
                // Student and StudentContact both load the student by recipientId, so a contact's
                // merge data is the student's record.
                case Types.RecipientType.Student:
                case Types.RecipientType.StudentContact:
                    student = await StudentData.GetStudent(recipientId, requestorId);
                    break;
                case Types.RecipientType.ArchiveStudent:
                    // The archive lookup is converted with ToStudent, so it lands in
                    // ArchiveStudent and not in Student.
                    tdsStudent = (await TDArchiveData.Students_Single(recipientId, requestorId)).ToStudent();
                    break;
                case Types.RecipientType.ArchiveTeacher:
                    tdsTeacher = await TDArchiveData.Teachers_Single(recipientId, requestorId);
                    break;
                case Types.RecipientType.User:
                    user = await UserData.GetUser(recipientId, requestorId);
                    break;
                default:
                    break;
            }

            MergeData mergeData = new MergeData
            {
                Teacher = teacher,
                Student = student,
                ArchiveStudent = tdsStudent,
                ArchiveTeacher = tdsTeacher,
                User = user
            };
            return mergeData;
        }

        /// <summary>
        /// Process the email body for replacements using the given user id
        /// </summary>
        /// <param name="emailBody">The body to process</param>
        /// <returns>The email body with the appropriate replacments made</returns>
        public static async Task<string> ProcessReplacements(string emailBody, MessageRecipient recipient)
        {
           // AdaptEmailBody runs first, so any "#33;" it emits is also turned into "!" by the
           // case-insensitive replacement on the next line.
           emailBody = await AdaptEmailBody(emailBody, recipient);
           emailBody = emailBody.Replace("#33;", "!", StringComparison.InvariantCultureIgnoreCase).Replace("&#33;", "!", StringComparison.InvariantCultureIgnoreCase);

            return emailBody;
        }

        /// <summary>
        /// Gets the unsubscribe link using the recipient's email GUID
        /// </summary>
        public static string UnsubscribeLink(Guid? recipientGuid)
        {
            // The path comes from the TDS_AuthenticationPath setting with the Guid appended. A
            // null recipientGuid interpolates as nothing, leaving the segment after
            // "UnsubscribeEmail/" empty.
            return $"{Settings.GetSetting("TDS_AuthenticationPath", "")}/UnsubscribeEmail/{recipientGuid}";
        }

        /// <summary>
        /// Do replacement for various email placemarkers
        /// </summary>
        /// <param name="message">The message body</param>
        /// <param name="type">The type of distribution to be sent, text messages cannot be sent to everyone, so everyone is only available for email</param>
        /// <param name="targetEmail">The current recipient's email address</param>
        /// <param name="recipientGuid">The guid for the current recipient's email</param>
        /// <returns>The email body with the appropriate replacments made</returns>
        public static string ProcessEmailFields(string message, Types.DistributionType type, string targetEmail = null, Guid? recipientGuid = null)
        {
            DateTime today = DatesAndTimes.Today;
            // These placeholders are replaced for every distribution type, and the match is
            // case-sensitive. Month is numeric without padding (March gives "3"). DayOfWeek is the
            // enum name, such as "Monday". [Date] uses DateTime.ToString in the current culture,
            // so it includes a midnight time.
            message = message.Replace("[Date]", today.Date.ToString())
                             .Replace("[Month]", today.Month.ToString())
                             .Replace("[Year]", today.Year.ToString())
                             .Replace("[DayOfWeek]", today.DayOfWeek.ToString())
                             .Replace("[AuthPath]", Settings.GetSetting("TDS_AuthenticationPath", ""));

            // Only email gets the unsubscribe link or footer. Any other type gets the STOP line
            // appended to the end of the message.
            if (type == Types.DistributionType.Email)
            {
                // Both placeholders must be present for the template-driven path. If only one is
                // present, the else branch runs, that placeholder stays as literal text and the
                // footer is added as well.
                if (message.Contains("[unsubscribeLink]") && message.Contains("[sentToEmail]"))
                {
                    // A null targetEmail is shown as "you" in the template-driven path.
                    message = message.Replace("[unsubscribeLink]", UnsubscribeLink(recipientGuid))
                            .Replace("[sentToEmail]", targetEmail ?? "you");
                }
                else
                {
                    // Joined with ";" into one inline style attribute, so the footer renders
                    // without any stylesheet.
                    var emailStyle = new[]
                    {
                        "width: 100%",
                        "margin: 20px 0 0 0",
                        "padding: 20px",
                        "border-radius: 3px",
                        "box-sizing: border-box",
                        "background: #e8e8e8",
                        "color: #333",
                        "font-family: sans-serif",
                        "text-align: center"
                    };
                    // targetEmail is inserted as given, so a null address leaves that spot in the
                    // sentence blank.
                    var unsubscribeMessage = $@"
                            <div style=""{String.Join(";", emailStyle)}"">
                                This email was sent to {targetEmail} from the
                                DalriRia cloud apps. If you
                                no longer want to receive these emails you can
                                <a href=""{UnsubscribeLink(recipientGuid)}"">
                                unsubscribe</a>.
                            </div>";

                    // [unsubscribeContent] lets a body place the footer. Without it, the footer
                    // goes after all existing content.
                    if (message.Contains("[unsubscribeContent]"))
                        message = message.Replace("[unsubscribeContent]", unsubscribeMessage);
                    else
                        message += unsubscribeMessage;
                }
            }
            else
                message += "\n\nReply STOP to unsubscribe";

            return message;
        }

        /// <summary>
        /// Returns the client system's shared templates (SchoolId null) together with this school's
        /// own. Attachments are loaded through Include so the MessageTemplate constructor receives
        /// them.
        /// </summary>
        public static async Task<IEnumerable<MessageTemplate>> GetMessageTemplates(int schoolId, int clientSystemId, int requestorId)
        {
            await Business.DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                return await db.EmailTemplates
                               .Include(a => a.EmailTemplateAttachments)
                               .Where(a => a.ClientSystemID == clientSystemId  && (a.SchoolId == null || a.SchoolId == schoolId))
                               .Select(a => new MessageTemplate(a, a.EmailTemplateAttachments))
                               .ToArrayAsync();
            }
        }

        /// <summary>
        /// Gives null when the id does not exist or the template belongs to a different school.
        /// Shared templates are still returned.
        /// </summary>
        public static async Task<MessageTemplate> GetMessageTemplate(int schoolId, int templateId, int requestorId)
        {
            await Business.DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                return await db.EmailTemplates
                               .Include(a => a.EmailTemplateAttachments)
                               .Where(a => a.Id == templateId && (a.SchoolId == null || a.SchoolId == schoolId))
                               .Select(a => new MessageTemplate(a, a.EmailTemplateAttachments))
                               .FirstOrDefaultAsync();
            }
        }

        /// <summary>
        /// Adds the templates in one batch. Every item is checked and built before the single
        /// SaveChangesAsync, so an exception thrown for any item means none of the batch is
        /// written.
        /// </summary>
        public static async Task AddMessageTemplates(int schoolId, int clientSystemId, IEnumerable<MessageTemplate> templates , int requestorId)
        {
            await Business.DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                foreach (var item in templates)
                {
                    // Only items with an ID of zero or less can be added; updates go through
                    // UpdateMessageTemplates.
                    if (item.ID > 0)
                        throw new Exception("An existing template cannot be added, it must be updated");

                    // The name check covers saved rows for this school and client system only.
                    // Shared templates with the same name do not block it.
                    if (db.EmailTemplates.Any(a => a.SchoolId == schoolId && a.ClientSystemID == clientSystemId && a.Name == item.Name))
                    {
                        throw new Exception("The given name is currently in use by another template, please enter a unique name.");
                    }

                    var newTemplate = new EmailTemplate
                    {
                        SchoolId = schoolId,
                        ClientSystemID = clientSystemId,
                        Name = item.Name,
                        Subject = item.Subject,
                        Body = item.Body,
                        CreatedBy = requestorId,
                        CreatedOn = DatesAndTimes.Now,
                        EditedBy = requestorId,
                        EditedOn = DatesAndTimes.Now
                    };

                    // Only Name, Mime and Data are copied, so any attachment IDs on the incoming
                    // items are ignored and new rows are created.
                    if (item.Attachments.Any())
                    {
                        newTemplate.EmailTemplateAttachments = new List<EmailTemplateAttachment>();
                        item.Attachments.ForEach((attachment) =>
                        {
                            newTemplate.EmailTemplateAttachments.Add(new EmailTemplateAttachment
                            {
                                Name = attachment.Name,
                                Mime = attachment.Mime,
                                Data = attachment.Data
                            });
                        });
                    }

                    db.EmailTemplates.Add(newTemplate);
                }

                // EF Core wraps this save in a transaction, so the batch is stored whole or not at
                // all.
                await db.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Access is checked against the template IDs themselves rather than the school, before the
        /// context opens.
        /// </summary>
        public static async Task UpdateMessageTemplates(int schoolId, IEnumerable<MessageTemplate> templates, int requestorId)
        {
            await Business.DataAccessSecurity.HasAccessToEmailTemplates(templates.Select(a => a.ID).ToArray(), requestorId);
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                foreach (var item in templates)
                {
                    // Only an ID of zero is rejected here. Any other ID must exist, or First on
                    // the next line throws.
                    if (item.ID == 0)
                    {
                        throw new Exception("A new template cannot be updated, it must be added");
                    }

                    var existing = db.EmailTemplates.First(a => a.Id == item.ID);

                    // Excludes the template's own row, so saving it under its unchanged name
                    // passes. The check uses the incoming name, before ValidateEmailTemplate may
                    // revert it.
                    if (db.EmailTemplates.Any(a => a.SchoolId == schoolId && a.ClientSystemID == existing.ClientSystemID && a.Name == item.Name && a.Id != existing.Id))
                    {
                        throw new Exception("The given name is currently in use by another template, please enter a unique name.");
                    }

                    // Must run before the copy below: for a non-admin editing another school's or
                    // a shared template, it resets the item's Name, Subject and Body to the stored
                    // values, so the three assignments then change nothing.
                    await ValidateEmailTemplate(item, existing, requestorId, schoolId);

                    existing.Name = item.Name;
                    existing.Subject = item.Subject;
                    existing.Body = item.Body;

                    // Attachments with an ID are edited in place and must belong to this template,
                    // or First throws. Attachments without an ID are added. Stored attachments
                    // missing from the list are left untouched.
                    item.Attachments.ForEach((attachment) =>
                    {
                        if (attachment.ID > 0)
                        {
                            var existingAttachment = db.EmailTemplateAttachments.First(a => a.Id == attachment.ID && a.EmailTemplateId == existing.Id);
                            existingAttachment.Name = attachment.Name;
                            existingAttachment.Mime = attachment.Mime;
                            existingAttachment.Data = attachment.Data;
                        }
                        else
                        {
                            existing.EmailTemplateAttachments.Add(new EmailTemplateAttachment
                            {
                                Name = attachment.Name,
                                Mime = attachment.Mime,
                                Data = attachment.Data
                            });
                        }
                    });
                }

                await db.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Materialised once so the same IDs go to the access check and to the query.
        /// </summary>
        public static async Task DeleteMessageTemplates(int schoolId, IEnumerable<int> templateIds, int requestorId)
        {
            var ids = templateIds.ToArray();
            await Business.DataAccessSecurity.HasAccessToEmailTemplates(ids, requestorId);
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // Only rows whose SchoolId equals schoolId are removed. IDs of shared or
                // other-school templates are skipped without error.
                db.EmailTemplates.RemoveRange(db.EmailTemplates.Where(a => ids.Contains(a.Id) && a.SchoolId == schoolId));
                await db.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Shared templates only (SchoolId null) for the client system, read with no access check.
        /// </summary>
        public static async Task<IEnumerable<MessageTemplate>> GetSystemMessageTemplates(int clientSystemId , int requestorId)
        {
            MessageTemplate[] result = new MessageTemplate[0];

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                result = await db.EmailTemplates.Where(a => a.ClientSystemID.Equals(clientSystemId) && a.SchoolId == null)
                                          .Select(a => new MessageTemplate(a, a.EmailTemplateAttachments))
                                          .ToArrayAsync();
            }
            return result;
        }

        /// <summary>
        /// Matches the name exactly and returns shared templates only. Several client systems can
        /// yield several templates with the same name.
        /// </summary>
        public static async Task<IEnumerable<MessageTemplate>> GetSystemMessageTemplates(string name , int requestorId)
        {
            MessageTemplate[] result = new MessageTemplate[0]; 
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                result = await db.EmailTemplates.Where(a => a.Name.Equals(name) && a.SchoolId == null)
                                          .Select(a => new MessageTemplate(a, a.EmailTemplateAttachments))
                                          .ToArrayAsync();
            }
            return result;
        }

        /// <summary>
        /// Ensures the requestor has the permissions to edit the given item and that they are not inappropriately changed
        /// </summary>
        /// <param name="currentItem">The item to be updated</param>
        /// <param name="existingItem">The existing item</param>
        /// <param name="requestorId">User requesting the details</param>
        /// <param name="schoolId">The school for which we are validating</param>
        static async Task ValidateEmailTemplate(MessageTemplate currentItem, EmailTemplate existingItem, int requestorId, int schoolId)
        {
            // Users w/o admin permissions cannot change non-school templates and School B cannot change School A templates
            if (!await AuthenticationData.CheckHasAdmin(requestorId) && ((currentItem.SchoolID != null && currentItem.SchoolID != schoolId) || (currentItem.SchoolID == null && schoolId > 0)))
            {
                // Reached only for a non-admin whose item's SchoolID differs from schoolId, or is
                // null while schoolId is positive. For example, SchoolID 5 edited under school 7,
                // or a shared template edited under school 3, has its text reverted without an
                // error. Attachments are not reverted.
                currentItem.Name = existingItem.Name;
                currentItem.Subject = existingItem.Subject;
                currentItem.Body = existingItem.Body;
            }
        }

        /// <summary>
        /// Consolidated list of users from requestor's school of staff, students, and contacts
        /// </summary>
        /// <param name="schoolId">The school that the user is currently using</param>
        /// <param name="requestorId">The currently selected user</param>
        /// <returns>An array of students and staff</returns>
        public static async Task<IEnumerable<UserInfo>> GetContacts(int schoolId, int requestorId)
        {
            await Business.DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            string database = "";
            // The school's database name is read from the authentication store. The contacts query
            // then runs against that database, not the Primary connection.
            using (AuthContext ctx = await AuthContext.GetContext())
            {
                database = await ctx.Schools.Where(a => a.SchoolID == schoolId).Select(a => a.Database).FirstOrDefaultAsync();
            }

            // A school with no row, or one with no database name, stops here with an exception.
            if (string.IsNullOrEmpty(database))
                throw new Exception("Could not identify user database");

            using (TDSContext db = new TDSContext(database))
            {
                // Distinct relies on UserInfo's equality, so duplicates are removed only if that
                // type defines it.
                return (await db.StoredProcedures.Messaging_Contacts(schoolId,
                                                                     requestorId)).Distinct();
            }
        }

        /// <summary>
        /// Does a verification check for the users in the given list and returns a list of verified ids
        /// </summary>
        /// <param name="schoolId">The school for the sender/requestor</param>
        /// <param name="requestorId">The currently selected user</param>
        /// <param name="userRecipients">A list of possible recipients</param>
        /// <returns>A list of verified user ids</returns>
        public static async Task<IEnumerable<int>> VerifyContacts(int schoolId, int requestorId, int[] userRecipients)
        {
            await Business.DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            string database = "";
            using (AuthContext ctx = await AuthContext.GetContext())
            {
                database = await ctx.Schools.Where(a => a.SchoolID == schoolId).Select(a => a.Database).FirstOrDefaultAsync();
            }

            // Same lookup as GetContacts. An unknown school throws before any contact query runs.
            if (string.IsNullOrEmpty(database))
                throw new Exception("Could not identify user database");

            using (TDSContext db = new TDSContext(database))
            {
                // The candidate IDs go to the procedure as one comma-separated string: [4, 9]
                // becomes "4,9".
                return await db.StoredProcedures.Messaging_VerifyContacts(schoolId,
                                                                          requestorId,
                                                                          string.Join(",", userRecipients));
            }
        }

        /// <summary>
        /// Generate a list of all recent messages, their conversations, and if they are read or unread
        /// </summary>
        /// <param name="requestorId">Current user</param>
        /// <returns>A list of recent messages, including their threads</returns>
        public static async Task<IEnumerable<MessageThreadDigest>> GetSummary(int requestorId)
        {
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Messaging))
            {
                // Broadcast messages get an empty Users list. Otherwise the recipient list is
                // parsed and the requestor removed: "3,7,12" for requestor 7 gives 3 and 12.
                // Except also drops duplicates, and a non-numeric entry makes int.Parse throw.
                return (await db.StoredProcedures.Messaging_Summary(requestorId))
                    .Select(a => new MessageThreadDigest
                    {
                        Users = a.Broadcast.GetValueOrDefault() ? Array.Empty<int>() : a.Recipients.Split(",", StringSplitOptions.RemoveEmptyEntries).Select(b => int.Parse(b)).Except(new[] { requestorId }),
                        Message = new MessageDigest
                        {
                            Id = a.Id,
                            Message = a.Content,
                            Read = a.Read.GetValueOrDefault(),
                            Sent = a.CreateOn,
                            UserID = a.Sender
                        }
                    })
                    .ToArray();
            }
        }

        /// <summary>
        /// Generate a list of all unread messages, their conversations, optionally providing a limit to the 
        /// amount records returned
        /// </summary>
        /// <param name="requestorId">Current user</param>
        /// <param name="topRecords">The maximum number of records to return</param>
        /// <returns>A list of all unread messages, including their threads</returns>
        public static async Task<IEnumerable<MessageThreadDigest>> GetUnread(int requestorId, int topRecords = 20)
        {
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Messaging))
            {
                // Same mapping as GetSummary. topRecords goes to the procedure, which sets how
                // many rows come back.
                return (await db.StoredProcedures.Messaging_Unread(requestorId, topRecords))
                    .Select(a => new MessageThreadDigest
                    {
                        Users = a.Broadcast.GetValueOrDefault() ? Array.Empty<int>() : a.Recipients.Split(",", StringSplitOptions.RemoveEmptyEntries).Select(b => int.Parse(b)).Except(new[] { requestorId }),
                        Message = new MessageDigest
                        {
                            Id = a.Id,
                            Message = a.Content,
                            Read = a.Read.GetValueOrDefault(),
                            Sent = a.CreateOn,
                            UserID = a.Sender
                        }
                    })
                    .ToArray();
            }
        }

        public static async Task<IEnumerable<MessageDigest>> GetThread(IEnumerable<int> users, int page, int requestorId)
        {
            // Union adds the requestor and drops repeats, and the sort makes the key independent
            // of input order. Users [9, 4] with requestor 7 give "4,7,9". The page size sent to
            // the procedure is fixed at 20.
            var threadUsers = users.Union(new int[] { requestorId }).OrderBy(a => a);
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Messaging))
            {
                return (await db.StoredProcedures.Messaging_Thread(requestorId, string.Join(",", threadUsers), page, 20))
                            .Select(a => new MessageDigest
                            {
                                Id = a.Id,
                                Message = a.Content,
                                Read = a.Read.GetValueOrDefault(),
                                Sent = a.CreateOn,
                                UserID = a.Sender
                            })
                            .ToArray();
            }
        }

        /// <summary>
        /// Get a short digest string for the given user
        /// </summary>
        /// <param name="requestorId">The user requesting the digest</param>
        /// <returns>A digest of three recent messages for the given user</returns>
        public static async Task<string> GetUserDigest(int requestorId)
        {
            // Only the three newest unread records are fetched. The caller receives their hash,
            // not readable text, so the value changes when that set changes.
            var recents = await GetUnread(requestorId, 3);

            return ObjectHashing.HashObject(recents);
        }

        /// <summary>
        /// Hides the given messages for the current user: the user's own recipient rows go, and a message the user
        /// sent goes whole while none of its distributions has been sent.
        /// </summary>
        /// <param name="messageIds">The messages being hidden</param>
        /// <param name="requestorId">The user performing the action</param>
        public static async Task Delete(IEnumerable<Guid> messageIds, int requestorId)
        {
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Messaging))
            {
                // Removes only the requestor's own User-type recipient rows, so other recipients
                // still see the message.
                db.Messaging_Recipients.RemoveRange(await db.Messaging_Recipients
                    .Where(a => messageIds.Contains(a.MessageId) && a.Type == (int)Types.RecipientType.User && a.RecipientID == requestorId)
                    .ToArrayAsync());
                // A message is removed whole only when the requestor sent it and none of its
                // distributions has a Sent time; a message with no distributions qualifies. Both
                // removals share the one SaveChangesAsync below.
                db.Messaging_Messages.RemoveRange(await db.Messaging_Messages
                    .Where(a => messageIds.Contains(a.Id) && a.Sender == requestorId && !a.Messaging_Message_Distributions.Any(b => b.Sent.HasValue))
                    .ToArrayAsync());

                await db.SaveChangesAsync();
            }
        }
    }
}
