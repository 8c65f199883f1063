/*
 * Manages database-backed edit locks on school items. Each lock row names an item through one of
 * several id fields (SO, TDF, DOF, ST, TT, WP, or a generic type plus id) and records an owning
 * user, session token, client system and date. Read methods count a lock only while its date is
 * within the last 30 days, so refreshing the date keeps a lock alive. New locks start in
 * GetNewFileLock, which fills the owner from the session; a Lock method then sets one item id, and
 * AddFileLock saves and logs the lock. Transfers delete the requestor's lock and rebuild it for
 * another session, and the Delete methods remove rows either for the owner or, after an access
 * check, for everyone.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.Logging;
using ZenvaFen;
using System.Runtime.CompilerServices;

namespace SelteRia.Business
{
    /// <summary>
    /// Stateless static class. Each method that touches the database opens its own TDSContext on
    /// the primary connection and disposes it before returning, so no tracked entities carry over
    /// from one call to the next.
    /// </summary>
    public class FileLockData
    {
        private static readonly object LockingLock = new object();

        #region GET
        /// <summary>
        /// Get a Filelock for admin purposes, doesn't use the authentication token at all
        /// </summary>
        /// <param name="fileLockId"></param>
        /// <param name="requestorId"></param>
        /// <returns></returns>
        public async static Task<Model.FileLock> GetFileLock(int fileLockId, int requestorId)
        {
            // The access check runs before any query, so a denied requestor never reaches the
            // read. No session token is passed here, whereas DeleteFileLock can pass one.
            await DataAccessSecurity.CheckFileLockAccess(fileLockId, null, requestorId);

            Model.FileLock fileLock = null;

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // Matches on ID with no 30-day filter, so an expired lock is still returned here.
                // The loop keeps the last row read, and the result stays null when nothing
                // matches.
                foreach (SelteRia.DBData.Primary.Model.FileLock file in await db.FileLocks.Where(p => p.ID.Equals(fileLockId)).ToArrayAsync())
                {
                    fileLock = new Model.FileLock(file);
                }
            }

            return fileLock;
        }

        /// <summary>
        /// Gets the list of filelocks for a satelite school
        /// </summary>
        /// <param name="schoolId"></param>
        /// <param name="requestorId"></param>
        /// <returns></returns>
        public async static Task<IEnumerable<Model.FileLock>> GetFileLockList(int schoolId, int requestorId)
        {
            // Only school access is checked. The list covers the locks of every user at that
            // school, for every item kind.
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            List<Model.FileLock> fileLocks = new List<Model.FileLock>();

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // Only locks dated after now minus 30 days count. A lock stamped or refreshed 29
                // days ago is listed; one from 31 days ago is not. The cutoff uses the same
                // DatesAndTimes.Now that AddFileLock and RefreshLock write onto locks.
                foreach (SelteRia.DBData.Primary.Model.FileLock file in await db.FileLocks.Where(p => p.SchoolID.Equals(schoolId) && p.Date > DatesAndTimes.Now.AddDays(-30)).ToArrayAsync())
                {
                    fileLocks.Add(new Model.FileLock(file));
                }
            }

            return fileLocks;
        }

        /// <summary>
        /// Get List of filelocks for SO
        /// </summary>
        /// <param name="schoolId"></param>
        /// <param name="itemId"></param>
        /// <param name="requestorId"></param>
        /// <returns></returns>
        public async static Task<IEnumerable<Model.FileLock>> GetSOLockList(int schoolId, int itemId, int requestorId)
        {
            // Access is checked against the item id alone. schoolId then narrows the query, so a
            // lock for the same SO recorded under another school is not returned.
            await DataAccessSecurity.CheckSOFileAccess(itemId, requestorId);

            List<Model.FileLock> fileLocks = new List<Model.FileLock>();

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // A row matches as long as its SOID equals the item. Rows whose SOID is null never
                // satisfy the comparison, so locks on other item kinds drop out.
                foreach (SelteRia.DBData.Primary.Model.FileLock file in await db.FileLocks.Where(p => p.SOID.Equals(itemId) && p.SchoolID.Equals(schoolId) && p.Date > DatesAndTimes.Now.AddDays(-30)).ToArrayAsync())
                {
                    fileLocks.Add(new Model.FileLock(file));
                }
            }

            return fileLocks;
        }

        /// <summary>
        /// Get List of filelocks for TDF
        /// </summary>
        /// <param name="schoolId"></param>
        /// <param name="itemId"></param>
        /// <param name="requestorId"></param>
        /// <returns></returns>
        public async static Task<IEnumerable<Model.FileLock>> GetTDFLockList(int schoolId, int itemId, int requestorId)
        {
            // Same shape as GetSOLockList, keyed on TDFID and guarded by the TDF list access
            // check.
            await DataAccessSecurity.CheckListForTDFX(itemId, requestorId);
            List<Model.FileLock> fileLocks = new List<Model.FileLock>();

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // The 30-day cutoff and the school filter apply here exactly as they do for SO
                // locks.
                foreach (SelteRia.DBData.Primary.Model.FileLock file in await db.FileLocks.Where(p => p.TDFID.Equals(itemId) && p.SchoolID.Equals(schoolId) && p.Date > DatesAndTimes.Now.AddDays(-30)).ToArrayAsync())
                {
                    fileLocks.Add(new Model.FileLock(file));
                }
            }

            return fileLocks;
        }

        /// <summary>
        /// Get List of filelocks for DOF
        /// </summary>
        /// <param name="schoolId"></param>
        /// <param name="itemId"></param>
        /// <param name="requestorId"></param>
        /// <returns></returns>
        public async static Task<IEnumerable<Model.FileLock>> GetDOFLockList(int schoolId, int itemId, int requestorId)
        {
            // The DOF access check runs first. If it throws, no query is made.
            await DataAccessSecurity.RestrictDofAccessAsync(itemId, requestorId);

            List<Model.FileLock> fileLocks = new List<Model.FileLock>();

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // Rows whose DOFID is null never satisfy the comparison, so only DOF locks at this
                // school from the last 30 days come back.
                foreach (SelteRia.DBData.Primary.Model.FileLock file in await db.FileLocks.Where(p => p.DOFID.Equals(itemId) && p.SchoolID.Equals(schoolId) && p.Date > DatesAndTimes.Now.AddDays(-30)).ToArrayAsync())
                {
                    fileLocks.Add(new Model.FileLock(file));
                }
            }

            return fileLocks;
        }

        /// <summary>
        /// Get List of filelocks for ST
        /// </summary>
        /// <param name="schoolId"></param>
        /// <param name="itemId"></param>
        /// <param name="requestorId"></param>
        /// <returns></returns>
        public async static Task<IEnumerable<Model.FileLock>> GetSTLockList(int schoolId, int itemId, int requestorId)
        {
            // Same pattern for ST locks, guarded by the ST file access check.
            await DataAccessSecurity.CheckSTFileAccess(itemId, requestorId);

            List<Model.FileLock> fileLocks = new List<Model.FileLock>();

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                foreach (SelteRia.DBData.Primary.Model.FileLock file in await db.FileLocks.Where(p => p.STID.Equals(itemId) && p.SchoolID.Equals(schoolId) && p.Date > DatesAndTimes.Now.AddDays(-30)).ToArrayAsync())
                {
                    fileLocks.Add(new Model.FileLock(file));
                }
            }

            return fileLocks;
        }

        /// <summary>
        /// Get List of filelocks for TT
        /// </summary>
        /// <param name="schoolId"></param>
        /// <param name="itemId"></param>
        /// <param name="requestorId"></param>
        /// <returns></returns>
        public async static Task<IEnumerable<Model.FileLock>> GetTTLockList(int schoolId, int itemId, int requestorId)
        {
            // Same pattern for TT locks, guarded by the TT file access check.
            await DataAccessSecurity.CheckTTFileAccess(itemId, requestorId);

            List<Model.FileLock> fileLocks = new List<Model.FileLock>();

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                foreach (SelteRia.DBData.Primary.Model.FileLock file in await db.FileLocks.Where(p => p.TTID.Equals(itemId) && p.SchoolID.Equals(schoolId) && p.Date > DatesAndTimes.Now.AddDays(-30)).ToArrayAsync())
                {
                    fileLocks.Add(new Model.FileLock(file));
                }
            }

            return fileLocks;
        }

        /// <summary>
        /// Get List of filelocks for WP
        /// </summary>
        /// <param name="schoolId"></param>
        /// <param name="itemId"></param>
        /// <param name="requestorId"></param>
        /// <returns></returns>
        public async static Task<IEnumerable<Model.FileLock>> GetWPLockList(int schoolId, int itemId, int requestorId)
        {
            // Same pattern for WP locks, guarded by the WP file access check.
            await DataAccessSecurity.CheckWPFileAccess(itemId, requestorId);

            List<Model.FileLock> fileLocks = new List<Model.FileLock>();

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                foreach (SelteRia.DBData.Primary.Model.FileLock file in await db.FileLocks.Where(p => p.WPID.Equals(itemId) && p.SchoolID.Equals(schoolId) && p.Date > DatesAndTimes.Now.AddDays(-30)).ToArrayAsync())
                {
                    fileLocks.Add(new Model.FileLock(file));
                }
            }

            return fileLocks;
        }

        /// <summary>
        /// Get List of filelocks for Log Entry
        /// </summary>
        /// <param name="schoolId"></param>
        /// <param name="type"></param>
        /// <param name="itemId"></param>
        /// <param name="requestorId"></param>
        /// <returns></returns>
        public async static Task<IEnumerable<Model.FileLock>> GetGenericLockList(int schoolId, Log.DataType type, long itemId, int requestorId)
        {
            List<Model.FileLock> fileLocks = new List<Model.FileLock>();

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // A generic lock is identified by the enum cast to int and stored in GenericType,
                // together with a long GenericID. Both must match, so the same numeric id under a
                // different Log.DataType is a separate lock. The school filter and the 30-day
                // window also apply.
                foreach (SelteRia.DBData.Primary.Model.FileLock file in await db.FileLocks.Where(p => p.GenericID.Equals(itemId) && p.GenericType.Equals((int)type) && p.SchoolID.Equals(schoolId) && p.Date > DatesAndTimes.Now.AddDays(-30)).ToArrayAsync())
                {
                    fileLocks.Add(new Model.FileLock(file));
                }
            }

            return fileLocks;
        }

        /// <summary>
        /// Get List of users that have a lock for an SO
        /// </summary>
        /// <param name="schoolId"></param>
        /// <param name="itemId"></param>
        /// <param name="requestorId"></param>
        /// <returns></returns>
        public async static Task<IEnumerable<Model.User>> GetSOLockUserList(int schoolId, int itemId, int requestorId)
        {
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // The inner join from Lock_User to Users drops any lock whose owner has no user
                // row. The projection yields one id per lock, so a user holding two locks on the
                // item appears twice in the list passed on. This filter uses >= where the lock
                // lists use >, so a lock dated exactly 30 days before now is counted here but not
                // there.
                var userIds = await db.FileLocks
                    .Where(a => a.SOID == itemId && a.SchoolID == schoolId && a.Date >= DatesAndTimes.Now.AddDays(-30))
                    .Join(db.Users,
                          file => file.Lock_User,
                          user => user.UserID,
                          (file, user) => user)
                    .Select(a => a.UserID).ToArrayAsync();

                // Ids are widened to long for UserData.GetUserList. Every user-list method here
                // passes the second argument 1 unchanged.
                return await UserData.GetUserList(userIds.Select(a => (long)a), 1);
            }
        }

        /// <summary>
        /// Get List of users that have a lock for a TDF
        /// </summary>
        /// <param name="schoolId"></param>
        /// <param name="itemId"></param>
        /// <param name="requestorId"></param>
        /// <returns></returns>
        public async static Task<IEnumerable<Model.User>> GetTDFLockUserList(int schoolId, int itemId, int requestorId)
        {
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // Same join and 30-day window as GetSOLockUserList, keyed on TDFID.
                var userIds = await db.FileLocks
                    .Where(a => a.TDFID == itemId && a.SchoolID == schoolId && a.Date >= DatesAndTimes.Now.AddDays(-30))
                    .Join(db.Users,
                          file => file.Lock_User,
                          user => user.UserID,
                          (file, user) => user)
                    .Select(a => a.UserID).ToArrayAsync();

                return await UserData.GetUserList(userIds.Select(a => (long)a), 1);
            }
        }

        /// <summary>
        /// Get List of users that have a lock for a DOF
        /// </summary>
        /// <param name="schoolId"></param>
        /// <param name="itemId"></param>
        /// <param name="requestorId"></param>
        /// <returns></returns>
        public async static Task<IEnumerable<Model.User>> GetDOFLockUserList(int schoolId, int itemId, int requestorId)
        {
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // Same join and 30-day window as GetSOLockUserList, keyed on DOFID.
                var userIds = await db.FileLocks
                    .Where(a => a.DOFID == itemId && a.SchoolID == schoolId && a.Date >= DatesAndTimes.Now.AddDays(-30))
                    .Join(db.Users,
                          file => file.Lock_User,
                          user => user.UserID,
                          (file, user) => user)
                    .Select(a => a.UserID).ToArrayAsync();

                return await UserData.GetUserList(userIds.Select(a => (long)a), 1);
            }
        }

        /// <summary>
        /// Get List of users that have a lock for an ST
        /// </summary>
        /// <param name="schoolId"></param>
        /// <param name="itemId"></param>
        /// <param name="requestorId"></param>
        /// <returns></returns>
        public async static Task<IEnumerable<Model.User>> GetSTLockUserList(int schoolId, int itemId, int requestorId)
        {
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // Same join and 30-day window as GetSOLockUserList, keyed on STID.
                var userIds = await db.FileLocks
                    .Where(a => a.STID == itemId && a.SchoolID == schoolId && a.Date >= DatesAndTimes.Now.AddDays(-30))
                    .Join(db.Users,
                          file => file.Lock_User,
                          user => user.UserID,
                          (file, user) => user)
                    .Select(a => a.UserID).ToArrayAsync();

                return await UserData.GetUserList(userIds.Select(a => (long)a), 1);
            }
        }

        /// <summary>
        /// Get List of users that have a lock for a TT
        /// </summary>
        /// <param name="schoolId"></param>
        /// <param name="itemId"></param>
        /// <param name="requestorId"></param>
        /// <returns></returns>
        public async static Task<IEnumerable<Model.User>> GetTTLockUserList(int schoolId, int itemId, int requestorId)
        {
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // Same join and 30-day window as GetSOLockUserList, keyed on TTID.
                var userIds = await db.FileLocks
                    .Where(a => a.TTID == itemId && a.SchoolID == schoolId && a.Date >= DatesAndTimes.Now.AddDays(-30))
                    .Join(db.Users,
                          file => file.Lock_User,
                          user => user.UserID,
                          (file, user) => user)
                    .Select(a => a.UserID).ToArrayAsync();

                return await UserData.GetUserList(userIds.Select(a => (long)a), 1);
            }
        }

        /// <summary>
        /// Get List of users that have a lock for a WP
        /// </summary>
        /// <param name="schoolId"></param>
        /// <param name="itemId"></param>
        /// <param name="requestorId"></param>
        /// <returns></returns>
        public async static Task<IEnumerable<Model.User>> GetWPLockUserList(int schoolId, int itemId, int requestorId)
        {
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // Same join and 30-day window as GetSOLockUserList, keyed on WPID.
                var userIds = await db.FileLocks
                    .Where(a => a.WPID == itemId && a.SchoolID == schoolId && a.Date >= DatesAndTimes.Now.AddDays(-30))
                    .Join(db.Users,
                          file => file.Lock_User,
                          user => user.UserID,
                          (file, user) => user)
                    .Select(a => a.UserID).ToArrayAsync();

                return await UserData.GetUserList(userIds.Select(a => (long)a), 1);
            }
        }

        /// <summary>
        /// Get List of users that have a lock for a Log Entry
        /// </summary>
        /// <param name="schoolId"></param>
        /// <param name="type"></param>
        /// <param name="itemId"></param>
        /// <param name="requestorId"></param>
        /// <returns></returns>
        public async static Task<IEnumerable<Model.User>> GetGenericLockUserList(int schoolId, Log.DataType type, long itemId, int requestorId)
        {
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // Combines the generic type and id filter of GetGenericLockList with the user join
                // used by the other user-list methods.
                var userIds = await db.FileLocks
                    .Where(a => a.GenericID == itemId && a.GenericType == (int)type && a.SchoolID == schoolId && a.Date >= DatesAndTimes.Now.AddDays(-30))
                    .Join(db.Users,
                          file => file.Lock_User,
                          user => user.UserID,
                          (file, user) => user)
                    .Select(a => a.UserID).ToArrayAsync();

                return await UserData.GetUserList(userIds.Select(a => (long)a), 1);
            }
        }
        #endregion

        #region GET Every Lock FOR USER

        /// <summary>
        /// Get List of List of logged in user locks no matter the lock content
        /// </summary>
        /// <param name="requestorId"></param>
        /// <returns></returns>
        public async static Task<IEnumerable<Model.FileLock>> GetUserLockList(int requestorId)
        {
            List<Model.FileLock> fileLocks = new List<Model.FileLock>();

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // Spans every item kind and every school, limited only to locks whose Lock_User is
                // the requestor and that are dated within the last 30 days.
                foreach (SelteRia.DBData.Primary.Model.FileLock file in await db.FileLocks.Where(p => p.Lock_User.Equals(requestorId) && p.Date > DatesAndTimes.Now.AddDays(-30)).ToArrayAsync())
                {
                    fileLocks.Add(new Model.FileLock(file));
                }
            }

            return fileLocks;
        }

        /// <summary>
        /// Get List of logged in user locks for SO
        /// </summary>
        /// <param name="sofId"></param>
        /// <param name="requestorId"></param>
        /// <returns></returns>
        public async static Task<Model.FileLock> GetUserLockForSO(int sofId, int requestorId)
        {
            Model.FileLock fileLock = null;

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // Finds the requestor's own live lock on the SO, across all schools and sessions.
                // If several rows match, the loop keeps the last one read; with none the result is
                // null, which the Transfer wrappers test before use.
                foreach (SelteRia.DBData.Primary.Model.FileLock file in await db.FileLocks.Where(p => p.Lock_User.Equals(requestorId) && p.SOID.Equals(sofId) && p.Date > DatesAndTimes.Now.AddDays(-30)).ToArrayAsync())
                {
                    fileLock = new Model.FileLock(file);
                }
            }

            return fileLock;
        }

        /// <summary>
        /// Get List of logged in user locks for TDF
        /// </summary>
        /// <param name="tdfId"></param>
        /// <param name="requestorId"></param>
        /// <returns></returns>
        public async static Task<Model.FileLock> GetUserLockForTDF(int tdfId, int requestorId)
        {
            Model.FileLock fileLock = null;

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // Same lookup as GetUserLockForSO, keyed on TDFID.
                foreach (SelteRia.DBData.Primary.Model.FileLock file in await db.FileLocks.Where(p => p.Lock_User.Equals(requestorId) && p.TDFID.Equals(tdfId) && p.Date > DatesAndTimes.Now.AddDays(-30)).ToArrayAsync())
                {
                    fileLock = new Model.FileLock(file);
                }
            }

            return fileLock;
        }

        /// <summary>
        /// Get List of logged in user locks for DOF
        /// </summary>
        /// <param name="dofId"></param>
        /// <param name="requestorId"></param>
        /// <returns></returns>
        public async static Task<Model.FileLock> GetUserLockForDOF(int dofId, int requestorId)
        {
            Model.FileLock fileLock = null;

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // Same lookup as GetUserLockForSO, keyed on DOFID.
                foreach (SelteRia.DBData.Primary.Model.FileLock file in await db.FileLocks.Where(p => p.Lock_User.Equals(requestorId) && p.DOFID.Equals(dofId) && p.Date > DatesAndTimes.Now.AddDays(-30)).ToArrayAsync())
                {
                    fileLock = new Model.FileLock(file);
                }
            }

            return fileLock;
        }

        /// <summary>
        /// Get List of logged in user locks for ST
        /// </summary>
        /// <param name="itemId"></param>
        /// <param name="requestorId"></param>
        /// <returns></returns>
        public async static Task<Model.FileLock> GetUserLockForST(int itemId, int requestorId)
        {
            Model.FileLock fileLock = null;

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // Same lookup as GetUserLockForSO, keyed on STID.
                foreach (SelteRia.DBData.Primary.Model.FileLock file in await db.FileLocks.Where(p => p.Lock_User.Equals(requestorId) && p.STID.Equals(itemId) && p.Date > DatesAndTimes.Now.AddDays(-30)).ToArrayAsync())
                {
                    fileLock = new Model.FileLock(file);
                }
            }

            return fileLock;
        }

        /// <summary>
        /// Get List of logged in user locks for TT
        /// </summary>
        /// <param name="itemId"></param>
        /// <param name="requestorId"></param>
        /// <returns></returns>
        public async static Task<Model.FileLock> GetUserLockForTT(int itemId, int requestorId)
        {
            Model.FileLock fileLock = null;

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // Same lookup as GetUserLockForSO, keyed on TTID.
                foreach (SelteRia.DBData.Primary.Model.FileLock file in await db.FileLocks.Where(p => p.Lock_User.Equals(requestorId) && p.TTID.Equals(itemId) && p.Date > DatesAndTimes.Now.AddDays(-30)).ToArrayAsync())
                {
                    fileLock = new Model.FileLock(file);
                }
            }

            return fileLock;
        }

        /// <summary>
        /// Get List of logged in user locks for WP
        /// </summary>
        /// <param name="itemId"></param>
        /// <param name="requestorId"></param>
        /// <returns></returns>
        public async static Task<Model.FileLock> GetUserLockForWP(int itemId, int requestorId)
        {
            Model.FileLock fileLock = null;

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // Same lookup as GetUserLockForSO, keyed on WPID.
                foreach (SelteRia.DBData.Primary.Model.FileLock file in await db.FileLocks.Where(p => p.Lock_User.Equals(requestorId) && p.WPID.Equals(itemId) && p.Date > DatesAndTimes.Now.AddDays(-30)).ToArrayAsync())
                {
                    fileLock = new Model.FileLock(file);
                }
            }

            return fileLock;
        }

        /// <summary>
        /// Get List of logged in user locks for Log Entry
        /// </summary>
        /// <param name="type"></param>
        /// <param name="itemId"></param>
        /// <param name="requestorId"></param>
        /// <returns></returns>
        public async static Task<Model.FileLock> GetUserLockForGeneric(Log.DataType type, long itemId, int requestorId)
        {
            Model.FileLock fileLock = null;

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // Both the cast type and the long id must match, as in GetGenericLockList. There
                // is no school filter here.
                foreach (SelteRia.DBData.Primary.Model.FileLock file in await db.FileLocks.Where(p => p.Lock_User.Equals(requestorId) && p.GenericType.Equals((int)type) && p.GenericID.Equals(itemId) && p.Date > DatesAndTimes.Now.AddDays(-30)).ToArrayAsync())
                {
                    fileLock = new Model.FileLock(file);
                }
            }

            return fileLock;
        }

        #endregion

        #region ADD Locked and lock Files

        public async static Task<Model.FileLock> GetNewFileLock(int schoolId, Guid authenticationToken, int requestorId)
        {
            // Builds an unsaved lock for the requestor's current session, after checking that the
            // requestor may act for the school.
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            DBData.Primary.Model.UserSession session;

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // The session is looked up by token and requestor together, so a token that
                // belongs to another user's session finds nothing. The fields below are read
                // straight from the returned row.
                session = await db.UserSessions.Where(p => p.AuthenticationToken.Equals(authenticationToken) && p.UserID.Equals(requestorId)).FirstOrDefaultAsync();
            }

            // The returned lock has only the school and the owner fields set, with no item id and
            // no date. The Lock methods set one item id, and AddFileLock stamps the date and
            // inserts the row.
            return new Model.FileLock(new DBData.Primary.Model.FileLock()
            {
                SchoolID = schoolId,
                Lock_ClientSystem = session.ClientSystemID,
                Lock_Session = session.AuthenticationToken,
                Lock_User = session.UserID
            });
        }


        public async static Task<Model.FileLock> AddFileLock(Model.FileLock fileLock, int requestorId)
        {
            // Access checks run only for the id kinds that are set, and only SO, TDF and DOF ids
            // are checked in this method.
            if (fileLock.SOID.HasValue)
            {
                await DataAccessSecurity.CheckSOFAccess(fileLock.SOID.Value, requestorId);
            }

            if (fileLock.TDFID.HasValue)
            {
                await DataAccessSecurity.CheckListForTDFX(fileLock.TDFID.Value, requestorId);
            }

            if (fileLock.DOFID.HasValue)
            {
                await DataAccessSecurity.RestrictDofAccessAsync(fileLock.DOFID.Value, requestorId);
            }

            // A positive ID marks a lock that already exists in the database, so inserting it
            // again is refused before any write.
            if (fileLock.ID > 0)
            {
                throw new Exception("An existing file lock cannot be inserted, it must be updated");
            }

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // The session test is skipped when Lock_User equals the requestor. Otherwise the
                // requestor must own a session whose token and client system both match the
                // lock's. For example, a lock naming user 5 but submitted by user 7 passes only if
                // user 7 has a session with that token and client system.
                if (fileLock.Lock_User != requestorId && db.UserSessions.Where(p => p.AuthenticationToken.Equals(fileLock.Lock_Session) && p.ClientSystemID.Equals(fileLock.Lock_ClientSystem) && p.UserID.Equals(requestorId)).Count() == 0)
                {
                    throw new Exception("File locks can only be created for sessions attached to the requesting user account");
                }

                // Stamping the date here starts the 30-day window that every read filter uses.
                // RefreshLock later moves the date forward.
                fileLock.Date = DatesAndTimes.Now;

                // At this point the new row is only tracked as Added. The database query below
                // therefore cannot return it, and RemoveRange touches only rows saved earlier.
                db.FileLocks.Add(fileLock.FileLockData);

                //remove any locks made previously to prevent deadlock from the same user
                db.FileLocks.RemoveRange(await db.FileLocks.Where(a => ((fileLock.DOFID != null && a.DOFID == fileLock.DOFID) || (fileLock.TDFID != null && a.TDFID == fileLock.TDFID) || (fileLock.SOID != null && a.SOID == fileLock.SOID)) && a.Lock_User == fileLock.Lock_User).ToArrayAsync());

                // One SaveChangesAsync writes the insert and the removals together. Only DOF, TDF
                // and SO ids take part in the removal, so earlier ST, TT, WP or generic locks by
                // the same user stay. The removal ignores both the 30-day window and the session,
                // so the user's lock from another session is dropped as well.
                await db.SaveChangesAsync();

                // RefreshIds is called after saving and before the log entry, which records
                // fileLock.ID.
                fileLock.RefreshIds();
            }

            // The log entry is written after the context is disposed. If this write fails, the
            // lock has already been saved.
            await Log.AddLog(Log.Operation.Add, Log.DataType.Lock, fileLock.ID, null, existingValueComment: "FileLock", requestorId: requestorId);

            return fileLock;
        }

        /// <summary>
        /// Transfer a FileLock held by the requestor to a new lock for the given session
        /// </summary>
        /// <param name="schoolId"></param>
        /// <param name="authenticationToken"></param>
        /// <param name="fileLockId"></param>
        /// <param name="requestorId"></param>
        /// <returns></returns>
        public async static Task<Model.FileLock> TransferFileLock(int schoolId, Guid authenticationToken, int fileLockId, int requestorId)
        {
            // GetFileLock performs the access check and ignores the 30-day window, so an expired
            // lock can still be transferred if its row exists.
            Model.FileLock fileLock = await GetFileLock(fileLockId, requestorId);

            // Only the lock's current owner may move it. Any other requestor gets
            // UnauthorizedAccessException and nothing is deleted.
            if (fileLock.Lock_User.Equals(requestorId))
            {
                // The old lock is deleted before the new one is created. A null token lets
                // DeleteFileLock act without the old session. If no branch below matches, the old
                // lock is already gone when the exception is thrown.
                await DeleteFileLock(null, fileLockId, requestorId);

                // Branches are tried in a fixed order, SO first and generic last, so a row
                // carrying several ids is rebuilt for the first kind found only. Each Lock call
                // builds the new lock from the given authenticationToken and schoolId, not from
                // the old row's session or school.
                if (fileLock.SOID.HasValue)
                {
                    return await LockSO(schoolId, authenticationToken, fileLock.SOID.Value, requestorId);
                }
                else if (fileLock.TDFID.HasValue)
                {
                    return await LockTDF(schoolId, authenticationToken, fileLock.TDFID.Value, requestorId);
                }
                else if (fileLock.DOFID.HasValue)
                {
                    return await LockDOF(schoolId, authenticationToken, fileLock.DOFID.Value, requestorId);
                }
                else if (fileLock.STID.HasValue)
                {
                    return await LockST(schoolId, authenticationToken, fileLock.STID.Value, requestorId);
                }
                else if (fileLock.TTID.HasValue)
                {
                    return await LockTT(schoolId, authenticationToken, fileLock.TTID.Value, requestorId);
                }
                else if (fileLock.WPID.HasValue)
                {
                    return await LockWP(schoolId, authenticationToken, fileLock.WPID.Value, requestorId);
                }
                else if ((fileLock.GenericType != Log.DataType.Undefined) && (fileLock.GenericID.HasValue))
                {
                    return await LockGeneric(schoolId, authenticationToken, fileLock.GenericType, fileLock.GenericID.Value, requestorId);
                }
                else
                {
                    throw new Exception("Unexpected lock file type");
                }
            }
            else
            {
                throw new UnauthorizedAccessException("You can only transfer locks currently held by your account");
            }
        }

        /// <summary>
        /// Transfer a file lock for a SO
        /// </summary>
        /// <param name="schoolId"></param>
        /// <param name="authenticationToken"></param>
        /// <param name="sofId"></param>
        /// <param name="requestorId"></param>
        /// <returns></returns>
        public async static Task<Model.FileLock> TransferLockForSO(int schoolId, Guid authenticationToken, int sofId, int requestorId)
        {
            // Finds the requestor's own live lock on the SO and hands its ID to TransferFileLock.
            // A null result, or an ID of 0 or less, means there is nothing to move, and
            // KeyNotFoundException is thrown.
            Model.FileLock fileLock = await GetUserLockForSO(sofId, requestorId);

            if (fileLock != null && fileLock.ID > 0)
            {
                return await TransferFileLock(schoolId, authenticationToken, fileLock.ID, requestorId);
            }
            else
            {
                throw new KeyNotFoundException("You do not hold a lock for this file");
            }
        }

        /// <summary>
        /// Transfer a file lock for a TDF
        /// </summary>
        /// <param name="schoolId"></param>
        /// <param name="authenticationToken"></param>
        /// <param name="tdfId"></param>
        /// <param name="requestorId"></param>
        /// <returns></returns>
        public async static Task<Model.FileLock> TransferLockForTDF(int schoolId, Guid authenticationToken, int tdfId, int requestorId)
        {
            // As TransferLockForSO, using the requestor's live TDF lock.
            Model.FileLock fileLock = await GetUserLockForTDF(tdfId, requestorId);

            if (fileLock != null && fileLock.ID > 0)
            {
                return await TransferFileLock(schoolId, authenticationToken, fileLock.ID, requestorId);
            }
            else
            {
                throw new KeyNotFoundException("You do not hold a lock for this file");
            }
        }

        /// <summary>
        /// Transfer a file lock for a DOF
        /// </summary>
        /// <param name="schoolId"></param>
        /// <param name="authenticationToken"></param>
        /// <param name="dofId"></param>
        /// <param name="requestorId"></param>
        /// <returns></returns>
        public async static Task<Model.FileLock> TransferLockForDOF(int schoolId, Guid authenticationToken, int dofId, int requestorId)
        {
            // As TransferLockForSO, using the requestor's live DOF lock.
            Model.FileLock fileLock = await GetUserLockForDOF(dofId, requestorId);

            if (fileLock != null && fileLock.ID > 0)
            {
                return await TransferFileLock(schoolId, authenticationToken, fileLock.ID, requestorId);
            }
            else
            {
                throw new KeyNotFoundException("You do not hold a lock for this file");
            }
        }

        /// <summary>
        /// Transfer a file lock for a ST
        /// </summary>
        /// <param name="schoolId"></param>
        /// <param name="authenticationToken"></param>
        /// <param name="itemId"></param>
        /// <param name="requestorId"></param>
        /// <returns></returns>
        public async static Task<Model.FileLock> TransferLockForST(int schoolId, Guid authenticationToken, int itemId, int requestorId)
        {
            // As TransferLockForSO, using the requestor's live ST lock.
            Model.FileLock fileLock = await GetUserLockForST(itemId, requestorId);

            if (fileLock != null && fileLock.ID > 0)
            {
                return await TransferFileLock(schoolId, authenticationToken, fileLock.ID, requestorId);
            }
            else
            {
                throw new KeyNotFoundException("You do not hold a lock for this file");
            }
        }

        /// <summary>
        /// Transfer a file lock for a TT
        /// </summary>
        /// <param name="schoolId"></param>
        /// <param name="authenticationToken"></param>
        /// <param name="itemId"></param>
        /// <param name="requestorId"></param>
        /// <returns></returns>
        public async static Task<Model.FileLock> TransferLockForTT(int schoolId, Guid authenticationToken, int itemId, int requestorId)
        {
            // As TransferLockForSO, using the requestor's live TT lock.
            Model.FileLock fileLock = await GetUserLockForTT(itemId, requestorId);

            if (fileLock != null && fileLock.ID > 0)
            {
                return await TransferFileLock(schoolId, authenticationToken, fileLock.ID, requestorId);
            }
            else
            {
                throw new KeyNotFoundException("You do not hold a lock for this file");
            }
        }

        /// <summary>
        /// Transfer a file lock for a WP
        /// </summary>
        /// <param name="schoolId"></param>
        /// <param name="authenticationToken"></param>
        /// <param name="itemId"></param>
        /// <param name="requestorId"></param>
        /// <returns></returns>
        public async static Task<Model.FileLock> TransferLockForWP(int schoolId, Guid authenticationToken, int itemId, int requestorId)
        {
            // As TransferLockForSO, using the requestor's live WP lock.
            Model.FileLock fileLock = await GetUserLockForWP(itemId, requestorId);

            if (fileLock != null && fileLock.ID > 0)
            {
                return await TransferFileLock(schoolId, authenticationToken, fileLock.ID, requestorId);
            }
            else
            {
                throw new KeyNotFoundException("You do not hold a lock for this file");
            }
        }


        /// <summary>
        /// Transfer a file lock for a Log Entry
        /// </summary>
        /// <param name="schoolId"></param>
        /// <param name="authenticationToken"></param>
        /// <param name="type"></param>
        /// <param name="itemId"></param>
        /// <param name="requestorId"></param>
        /// <returns></returns>
        public async static Task<Model.FileLock> TransferLockForGeneric(int schoolId, Guid authenticationToken, Log.DataType type, long itemId, int requestorId)
        {
            // As TransferLockForSO, using the requestor's live lock on the typed generic entry.
            Model.FileLock fileLock = await GetUserLockForGeneric(type, itemId, requestorId);

            if (fileLock != null && fileLock.ID > 0)
            {
                return await TransferFileLock(schoolId, authenticationToken, fileLock.ID, requestorId);
            }
            else
            {
                throw new KeyNotFoundException("You do not hold a lock for this file");
            }
        }

        public async static Task RefreshLock(Guid authenticationToken, int itemId, int requestorId)
        {
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // itemId here is the lock's own ID. The match is on the session token, not the
                // user, so only the session that holds the lock can extend it.
                var fileLock = db.FileLocks.Where(a => a.ID == itemId && a.Lock_Session == authenticationToken);

                // Any and First each send a query. The entity returned by First is tracked, so
                // setting its Date and saving updates that one row.
                if (fileLock.Any())
                {
                    // For example, a lock stamped 25 days ago would drop out of the reads in 5
                    // days. Refreshing it now keeps it visible for another 30.
                    fileLock.First().Date = DatesAndTimes.Now;
                    await db.SaveChangesAsync();
                }
                else
                {
                    // No row with this ID and token exists, or the lock belongs to another
                    // session. No write is made.
                    throw new KeyNotFoundException("You do not hold a lock for this file");
                }
            }
        }
        #endregion

        #region Lock files

        //The idea here is to create the locking file as soon as a form is opened off the back of an API call

        public async static Task<Model.FileLock> LockSO(int schoolId, Guid authenticationToken, int sofId, int requestorId)
        {
            // Each Lock method sets exactly one item id on a fresh lock, so the removal of earlier
            // locks in AddFileLock sees a single kind.
            Model.FileLock fileLock = await GetNewFileLock(schoolId, authenticationToken, requestorId);
            fileLock.SOID = sofId;
            return await AddFileLock(fileLock, requestorId);
        }

        public async static Task<Model.FileLock> LockTDF(int schoolId, Guid authenticationToken, int tdfId, int requestorId)
        {
            Model.FileLock fileLock = await GetNewFileLock(schoolId, authenticationToken, requestorId);
            // A TDF lock triggers the TDF access check and replaces the requestor's earlier TDF
            // lock on the same id.
            fileLock.TDFID = tdfId;
            return await AddFileLock(fileLock, requestorId);
        }

        public async static Task<Model.FileLock> LockDOF(int schoolId, Guid authenticationToken, int dofId, int requestorId)
        {
            Model.FileLock fileLock = await GetNewFileLock(schoolId, authenticationToken, requestorId);
            // A DOF lock triggers the DOF access check and replaces the requestor's earlier DOF
            // lock on the same id.
            fileLock.DOFID = dofId;
            return await AddFileLock(fileLock, requestorId);
        }

        public async static Task<Model.FileLock> LockST(int schoolId, Guid authenticationToken, int itemId, int requestorId)
        {
            Model.FileLock fileLock = await GetNewFileLock(schoolId, authenticationToken, requestorId);
            // For ST, TT and WP locks, AddFileLock makes no item access check and removes no
            // earlier lock.
            fileLock.STID = itemId;
            return await AddFileLock(fileLock, requestorId);
        }

        public async static Task<Model.FileLock> LockTT(int schoolId, Guid authenticationToken, int itemId, int requestorId)
        {
            Model.FileLock fileLock = await GetNewFileLock(schoolId, authenticationToken, requestorId);
            fileLock.TTID = itemId;
            return await AddFileLock(fileLock, requestorId);
        }

        public async static Task<Model.FileLock> LockWP(int schoolId, Guid authenticationToken, int itemId, int requestorId)
        {
            Model.FileLock fileLock = await GetNewFileLock(schoolId, authenticationToken, requestorId);
            fileLock.WPID = itemId;
            return await AddFileLock(fileLock, requestorId);
        }

        public async static Task<Model.FileLock> LockGeneric(int schoolId, Guid authenticationToken, Log.DataType type, long itemId, int requestorId)
        {
            Model.FileLock fileLock = await GetNewFileLock(schoolId, authenticationToken, requestorId);
            // Both the type and the id must be set, because the reads and TransferFileLock match
            // on the pair.
            fileLock.GenericType = type;
            fileLock.GenericID = itemId;
            return await AddFileLock(fileLock, requestorId);
        }
        #endregion

        #region Unlock Files

        public async static Task UnlockSO(Guid authenticationToken, int sofId, int requestorId)
        {
            // Looks up the requestor's live lock on the SO and deletes it by ID. The session token
            // is passed on to the access check in DeleteFileLock.
            await DeleteFileLock(authenticationToken, (await GetUserLockForSO(sofId, requestorId)).ID, requestorId);
        }

        public async static Task UnlockTDF(Guid authenticationToken, int tdfId, int requestorId)
        {
            // Same as UnlockSO for the requestor's live TDF lock.
            await DeleteFileLock(authenticationToken, (await GetUserLockForTDF(tdfId, requestorId)).ID, requestorId);
        }

        public async static Task UnlockDOF(Guid authenticationToken, int dofId, int requestorId)
        {
            // Same as UnlockSO for the requestor's live DOF lock.
            await DeleteFileLock(authenticationToken, (await GetUserLockForDOF(dofId, requestorId)).ID, requestorId);
        }

        public async static Task UnlockST(Guid authenticationToken, int itemId, int requestorId)
        {
            // Same as UnlockSO for the requestor's live ST lock.
            await DeleteFileLock(authenticationToken, (await GetUserLockForST(itemId, requestorId)).ID, requestorId);
        }

        public async static Task UnlockTT(Guid authenticationToken, int itemId, int requestorId)
        {
            // Same as UnlockSO for the requestor's live TT lock.
            await DeleteFileLock(authenticationToken, (await GetUserLockForTT(itemId, requestorId)).ID, requestorId);
        }

        public async static Task UnlockWP(Guid authenticationToken, int itemId, int requestorId)
        {
            // Same as UnlockSO for the requestor's live WP lock.
            await DeleteFileLock(authenticationToken, (await GetUserLockForWP(itemId, requestorId)).ID, requestorId);
        }
        public async static Task UnlockGeneric(Guid authenticationToken, Log.DataType type, long itemId, int requestorId)
        {
            // Same as UnlockSO, looking up the lock by generic type and id.
            await DeleteFileLock(authenticationToken, (await GetUserLockForGeneric(type, itemId, requestorId)).ID, requestorId);
        }
        #endregion


        #region DELETEEEEEE

        /// <summary>
        /// Delete all FileLocks for a SO, requires admin user
        /// </summary>
        /// <param name="sofId"></param>
        /// <returns></returns>
        public async static Task DeleteSOFileLocksAdmin(int sofId, int requestorId)
        {
            // The SO file access check gates a delete that covers every user.
            await DataAccessSecurity.CheckSOFileAccess(sofId, requestorId);

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // Removes every lock on the SO for all users, sessions and schools, with no 30-day
                // limit. Nothing is logged. An item with no locks saves no changes.
                db.FileLocks.RemoveRange(await db.FileLocks.Where(p => p.SOID.Equals(sofId)).ToArrayAsync());
                await db.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Delete all FileLocks for a TDF, requires admin user
        /// </summary>
        /// <param name="tdfId"></param>
        /// <returns></returns>
        public async static Task DeleteTDFFileLocksAdmin(int tdfId, int requestorId)
        {
            await DataAccessSecurity.CheckListForTDFX(tdfId, requestorId);

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // Removes every TDF lock on the item regardless of owner, school or age.
                db.FileLocks.RemoveRange(await db.FileLocks.Where(p => p.TDFID.Equals(tdfId)).ToArrayAsync());
                await db.SaveChangesAsync();
            }
        }


        /// <summary>
        /// Delete all FileLocks for a DOF, requires admin user
        /// </summary>
        /// <param name="dofId"></param>
        /// <returns></returns>
        public async static Task DeleteDOFFileLocksAdmin(int dofId, int requestorId)
        {
            await DataAccessSecurity.RestrictDofAccessAsync(dofId, requestorId);

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // Removes every DOF lock on the item regardless of owner, school or age.
                db.FileLocks.RemoveRange(await db.FileLocks.Where(p => p.DOFID.Equals(dofId)).ToArrayAsync());
                await db.SaveChangesAsync();
            }
        }


        /// <summary>
        /// Delete all FileLocks for a ST, requires admin user
        /// </summary>
        /// <param name="itemId"></param>
        /// <returns></returns>
        public async static Task DeleteSTFileLocksAdmin(int itemId, int requestorId)
        {
            await DataAccessSecurity.CheckSTFileAccess(itemId, requestorId);

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // Removes every ST lock on the item regardless of owner, school or age.
                db.FileLocks.RemoveRange(await db.FileLocks.Where(p => p.STID.Equals(itemId)).ToArrayAsync());
                await db.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Delete all FileLocks for a TT, requires admin user
        /// </summary>
        /// <param name="itemId"></param>
        /// <returns></returns>
        public async static Task DeleteTTFileLocksAdmin(int itemId, int requestorId)
        {
            await DataAccessSecurity.CheckTTFileAccess(itemId, requestorId);

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // Removes every TT lock on the item regardless of owner, school or age.
                db.FileLocks.RemoveRange(await db.FileLocks.Where(p => p.TTID.Equals(itemId)).ToArrayAsync());
                await db.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Delete all FileLocks for a WP, requires admin user
        /// </summary>
        /// <param name="itemId"></param>
        /// <returns></returns>
        public async static Task DeleteWPFileLocksAdmin(int itemId, int requestorId)
        {
            await DataAccessSecurity.CheckWPFileAccess(itemId, requestorId);

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // Removes every WP lock on the item regardless of owner, school or age.
                db.FileLocks.RemoveRange(await db.FileLocks.Where(p => p.WPID.Equals(itemId)).ToArrayAsync());
                await db.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Delete all FileLocks Log Entry, requires admin user
        /// </summary>
        /// <param name="itemId"></param>
        /// <returns></returns>
        public async static Task DeleteGenericFileLocksAdmin(Log.DataType type, long itemId, int requestorId)
        {
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // The matching locks are loaded first so their ids can be passed to the access
                // check as a set. The type filter covers all schools and ages.
                var locks = await db.FileLocks.Where(p => p.GenericType == (int)type && p.GenericID == itemId).ToArrayAsync();
                await DataAccessSecurity.CheckFileLockAccess(locks.Select(p => p.ID), null, requestorId);
                // Removal only happens once the access check has returned. If it throws, the
                // loaded rows are left untouched.
                db.FileLocks.RemoveRange(locks);
                await db.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Deletes a file lock and logs the operation
        /// </summary>
        /// <param name="authenticationToken"></param>
        /// <param name="fileLockId"></param>
        /// <param name="requestorId"></param>
        /// <returns></returns>
        public async static Task DeleteFileLock(Guid? authenticationToken, int fileLockId, int requestorId)
        {
            // The token may be null. TransferFileLock passes null, while the Unlock methods pass
            // the caller's token.
            await DataAccessSecurity.CheckFileLockAccess(fileLockId, authenticationToken, requestorId);

            DBData.Primary.Model.FileLock fileLock;

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // Filtering on Lock_User as well means a lock held by someone else is left in
                // place without an error, and no log entry is written for it.
                fileLock = await db.FileLocks.Where(p => p.ID.Equals(fileLockId) && p.Lock_User.Equals(requestorId)).FirstOrDefaultAsync();

                if (fileLock != null)
                {
                    db.FileLocks.Remove(fileLock);
                    await db.SaveChangesAsync();
                }
            }

            if (fileLock != null)
            {
                // Each deletion writes three entries, one each for the SO, TDF and DOF id, holding
                // that id or null. ST, TT, WP and generic ids are not recorded. The entity is read
                // after its context is disposed, using only values already loaded.
                await Log.AddLog(Log.Operation.Delete, Log.DataType.Lock, fileLock.ID, fileLock.SOID ?? default(long?), null, null, "Type", null, "SO", requestorId);
                await Log.AddLog(Log.Operation.Delete, Log.DataType.Lock, fileLock.ID, fileLock.TDFID ?? default(long?), null, null, "Type", null, "TDF", requestorId);
                await Log.AddLog(Log.Operation.Delete, Log.DataType.Lock, fileLock.ID, fileLock.DOFID ?? default(long?), null, null, "Type", null, "DOF", requestorId);
            }
        }

        /// <summary>
        /// Deletes a file lock requires admin user
        /// </summary>
        /// <param name="fileLockId"></param>
        /// <returns></returns>
        public async static Task DeleteFileLockAdmin(int fileLockId, int requestorId)
        {
            await DataAccessSecurity.CheckFileLockAccess(fileLockId, null, requestorId);

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // Deletes by ID regardless of owner, date or session, and writes no log entry. An
                // ID with no row makes the remove and save a no-op once the access check has
                // passed.
                db.FileLocks.RemoveRange(await db.FileLocks.Where(p => p.ID.Equals(fileLockId)).ToArrayAsync());
                await db.SaveChangesAsync();
            }
        }

        #endregion
    }
}
