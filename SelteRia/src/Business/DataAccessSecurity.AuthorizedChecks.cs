/*
 * Authorization guards for a partial DataAccessSecurity class: each method either returns normally
 * or throws, so callers invoke it before reading or writing the entities named by the IDs. Most
 * checks return at once on an empty ID list, let users for whom AuthenticationData.CheckHasAdmin
 * is true through, and otherwise open a non-writable TDSContext on the primary connection and ask
 * whether any target row sits in a school outside the requestor's schools. The requestor's schools
 * come from joining SchoolPeople to Users on PersonID and filtering on Users.UserID. In the
 * ID-list checks, IDs that match no row never cause a throw. Failures throw
 * UnauthorizedAccessException, except the two TT_User checks, which throw a plain Exception.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using ZenvaFen.Settings;
using Microsoft.EntityFrameworkCore;
using System.Security.Cryptography;
using System.Collections;
using System.Net.Mail;
using static SelteRia.DBData.Primary.TDSContext;

namespace SelteRia.Business
{
    public partial class DataAccessSecurity
    {
        /// <summary>
        /// Rooms take their school through the room's TT_File, so a room fails when its file's
        /// SchoolID is not among the requestor's schools. Example: rooms 10 and 11 with files in
        /// schools 4 and 9, requestor linked only to 4: room 11 matches and the call throws.
        /// </summary>
        public async Task CheckTTRoomsAuthorized(IEnumerable<long> ids, int requestorId)
        {
            // An empty list returns at once, without calling the admin check or opening the
            // database.
            if (ids.Any())
            {
                // Admins pass without any query; the context is only opened for other requestors.
                bool hasAdmin = await AuthenticationData.CheckHasAdmin(requestorId);
                if (!hasAdmin)
                {
                    using (var db = new TDSContext(ConnectionType.Primary, false))
                    {
                        // The query looks for a counterexample: AnyAsync is true when at least one
                        // listed room lies outside the requestor's schools, so one bad ID fails
                        // the whole list.
                        bool isNotAuthorized = await db.TT_Rooms
                            .Where(p => ids.Contains(p.ID) 
                                  && !db.SchoolPeople.Join(db.Users, u => u.PersonID, v => v.PersonID,
                                    (u, v) => new { u, v }).Where(v => v.v.UserID == requestorId).Select(u => u.u.SchoolID)
                                  .Contains(p.TT_File.SchoolID))
                            .AnyAsync();
                        if (isNotAuthorized)
                            throw new UnauthorizedAccessException(String.Format("You do not have access to the TT Room {0}", ArrayToString(ids)));
                    }
                }
            }
        }



        /// <summary>
        /// Same rule as the room check, but SchoolID is read directly from each TT_File row.
        /// </summary>
        public async Task CheckTTFilesAuthorized(IEnumerable<long> ids, int requestorId)
        {
            if (ids.Any())
            {
                bool hasAdmin = await AuthenticationData.CheckHasAdmin(requestorId);
                if (!hasAdmin)
                {
                    using (var db = new TDSContext(ConnectionType.Primary, false))
                    {
                        bool isNotAuthorized = await db.TT_Files
                            .Where(p => ids.Contains(p.ID)
                                  && !db.SchoolPeople.Join(db.Users, u => u.PersonID, v => v.PersonID,
                                    (u, v) => new { u, v }).Where(v => v.v.UserID == requestorId).Select(u => u.u.SchoolID)
                                  .Contains(p.SchoolID))
                            .AnyAsync();
                        if (isNotAuthorized)
                            throw new UnauthorizedAccessException(String.Format("You do not have access to the TT File {0}", ArrayToString(ids)));
                    }
                }
            }
        }

        public async Task CheckProctorReportAuthorized(IEnumerable<long> ids, int requestorId)
        {
            if (ids.Any())
            {
                bool hasAdmin = await AuthenticationData.CheckHasAdmin(requestorId);
                if (!hasAdmin)
                {
                    using (var db = new TDSContext(ConnectionType.Primary, false))
                    {
                        // A null SchoolID is read as 0, so a record without a school fails unless
                        // the requestor is linked to a school with ID 0.
                        bool isNotAuthorized = await db.ProctorRecords
                            .Where(p => ids.Contains(p.ID)
                                  && !db.SchoolPeople.Join(db.Users, u => u.PersonID, v => v.PersonID,
                                    (u, v) => new { u, v }).Where(v => v.v.UserID == requestorId).Select(u => u.u.SchoolID)
                                  .Contains(p.SchoolID ?? 0))
                            .AnyAsync();
                        if (isNotAuthorized)
                            throw new UnauthorizedAccessException(String.Format("You do not have access to the proctor report {0}", ArrayToString(ids)));
                    }
                }
            }
        }

        /// <summary>
        /// Synchronous and without the admin shortcut, so admins are held to the same rule. The
        /// single ID is matched against both ID and RequestID; only rows with IsActive true are
        /// checked, and an ID that matches no active row passes.
        /// </summary>
        public void CheckProctorReportAuthorizedSchoolProcUsage(long usageID, int requestorId)
        {
            using (var db = new TDSContext(ConnectionType.Primary, false))
            {
                // A row fails when its SchoolProcID is absent from the procedures
                // SchoolProceduresView lists for the requestor's UserID.
                bool isNotAuthorized = db.SchoolProcUsage.Where(s => (s.ID == usageID || s.RequestID == usageID) && s.IsActive == true
                    && !db.SchoolProceduresView.Where(v => (v.UserID == requestorId)).Select(v => v.SchoolProcID).Contains(s.SchoolProcID)).Any();
                if (isNotAuthorized)
                    throw new UnauthorizedAccessException(String.Format("You do not have access to the proctor report {0}", usageID));
            }
        }

        /// <summary>
        /// Each ID is tried two ways: as a TT_File ID, and as the UsageInstitutionID of a file
        /// reached through its rooms. The second path counts only files with both DateOpened and
        /// DateClosed set that have at least one room.
        /// </summary>
        public async Task CheckTTUsageIDsAuthorized(IEnumerable<long> usageIDs, int requestorId)
        {
            if (usageIDs.Any())
            {
                bool hasAdmin = await AuthenticationData.CheckHasAdmin(requestorId);
                if (!hasAdmin)
                {
                    using (var db = new TDSContext(ConnectionType.Primary, false))
                    {
                        // Example: usageIDs {5}: file 5 is checked, plus every closed file with a
                        // room whose UsageInstitutionID is 5; the AnyAsync predicate then fails if
                        // any of those files has a SchoolID outside the requestor's schools.
                        bool isNotAuthorized = await db.TT_Files.Where(t => usageIDs.Contains(t.ID) || (t.DateOpened.HasValue && t.DateClosed.HasValue
                                  && db.TT_Rooms.Where(p => (p.TT_File != null && p.TT_File.UsageInstitutionID != null) && (usageIDs.Contains((int)p.TT_File.UsageInstitutionID)))
                                  .Select(p => p.TT_File.ID).Contains(t.ID)))
                                  .AnyAsync(t => !db.SchoolPeople.Join(db.Users, u => u.PersonID, v => v.PersonID,
                                    (u, v) => new { u, v }).Where(v => v.v.UserID == requestorId).Select(u => u.u.SchoolID)
                                  .Contains(t.SchoolID));
                        if (isNotAuthorized)
                            throw new UnauthorizedAccessException(String.Format("You do not have access to one or more of the test sessions: {0}", ArrayToString(usageIDs)));
                    }
                }
            }
        }

        /// <summary>
        /// Institution IDs are compared directly against the requestor's SchoolID values, so an
        /// institution passes only when the requestor is linked to a school with the same ID.
        /// </summary>
        public async Task CheckInstitutionAuthorized(IEnumerable<int> ids, int requestorId)
        {
            if (ids.Any())
            {
                bool hasAdmin = await AuthenticationData.CheckHasAdmin(requestorId);
                if (!hasAdmin)
                {
                    using (var db = new TDSContext(ConnectionType.Primary, false))
                    {
                        bool isNotAuthorized = await db.Institutions.Where(p => ids.Contains(p.InstitutionID)
                                  && !db.SchoolPeople.Join(db.Users, u => u.PersonID, v => v.PersonID,
                                    (u, v) => new { u, v }).Where(v => v.v.UserID == requestorId).Select(u => u.u.SchoolID)
                                  .Contains(p.InstitutionID)).AnyAsync();
                        if (isNotAuthorized)
                            throw new UnauthorizedAccessException(String.Format("You do not have access to the institution for IDs: {0}", ArrayToString(ids)));
                    }
                }
            }
        }

        public async Task permChk_School(IEnumerable<long> ids, int requestorId)
        {
            // Unlike most list checks, a null list is accepted and passes.
            if (ids != null && ids.Any())
            {
                bool hasAdmin = await AuthenticationData.CheckHasAdmin(requestorId);
                if (!hasAdmin)
                {
                    using (var db = new TDSContext(ConnectionType.Primary, false))
                    {
                        // Zero IDs are dropped before the query, so a list of only zeros passes.
                        // Example: ids {0, 7} checks school 7 only, though the error text still
                        // lists both.
                        var schoolIds = ids.Where(id => id != 0).ToList();
                        // A school fails only if it has at least one SchoolPeople row and the
                        // requestor is not linked to it; a school with no SchoolPeople rows
                        // passes.
                        bool isNotAuthorized = schoolIds.Count > 0 && await db.SchoolPeople.Where(p => schoolIds.Contains(p.SchoolID)
                                  && !db.SchoolPeople.Join(db.Users, u => u.PersonID, v => v.PersonID,
                                    (u, v) => new { u, v }).Where(v => v.v.UserID == requestorId).Select(u => u.u.SchoolID)
                                  .Contains(p.SchoolID)).AnyAsync();
                        if (isNotAuthorized)
                            throw new UnauthorizedAccessException(String.Format("You do not have access to the Schools for IDs: {0}", ArrayToString(ids)));
                    }
                }
            }
        }

        /// <summary>
        /// Every school link of each listed person must be among the requestor's schools. Example:
        /// person 20 linked to schools 3 and 5, requestor linked only to 3: the row for school 5
        /// fails the check.
        /// </summary>
        public async Task permChk_Person(IEnumerable<long> ids, int requestorId)
        {
            if (ids.Any())
            {
                bool hasAdmin = await AuthenticationData.CheckHasAdmin(requestorId);
                if (!hasAdmin)
                {
                    using (var db = new TDSContext(ConnectionType.Primary, false))
                    {
                        bool isNotAuthorized = await db.SchoolPeople.Where(p => ids.Contains(p.PersonID)
                                  && !db.SchoolPeople.Join(db.Users, u => u.PersonID, v => v.PersonID,
                                    (u, v) => new { u, v }).Where(v => v.v.UserID == requestorId).Select(u => u.u.SchoolID)
                                  .Contains(p.SchoolID)).AnyAsync();
                        if (isNotAuthorized)
                            throw new UnauthorizedAccessException(String.Format("You do not have access to the People for IDs: {0}", ArrayToString(ids)));
                    }
                }
            }
        }

        /// <summary>
        /// IDs are matched against Users.UserID, not Users.ID; each school of each matched user
        /// must be one of the requestor's schools, and a user with no SchoolPeople row drops out of
        /// the inner join and passes.
        /// </summary>
        public async Task permChk_User(IEnumerable<long> ids, int requestorId)
        {
            if (ids.Any())
            {
                bool hasAdmin = await AuthenticationData.CheckHasAdmin(requestorId);
                if (!hasAdmin)
                {
                    using (var db = new TDSContext(ConnectionType.Primary, false))
                    {
                        bool isNotAuthorized = await db.SchoolPeople.Join(db.Users,u => u.PersonID,v => v.PersonID,
                                    (u, v) => new { u, v }).Where(wh => ids.Contains(wh.v.UserID)
                                  && !db.SchoolPeople.Join(db.Users, u => u.PersonID, v => v.PersonID,
                                    (u, v) => new { u, v }).Where(v => v.v.UserID == requestorId).Select(u => u.u.SchoolID)
                                  .Contains(wh.u.SchoolID)).AnyAsync();
                        if (isNotAuthorized)
                            throw new UnauthorizedAccessException(String.Format("You do not have access to the Users for IDs: {0}", ArrayToString(ids)));
                    }
                }
            }
        }

        /// <summary>
        /// A positive user.ID goes through permChk_User with user.ID as the target and user.UserID,
        /// cast to int, as the requestor, and TT_User_Schools is not examined. Otherwise every
        /// distinct school in TT_User_Schools must be linked to the user's own UserID through
        /// SchoolPeople.
        /// </summary>
        public async Task CheckUserSchoolAuthorized(TT_User user)
        {
            StringBuilder sb = new StringBuilder();
            string error = "";
            if (user.ID > 0)
                await permChk_User(new long[] { user.ID }, (int)user.UserID);
            else
            {
                var dbSchoolIDs = user.TT_User_Schools.Select(t => t.SchoolID).Distinct().ToArray();
                using (TDSContext db = new TDSContext(ConnectionType.Primary, connectionWritable: false))
                {
                    // One synchronous query runs per distinct school. Example: TT_User_Schools
                    // holding 3, 3 and 8, user linked only to 3: school 3 is checked once, 8 is
                    // appended to sb, and the method throws.
                    foreach (var schoolID in dbSchoolIDs)
                    {
                        bool hasPermission = db.SchoolPeople
                        .Join(db.Users,
                              p => p.PersonID,
                              u => u.PersonID,
                              (p, u) => new { Person = p, User = u })
                        .Where(u => u.User.UserID == user.UserID && u.Person.SchoolID == schoolID)
                        .Select(p => p.Person.SchoolID)
                        .Distinct()
                        .Any();
                        if (!hasPermission)
                        {
                            if (sb.Length == 0)
                                sb.Append(schoolID);
                            else
                                sb.Append("," + schoolID);
                        }
                    }
                }
                // Only the length of sb decides the outcome; the collected school IDs do not
                // appear in the message.
                error = sb.Length > 0 ? "User does not have permission to all schools" : "";
                if (error.Length > 0)
                    throw new Exception(error);
            }
        }

        /// <summary>
        /// Runs the same steps as CheckUserSchoolAuthorized, with the same outcome and message.
        /// </summary>
        public async Task CheckUserPersonAuthorized(TT_User user)
        {
            StringBuilder sb = new StringBuilder();
            string error = "";
            if (user.ID > 0)
                await permChk_User(new long[] { user.ID }, (int)user.UserID);
            else
            {
                var dbSchoolIDs = user.TT_User_Schools.Select(t => t.SchoolID).Distinct().ToArray();
                using (TDSContext db = new TDSContext(ConnectionType.Primary, connectionWritable: false))
                {
                    foreach (var schoolID in dbSchoolIDs)
                    {
                        bool hasPermission = db.SchoolPeople
                        .Join(db.Users,
                              p => p.PersonID,
                              u => u.PersonID,
                              (p, u) => new { Person = p, User = u })
                        .Where(u => u.User.UserID == user.UserID && u.Person.SchoolID == schoolID)
                        .Select(p => p.Person.SchoolID)
                        .Distinct()
                        .Any();
                        if (!hasPermission)
                        {
                            if (sb.Length == 0)
                                sb.Append(schoolID);
                            else
                                sb.Append("," + schoolID);
                        }
                    }
                }
                error = sb.Length > 0 ? "User does not have permission to all schools" : "";
                if (error.Length > 0)
                    throw new Exception(error);
            }
        }

        public async Task permGrantGeneral(int? personID, int requestorID)
        {
            // A null personID returns without any check.
            if (personID.HasValue)
            {
                bool hasAdmin = await AuthenticationData.CheckHasAdmin(requestorID);
                if (!hasAdmin)
                {
                    using (TDSContext db = new TDSContext(ConnectionType.Primary, connectionWritable: false))
                    {
                        // The self-join on SchoolID passes when a single school holds both the
                        // target person and the person linked to the requestor's user.
                        bool isAble = await db.SchoolPeople.Join(db.SchoolPeople, p => p.SchoolID, r => r.SchoolID,
                                (p, r) => new { p, r }).Where(wh => wh.r.PersonID == personID
                                    && db.Users.Where(u => u.UserID == requestorID).Select(u => u.PersonID).Contains(wh.p.PersonID))
                            .AnyAsync();
                        // Also false when the target person has no SchoolPeople row, since the
                        // self-join then yields nothing.
                        if (!isAble)
                            throw new UnauthorizedAccessException("Unauthorized attempt to upsert person with id:" + personID);
                    }
                }
            }
        }

        public async Task permGrantGeneral(long? userID, int requestorID)
        {
            // A null userID returns without any check. The target is found by Users.ID while the
            // requestor is found by Users.UserID; both are expanded to their SchoolPeople rows,
            // and one shared school is enough.
            if (userID.HasValue)
            {
                bool hasAdmin = await AuthenticationData.CheckHasAdmin(requestorID);
                if (!hasAdmin)
                {
                    using (TDSContext db = new TDSContext(ConnectionType.Primary, connectionWritable: false))
                    {
                        // The first school row of the target user only confirms the user exists;
                        // the requestor passes when sharing any school of the target user.
                        var receivingUser = await db.Users.Join(db.SchoolPeople, u => u.PersonID, p => p.PersonID,
                            (u, p) => new { u, p }).Where(v => v.u.ID == userID).FirstOrDefaultAsync();
                        // A target with no SchoolPeople row leaves receivingUser null, so the
                        // check fails and && skips the second query.
                        bool isAble = receivingUser != null
                            && await db.Users.Join(db.SchoolPeople, u => u.PersonID, p => p.PersonID,
                            (u, p) => new { u, p }).Where(u => u.u.UserID == requestorID
                                && db.Users.Join(db.SchoolPeople, t => t.PersonID, s => s.PersonID, (t, s) => new { t, s })
                                    .Where(r => r.t.ID == userID).Select(r => r.s.SchoolID).Contains(u.p.SchoolID))
                            .AnyAsync();
                        if (!isAble)
                            throw new UnauthorizedAccessException("Unauthorized attempt to upsert user with id:" + userID);
                    }
                }
            }
        }


        public async Task permGrantGeneral(int ownerID, int? modifierID)
        {
            // The check is skipped when modifierID is null. modifierID goes to the admin check as
            // a user ID but is compared to PersonID in the join, and ownerID is also compared to
            // PersonID.
            if (modifierID.HasValue)
            {
                bool hasAdmin = await AuthenticationData.CheckHasAdmin((int)modifierID);
                if (!hasAdmin)
                {
                    using (TDSContext db = new TDSContext(ConnectionType.Primary, connectionWritable: false))
                    {
                        var database = db.SchoolPeople;
                        // The self-join on SchoolID pairs every two people in the same school, so
                        // the check passes when owner and modifier share at least one school.
                        // Example: owner in school 2, modifier in schools 2 and 6: the pair on
                        // school 2 matches.
                        bool isAble = await database.Join(database, p => p.SchoolID, r => r.SchoolID,
                                (p, r) => new { p, r }).Where(wh => wh.r.PersonID == ownerID && wh.p.PersonID == modifierID)
                            .AnyAsync();
                        if (!isAble)
                            throw new UnauthorizedAccessException("Unauthorized attempt to upsert entity with owner id:" + ownerID);
                    }
                }
            }
        }

        public async Task permGrantGeneral(IEnumerable<long> ids, int requestorId)
        {
            // Accepts a null list like permChk_School, but keeps zero IDs and runs the final query
            // synchronously.
            if (ids != null && ids.Any())
            {
                bool hasAdmin = await AuthenticationData.CheckHasAdmin(requestorId);
                if (!hasAdmin)
                {
                    using (TDSContext db = new TDSContext(ConnectionType.Primary, connectionWritable: false))
                    {
                        var database = db.SchoolPeople;
                        // schoolIdx is an unexecuted IQueryable of the requestor's school IDs; it
                        // is composed into the next query rather than run on its own.
                        var schoolIdx = database.Join(db.Users, u => u.PersonID, v => v.PersonID,
                                    (u, v) => new { u, v }).Where(v => v.v.UserID == requestorId).Select(u => u.u.SchoolID);
                        // Despite its name, isAble is true when a SchoolPeople row exists for a
                        // listed school outside the requestor's schools, and that is what triggers
                        // the throw.
                        bool isAble = database.Where(wh => ids.Contains(wh.SchoolID) && !schoolIdx.Contains(wh.SchoolID)).Any();
                        if (isAble)
                            throw new UnauthorizedAccessException("Unauthorized attempt to upsert against school id(s):" + ArrayToString(ids));
                    }
                }
            }
        }
    }
}
