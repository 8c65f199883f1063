/*
 * Runs an approval workflow for a batch of user accounts grouped into a user set keyed by a Guid.
 * SendUserApprovalEmail stores the set through AddUserSet, then emails each school user holding
 * the Global Administrator or User Administrator role a link that carries the set id.
 * ActionUserSet later applies the decision: it activates and updates the users on approval, or
 * deletes them on rejection. It then removes those users from the school's other sets, drops sets
 * left with no members and deletes the acted-on set. Finally it calls
 * SendUserApprovalResponseEmail to notify the set's creator, with names HTML-encoded before they
 * go into the markup.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using SelteRia.DBData.Authentication;
using SelteRia.DBData.Authentication.Model;
using SelteRia.DBData.Primary;
using SelteRia.Messaging;
using static SelteRia.Messaging.Types;
using SelteRia.Model;
using ZenvaFen;
using ZenvaFen.Security;

namespace SelteRia.Business
{
    public partial class UserData
    {
        /// <summary>
        /// Applies an approver's decision to a set: a true response activates the set's users and a
        /// false one deletes them. The set row is read before anything changes because its SchoolID
        /// and CreatedBy are still needed after DeleteUserSet has removed it.
        /// </summary>
        public static async Task ActionUserSet(Guid setId, bool response, int requestorId)
        {
            // One list drives the update or delete, the overlap search and the user count in the
            // response email.
            var userSetDetails = await GetUserSetDetails(setId, requestorId);
            DBData.Primary.Model.UserSet userSetRecord = null;

            // This short-lived context only reads the set record and is disposed before Update or
            // Delete run.
            using (var ctx = new TDSContext(TDSContext.ConnectionType.Primary, false, true))
                userSetRecord = ctx.UserSets
                    .FirstOrDefault(a => a.SetID == setId);

            if (response)
            {
                // Only the Active flag changes in memory; Update then persists the whole list
                // under the set's school.
                foreach (var user in userSetDetails)
                    user.Active = true;

                await Update(userSetDetails, userSetRecord.SchoolID, requestorId);
            }
            else
                await Delete(userSetDetails.Select(a => a.ID), userSetRecord.SchoolID, 1);

            // A second context handles cleanup after the users have been changed.
            using (var ctx = new TDSContext(TDSContext.ConnectionType.Primary, false, true))
            {
                // Turning the IDs into an array lets the EF Core query translate Contains into an
                // IN list against UserID.
                var userSetUserIds = userSetDetails.Select(c => c.ID).ToArray();

                // Finds memberships in other pending sets of the same school that contain any of
                // these users. Only the memberships of the overlapping users are removed from each
                // such set.
                var requestOverlap = await ctx.UserSets
                    .Include(a => a.UserSetMemberships)
                    .Where(a => a.SchoolID == userSetRecord.SchoolID &&
                           a.SetID != userSetRecord.SetID &&
                           a.UserSetMemberships.Any(b => userSetUserIds.Contains(b.UserID)))
                    .SelectMany(a => a.UserSetMemberships.Where(b => userSetUserIds.Contains(b.UserID)))
                    .ToArrayAsync();

                // For example, if the acted-on set holds users 5 and 7 and another set of the same
                // school holds 7 and 9, only that set's row for user 7 is removed, leaving it with
                // user 9.
                if (requestOverlap.Any())
                {
                    ctx.UserSetMemberships.RemoveRange(requestOverlap);
                    // Saving first means the removed memberships are already gone from the
                    // database when the empty-set query runs; without this, sets emptied just now
                    // would still show members and survive.
                    await ctx.SaveChangesAsync();

                    // Delete Empty Requests
                    var emptySets = await ctx.UserSets
                        .Where(a => !a.UserSetMemberships.Any())
                        .ToArrayAsync();

                    // The empty-set query filters on no school, so any set in the table with no
                    // memberships is removed here, not only those emptied above.
                    if (emptySets.Any())
                    {
                        ctx.UserSets.RemoveRange(emptySets);
                        await ctx.SaveChangesAsync();
                    }
                }
            }

            // The acted-on set goes after cleanup; its SchoolID and CreatedBy are already held in
            // userSetRecord for the email.
            await DeleteUserSet(setId);

            // CreatedBy becomes the recipient of the response, while requestorId, the person
            // acting, is passed as the approver whose name the message shows.
            await SendUserApprovalResponseEmail(userSetRecord.SchoolID, userSetDetails.Count(), response, userSetRecord.CreatedBy, requestorId);
        }


        /// <summary>
        /// Records userIds as a new set under a fresh Guid and sends every qualifying administrator
        /// of the school the same approval email pointing at that set.
        /// </summary>
        public static async Task SendUserApprovalEmail(int schoolId, IEnumerable<int> userIds, int application, string userType, int requestorId)
        {
            var school = await SchoolData.GetSchool(schoolId, requestorId);
            var requestor = await GetUser(requestorId, requestorId);

            var userSetId = Guid.NewGuid();
            // The set must exist before any email goes out, since the link's context is this Guid.
            await AddUserSet(schoolId, userSetId, userIds, requestorId);

            var adminConsole = await ClientSystemData.GetClientSystem(2, requestorId);
            var clientApp = await ClientSystemData.GetClientSystem(application, requestorId);

            // A user qualifies with either role; one holding both still appears once, because the
            // filter runs over each user rather than each role.
            var userAdmins = (await GetUserList(schoolId, 1))
                .Where(a => a.Roles.Contains("Global Administrator") || a.Roles.Contains("User Administrator"))
                .ToArray();

            // The set Guid is the only data the approval link carries.
            var approvePath = Security.ProcessPathDomain($"{adminConsole.ApplicationPath}/Interface/UserCreateApproval?context={userSetId}");

            var approverText = @"
                        <div style=""text-align: left; width: 100%; padding: 10px; margin-right: 20px; border-bottom: 1px solid #736064; border-top: 1px solid #736064"">
                            <h3>Approvers</h3>
                            <p>Requires any one person to approve</p>
                            <table style=""width: 100%"">";
            foreach (var approver in userAdmins)
            {
                // Each admin is compared with Last() so the final row gets no bottom border; with
                // three admins, the first two rows get the bordered style.
                approverText += approver == userAdmins.Last() ? "<tr>" : @"<tr style=""border-bottom: 1px solid #736064"">";

                approverText += $@"
                                <td style=""word-break: break-word"" width=""50%"">
                                    {WebUtility.HtmlEncode(approver.FirstName)} {WebUtility.HtmlEncode(approver.LastName)}
                                </td>
                                <td style=""word-break: break-word"" valign=""top"" width=""50%"">
                                    <img src=""cid:question.png"" width=""16"" height=""16"" style=""width: 16px; height: 16px"" />
                                    Pending
                                </td>
                            </tr>";
            }
            // Closes the table and wrapper opened in the initial approverText block.
            approverText += "</table></div>";

            // The count shown is taken from userIds as passed in, enumerated again here.
            var emailContent = $@"<div style=""font-family: sans-serif; color: #736064; text-align: center;"">
                        <p style=""text-align: justify"">
                            {WebUtility.HtmlEncode(requestor.FirstName)} {WebUtility.HtmlEncode(requestor.LastName)} has requested you approve
                            creation and activation of {userIds.Count()} user accounts for {WebUtility.HtmlEncode(userType)}
                            users in school {WebUtility.HtmlEncode(school.Name)} for use with the {WebUtility.HtmlEncode(clientApp.Name)} app. To
                            approve this creation simply click the button below and follow the instructions.
                        </p>
                        <p>
                            <a style=""display: inline-block;
                                       margin: 0px;
                                       width: 200px;
                                       height: 45px;
                                       line-height: 45px;
                                       border: 1px solid #4176BA;
                                       font-size: 11pt;
                                       font-weight: 700;
                                       text-decoration: none;
                                       color: #ffffff;
                                       padding: 0px 30px 0px 30px;
                                       border-radius: 2px;
                                       background: #3394D0;
                                       box-shadow: 1px 1px 0px #e0e0e0;""
                               href=""{approvePath}"">
                                    View Approval
                            </a>
                        </p>
                        <br/>
                        <p>{approverText}</p>
                        <br/>
                        <p style=""text-align: center"">This link will expire after 48 hours.</p>
                </div>";

            // Sends are awaited one after another, so an exception for one admin stops the sends
            // to the admins after it.
            foreach (var admin in userAdmins)
                await Emailing.SendGenericEmailTemplate(
                    "Contoso Planner User Account Creation Approval",
                    "User Account Creation Approval",
                    emailContent,
                    (int)admin.ID,
                    new[] { DistributionType.TDS, DistributionType.Email },
                    null,
                    null,
                    schoolId);
        }

        /// <summary>
        /// Notifies requestorId of the outcome. approverId is used to load the school and the
        /// approver's name, which the message shows.
        /// </summary>
        public static async Task SendUserApprovalResponseEmail(int schoolId, int userCount, bool response, int requestorId, int approverId)
        {
            var school = await SchoolData.GetSchool(schoolId, approverId);
            var approver = await GetUser(approverId, approverId);

            string mainMessage;
            // The two bodies differ only in the inline icon reference and the wording about
            // approval or resubmission.
            if (response)
                mainMessage = $@"<table>
                            <tr>
                                <td valign=""top"" width=""30""><img src=""cid:tick.png"" width=""20"" height=""20"" style=""width: 20px; height: 20px"" /></td>
                                <td style=""text-align: justify; word-break:break-word;"">
                                    Your request to create and activate {userCount} user accounts in school
                                    {WebUtility.HtmlEncode(school.Name)} was approved by {WebUtility.HtmlEncode(approver.FirstName)} {WebUtility.HtmlEncode(approver.LastName)}.
                                    You can now use of these accounts.
                                </td>
                            </tr>
                        </table>";
            else
                mainMessage = $@"<table>
                            <tr>
                                <td valign=""top"" width=""30""><img src=""cid:cross.png"" width=""20"" height=""20"" style=""width: 20px; height: 20px"" /></td>
                                <td style=""text-align: justify; word-break:break-word;"">
                                    Your request to create and activate {userCount} user accounts in school
                                    {WebUtility.HtmlEncode(school.Name)} was rejected by {WebUtility.HtmlEncode(approver.FirstName)} {WebUtility.HtmlEncode(approver.LastName)}.
                                    If you require these accounts you will need to resubmit the request.
                                </td>
                            </tr>
                        </table>";


            // Wraps either body in the same styled container used by the approval email.
            var emailContent = $@"<div style=""font-family: sans-serif; color: #736064; text-align: center;""><p>{mainMessage}</p></div>";

            // The same word finishes both the subject and the title passed to the template.
            var responseText = response ? "Approved" : "Rejected";
            await Emailing.SendGenericEmailTemplate(
                $"Contoso Planner User Account Creation {responseText}",
                $"User Account Creation {responseText}",
                emailContent,
                requestorId,
                new[] { DistributionType.TDS, DistributionType.Email },
                null,
                null,
                schoolId);
        }
    }
}
