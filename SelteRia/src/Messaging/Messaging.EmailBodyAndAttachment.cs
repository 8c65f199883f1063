/*
 * Fills placeholder tokens in an email body with one recipient's details, and fetches a message's
 * attachment by title for a caller who passes an access check. The body merge loads the
 * recipient's merge data once. It then runs up to five replacement passes, one for each kind of
 * record that came back, and each pass works on the text the previous one produced. GetAttachment
 * awaits the access check before opening a messaging database context. It returns the matching
 * attachment wrapped as a MessageAttachment, or null when none matches.
 */
using AutoMapper;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Mail;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using System.Web;
using SelteRia;
using SelteRia.Business;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Model;
using ZenvaFen;

namespace SelteRia.Messaging
{
     public partial class Messaging
     {
          /// <summary>
          /// Tokens are matched exactly and case-sensitively by string.Replace. Any token that no
          /// pass with a present record handles stays in the returned text, so a body containing
          /// [Title] sent to a student keeps [Title] as written.
          /// </summary>
          private async static Task<string> AdaptEmailBody(string emailBody, MessageRecipient recipient)
          {
               // Merge data is loaded with the bot user's id as the last argument, not with an id
               // supplied by the caller.
               var mergeData = await GetMergeData(recipient.RecipientType, recipient.RecipientID, (int)Types.StandardUser.Bot);
               // When more than one record is set, the earlier pass wins for shared tokens such as
               // [FirstName] or [Email], because a replaced token is no longer in the text when
               // later passes run.
               if (mergeData.Teacher != null)
               {
                    var mergedEmailBody = emailBody
                         .Replace("[FirstName]", mergeData.Teacher.FirstName)
                         .Replace("[FamilyName]", mergeData.Teacher.LastName)
                         .Replace("[Code]", mergeData.Teacher.Code);
                    // [Email] prefers the primary address, then the first listed one, then an
                    // empty string. [Eligible], [Priority] and [Uncounted] get fixed values here.
                    // The format ##0.00 keeps two decimals and at least one integer digit, so 7.5
                    // becomes 7.50 and 0.25 stays 0.25.
                    emailBody = mergedEmailBody
                         .Replace("[Email]", mergeData.Teacher.Emails.FirstOrDefault(a => a.Primary)?.Address ?? mergeData.Teacher.Emails.FirstOrDefault()?.Address ?? "")
                         .Replace("[ProposedLoad]", mergeData.Teacher.ProposedLoad.ToString("##0.00"))
                         .Replace("[ActualLoad]", mergeData.Teacher.ActualLoad.ToString("##0.00"))
                         .Replace("[Eligible]", "No")
                         .Replace("[Priority]", "0")
                         .Replace("[Uncounted]", "0.00");
               }

               if (mergeData.Student != null)
               {
                    // Removing "/[PreferredName]" first also drops the slash in front of it, so
                    // "Sam/[PreferredName]" becomes "Sam"; the bare token is then cleared as well.
                    // A null MiddleName makes Replace delete the token. Home group, house, roll
                    // class and year level are blanked, and a null gender becomes NA.
                    emailBody = emailBody
                         .Replace("[FirstName]", mergeData.Student.FirstName)
                         .Replace("[MiddleName]", mergeData.Student.MiddleName)
                         .Replace("/[PreferredName]", "")
                         .Replace("[PreferredName]", "")
                         .Replace("[FamilyName]", mergeData.Student.LastName)
                         .Replace("[Code]", mergeData.Student.Code)
                         .Replace("[HomeGroup]", "")
                         .Replace("[House]", "")
                         .Replace("[RollClass]", "")
                         .Replace("[YearLevel]", "")
                         .Replace("[Gender]", mergeData.Student.Gender is not null ? mergeData.Student.Gender : "NA")
                         .Replace("[Email]", mergeData.Student.Emails.FirstOrDefault()?.Address ?? "");
               }

               if (mergeData.ArchiveStudent != null)
               {
                    // Unlike the live student pass, the archived record fills every field,
                    // including [PreferredName], and this pass has no slash handling.
                    emailBody = emailBody
                         .Replace("[FirstName]", mergeData.ArchiveStudent.FirstName)
                         .Replace("[MiddleName]", mergeData.ArchiveStudent.MiddleName)
                         .Replace("[PreferredName]", mergeData.ArchiveStudent.PreferredName)
                         .Replace("[FamilyName]", mergeData.ArchiveStudent.LastName)
                         .Replace("[Code]", mergeData.ArchiveStudent.Code)
                         .Replace("[HomeGroup]", mergeData.ArchiveStudent.HomeGroup)
                         .Replace("[House]", mergeData.ArchiveStudent.House)
                         .Replace("[RollClass]", mergeData.ArchiveStudent.RollClass)
                         .Replace("[YearLevel]", mergeData.ArchiveStudent.YearLevel)
                         .Replace("[Gender]", mergeData.ArchiveStudent.Gender is not null ? mergeData.ArchiveStudent.Gender : "NA")
                         .Replace("[Email]", mergeData.ArchiveStudent.Email);
               }

               if (mergeData.ArchiveTeacher != null)
               {
                    // [ActualLoad] is filled from FinalLoad, and only this pass fills
                    // [SpareField1] to [SpareField3]. [Priority] uses the default number format.
                    emailBody = emailBody
                         .Replace("[FirstName]", mergeData.ArchiveTeacher.FirstName)
                         .Replace("[FamilyName]", mergeData.ArchiveTeacher.LastName)
                         .Replace("[Code]", mergeData.ArchiveTeacher.Code)
                         .Replace("[Email]", mergeData.ArchiveTeacher.Email)
                         .Replace("[ProposedLoad]", mergeData.ArchiveTeacher.ProposedLoad.ToString("##0.00"))
                         .Replace("[ActualLoad]", mergeData.ArchiveTeacher.FinalLoad.ToString("##0.00"))
                         .Replace("[Eligible]", mergeData.ArchiveTeacher.Eligible ? "Yes" : "No")
                         .Replace("[Priority]", mergeData.ArchiveTeacher.Priority.ToString())
                         .Replace("[Uncounted]", mergeData.ArchiveTeacher.Uncounted.ToString("##0.00"))
                         .Replace("[SpareField1]", mergeData.ArchiveTeacher.SpareField1)
                         .Replace("[SpareField2]", mergeData.ArchiveTeacher.SpareField2)
                         .Replace("[SpareField3]", mergeData.ArchiveTeacher.SpareField3);
               }

               if (mergeData.User != null)
               {
                    // Uses the same primary-then-first address fallback as the teacher pass, split
                    // over two statements.
                    var address = mergeData.User.Emails.FirstOrDefault(a => a.Primary);
                    address ??= mergeData.User.Emails.FirstOrDefault();
                    // [Roll] takes WorkTitle, and only this pass fills [Title] and [Username].
                    emailBody = emailBody
                         .Replace("[Title]", mergeData.User.Title)
                         .Replace("[FirstName]", mergeData.User.FirstName)
                         .Replace("[MiddleName]", mergeData.User.MiddleName)
                         .Replace("[PreferredName]", "")
                         .Replace("[FamilyName]", mergeData.User.LastName)
                         .Replace("[Username]", mergeData.User.Username)
                         .Replace("[Roll]", mergeData.User.WorkTitle)
                         .Replace("[Gender]", mergeData.User.Gender is not null ? mergeData.User.Gender : "NA")
                         .Replace("[Email]", address?.Address ?? "");
               }

               return emailBody;
          }

          public async static Task<MessageAttachment> GetAttachment(Guid messageId, string title, int requestorId)
          {
               // The check is awaited before any database work, so the query runs only if it
               // completes without throwing.
               await DataAccessSecurity.CheckMessageAccess(messageId, requestorId);

               MessageAttachment attachment = null;

               // The context is disposed at the end of this block, after the result has been
               // assigned.
               using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Messaging))
               {
                    // Joins the message-to-attachment link rows to the attachments, filtered by
                    // message id and exact title. The query applies no ordering and takes only the
                    // first matching row, so the result is null when nothing matches.
                    attachment = await (from a in db.Messaging_Message_Attachments
                                  join b in db.Messaging_Attachments on a.AttachmentId equals b.Id
                                  where
                                  a.MessageId == messageId &&
                                  b.Title == title
                                  select new MessageAttachment(b))
                                 .FirstOrDefaultAsync();
               }

               return attachment;
          }
     }
}
