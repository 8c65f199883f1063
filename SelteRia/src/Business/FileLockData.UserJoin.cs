/*
 * Reads, creates, refreshes, transfers and removes file lock rows. Each row ties one item to a
 * user, a session token and a client system, through one item column per kind (SO, TDF, DOF, ST,
 * TT, WP) or a generic type and ID pair. Every method is static and opens its own TDSContext on
 * the primary connection, so calls share no database state and each write is committed by its own
 * SaveChangesAsync. Locking runs GetNewFileLock to copy the caller's session onto an unsaved lock,
 * sets one item column, then saves through AddFileLock. Transfer deletes the held lock and relocks
 * through that same path, and each Unlock method finds the requestor's lock before DeleteFileLock
 * removes and logs it.
 */
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using Microsoft.EntityFrameworkCore;
using EntityState = Microsoft.EntityFrameworkCore.EntityState;
using ZenvaFen;
using SelteRia.Logging;

namespace SelteRia.Business
{
    /// <summary>
    /// Static data-access entry points for file locks. The Gets region only reads rows and maps
    /// them to SelteRia.Model.FileLock or user models. The Other region writes, and several of its
    /// methods await a DataAccessSecurity call before touching the database.
    /// </summary>
    public class FileLockData
    {
        #region Lock Helpers
        private static readonly object LockingLock = new object();
        #endregion


        #region Gets

        /// <summary>
        /// Awaits the lock access check with no session token before querying, then maps the row
        /// with this ID. Returns null when no row matches, and if more than one row came back the
        /// loop keeps the last one mapped.
        /// </summary>
        public static async Task<SelteRia.Model.FileLock> GetFileLock(int fileLockId, int requestorId)
        {
            await DataAccessSecurity.CheckFileLockAccess(fileLockId, null, requestorId);

            SelteRia.Model.FileLock fileLock = null;

            using (SelteRia.DBData.Primary.TDSContext db = new SelteRia.DBData.Primary.TDSContext(SelteRia.DBData.Primary.TDSContext.ConnectionType.Primary, false, false))
            {
                foreach (var item in await db.FileLocks.Where(p => p.ID.Equals(fileLockId)
                    ).ToArrayAsync())
                {
                    fileLock = new SelteRia.Model.FileLock(item);
                }
            }

            return fileLock;
        }

        /// <summary>
        /// Returns locks whose linked DOF, TDF or SO record belongs to the school, reached through
        /// the navigation properties rather than the lock's own SchoolID column. The join to Users
        /// is an inner join that projects back the lock, so a lock whose Lock_User has no matching
        /// UserID row is left out. Locks on ST, TT, WP or generic items match only through one of
        /// those three links. An empty list comes back when nothing matches.
        /// </summary>
        public static async Task<IEnumerable<SelteRia.Model.FileLock>> GetFileLockList(int schoolId, int requestorId)
        {
            List<SelteRia.Model.FileLock> retVal = new List<SelteRia.Model.FileLock>();

            using (SelteRia.DBData.Primary.TDSContext db = new SelteRia.DBData.Primary.TDSContext(SelteRia.DBData.Primary.TDSContext.ConnectionType.Primary, false, false))
            {
                // Each school test is paired with a not-null check on the same link, so a lock
                // with no DOF link is judged only by its TDF or SO link.
                foreach (var file in (await
                    db.FileLocks.Join(db.Users, a => a.Lock_User, user => user.UserID, (file, user) => file).Where(a => (a.DOFID != null && a.DOF.SchoolID == schoolId) || (a.TDFID != null && a.TDF.SchoolID == schoolId) || (a.SOID != null && a.SO.SchoolID == schoolId))
                    .ToArrayAsync()))
                {
                    retVal.Add(new SelteRia.Model.FileLock(file));
                }
            }

            return retVal;
        }
        
        /// <summary>
        /// Lists locks whose SOID equals itemId and whose own SchoolID equals schoolId. Like the
        /// other per-kind lists below, it keeps only locks whose Lock_User joins to a Users row,
        /// and returns an empty list when none match.
        /// </summary>
        public static async Task<IEnumerable<SelteRia.Model.FileLock>> GetSOLockList(int schoolId, int itemId, int requestorId)
        {
            List<SelteRia.Model.FileLock> retVal = new List<SelteRia.Model.FileLock>();

            using (SelteRia.DBData.Primary.TDSContext db = new SelteRia.DBData.Primary.TDSContext(SelteRia.DBData.Primary.TDSContext.ConnectionType.Primary, false, false))
            {
                foreach (var file in (await
                    db.FileLocks.Join(db.Users, a => a.Lock_User, user => user.UserID, (file, user) => file).Where(a => a.SOID == itemId && a.SchoolID == schoolId)
                        .ToArrayAsync()))
                {
                    retVal.Add(new SelteRia.Model.FileLock(file));
                }
            }

            return retVal;
        }

        /// <summary>
        /// Same shape as GetSOLockList, matched on TDFID and the lock's own SchoolID.
        /// </summary>
        public static async Task<IEnumerable<SelteRia.Model.FileLock>> GetTDFLockList(int schoolId, int itemId, int requestorId)
        {
            List<SelteRia.Model.FileLock> retVal = new List<SelteRia.Model.FileLock>();

            using (SelteRia.DBData.Primary.TDSContext db = new SelteRia.DBData.Primary.TDSContext(SelteRia.DBData.Primary.TDSContext.ConnectionType.Primary, false, false))
            {
                foreach (var file in (await
                    db.FileLocks.Join(db.Users, a => a.Lock_User, user => user.UserID, (file, user) => file).Where(a => a.TDFID == itemId && a.SchoolID == schoolId)
                        .ToArrayAsync()))
                {
                    retVal.Add(new SelteRia.Model.FileLock(file));
                }
            }

            return retVal;
        }

        /// <summary>
        /// Same shape as GetSOLockList, matched on DOFID and the lock's own SchoolID.
        /// </summary>
        public static async Task<IEnumerable<SelteRia.Model.FileLock>> GetDOFLockList(int schoolId, int itemId, int requestorId)
        {
            List<SelteRia.Model.FileLock> retVal = new List<SelteRia.Model.FileLock>();

            using (SelteRia.DBData.Primary.TDSContext db = new SelteRia.DBData.Primary.TDSContext(SelteRia.DBData.Primary.TDSContext.ConnectionType.Primary, false, false))
            {
                foreach (var file in (await
                    db.FileLocks.Join(db.Users, a => a.Lock_User, user => user.UserID, (file, user) => file).Where(a => a.DOFID == itemId && a.SchoolID == schoolId)
                        .ToArrayAsync()))
                {
                    retVal.Add(new SelteRia.Model.FileLock(file));
                }
            }

            return retVal;
        }

        /// <summary>
        /// Same shape as GetSOLockList, matched on STID and the lock's own SchoolID.
        /// </summary>
        public static async Task<IEnumerable<SelteRia.Model.FileLock>> GetSTLockList(int schoolId, int itemId, int requestorId)
        {
            List<SelteRia.Model.FileLock> retVal = new List<SelteRia.Model.FileLock>();

            using (SelteRia.DBData.Primary.TDSContext db = new SelteRia.DBData.Primary.TDSContext(SelteRia.DBData.Primary.TDSContext.ConnectionType.Primary, false, false))
            {
                foreach (var file in (await
                    db.FileLocks.Join(db.Users, a => a.Lock_User, user => user.UserID, (file, user) => file).Where(a => a.STID == itemId && a.SchoolID == schoolId)
                        .ToArrayAsync()))
                {
                    retVal.Add(new SelteRia.Model.FileLock(file));
                }
            }

            return retVal;
        }

        /// <summary>
        /// Same shape as GetSOLockList, matched on TTID and the lock's own SchoolID.
        /// </summary>
        public static async Task<IEnumerable<SelteRia.Model.FileLock>> GetTTLockList(int schoolId, int itemId, int requestorId)
        {
            List<SelteRia.Model.FileLock> retVal = new List<SelteRia.Model.FileLock>();

            using (SelteRia.DBData.Primary.TDSContext db = new SelteRia.DBData.Primary.TDSContext(SelteRia.DBData.Primary.TDSContext.ConnectionType.Primary, false, false))
            {
                foreach (var file in (await
                    db.FileLocks.Join(db.Users, a => a.Lock_User, user => user.UserID, (file, user) => file).Where(a => a.TTID == itemId && a.SchoolID == schoolId)
                        .ToArrayAsync()))
                {
                    retVal.Add(new SelteRia.Model.FileLock(file));
                }
            }

            return retVal;
        }
        
        /// <summary>
        /// Same shape as GetSOLockList, matched on WPID and the lock's own SchoolID.
        /// </summary>
        public static async Task<IEnumerable<SelteRia.Model.FileLock>> GetWPLockList(int schoolId, int itemId, int requestorId)
        {
            List<SelteRia.Model.FileLock> retVal = new List<SelteRia.Model.FileLock>();

            using (SelteRia.DBData.Primary.TDSContext db = new SelteRia.DBData.Primary.TDSContext(SelteRia.DBData.Primary.TDSContext.ConnectionType.Primary, false, false))
            {
                foreach (var file in (await
                    db.FileLocks.Join(db.Users, a => a.Lock_User, user => user.UserID, (file, user) => file).Where(a => a.WPID == itemId && a.SchoolID == schoolId)
                        .ToArrayAsync()))
                {
                    retVal.Add(new SelteRia.Model.FileLock(file));
                }
            }

            return retVal;
        }

        /// <summary>
        /// Matches on both GenericID and the integer value of type, so the same itemId under two
        /// different Log.DataType values names two different items. itemId is long here, unlike the
        /// int IDs of the per-kind lists.
        /// </summary>
        public static async Task<IEnumerable<SelteRia.Model.FileLock>> GetGenericLockList(int schoolId, Log.DataType type, long itemId, int requestorId)
        {
            List<SelteRia.Model.FileLock> retVal = new List<SelteRia.Model.FileLock>();

            using (SelteRia.DBData.Primary.TDSContext db = new SelteRia.DBData.Primary.TDSContext(SelteRia.DBData.Primary.TDSContext.ConnectionType.Primary, false, false))
            {
                foreach (var file in (await
                    db.FileLocks.Join(db.Users, a => a.Lock_User, user => user.UserID, (file, user) => file).Where(a => a.GenericID == itemId && a.GenericType == (int)type && a.SchoolID == schoolId)
                        .ToArrayAsync()))
                {
                    retVal.Add(new SelteRia.Model.FileLock(file));
                }
            }

            return retVal;
        }

        /// <summary>
        /// Finds the users who locked this SO item in the school within the last 30 days and loads
        /// them through UserData.GetUserList. The query filters the locks first, joins to Users,
        /// projects the UserID, and widens each one to long for the call. The array holds one entry
        /// per matching lock, so a user with several such locks is passed more than once.
        /// </summary>
        public static async Task<IEnumerable<SelteRia.Model.User>> GetSOLockUserList(int schoolId, int itemId, int requestorId)
        {
            using (SelteRia.DBData.Primary.TDSContext db = new SelteRia.DBData.Primary.TDSContext(SelteRia.DBData.Primary.TDSContext.ConnectionType.Primary, false, false))
            {
                // The cutoff is 30 days before DatesAndTimes.Now, compared with Date as set by
                // AddFileLock or moved by RefreshLock. A lock refreshed 29 days ago is counted;
                // one untouched for 31 days is not.
                var userIds = await db.FileLocks.Where(a => a.SOID == itemId && a.SchoolID == schoolId && a.Date >= DatesAndTimes.Now.AddDays(-30)).Join(db.Users, a => a.Lock_User, user => user.UserID, (file, user) => user)
                    .Select(a => a.UserID)
                    .ToArrayAsync();

                // userIds is already materialized at this point, so only the widened IDs and the
                // constant 1 are passed on.
                return await UserData.GetUserList(userIds.Select(a => (long)a), 1);
            }
        }

        /// <summary>
        /// Same as GetSOLockUserList for TDFID: locks in the school from the last 30 days, one user
        /// ID per lock.
        /// </summary>
        public static async Task<IEnumerable<SelteRia.Model.User>> GetTDFLockUserList(int schoolId, int itemId, int requestorId)
        {
            using (SelteRia.DBData.Primary.TDSContext db = new SelteRia.DBData.Primary.TDSContext(SelteRia.DBData.Primary.TDSContext.ConnectionType.Primary, false, false))
            {
                var userIds = await db.FileLocks.Where(a => a.TDFID == itemId && a.SchoolID == schoolId && a.Date >= DatesAndTimes.Now.AddDays(-30)).Join(db.Users, a => a.Lock_User, user => user.UserID, (file, user) => user)
                    .Select(a => a.UserID)
                    .ToArrayAsync();

                return await UserData.GetUserList(userIds.Select(a => (long)a), 1);
            }
        }

        /// <summary>
        /// Same as GetSOLockUserList for DOFID: locks in the school from the last 30 days, one user
        /// ID per lock.
        /// </summary>
        public static async Task<IEnumerable<SelteRia.Model.User>> GetDOFLockUserList(int schoolId, int itemId, int requestorId)
        {
            using (SelteRia.DBData.Primary.TDSContext db = new SelteRia.DBData.Primary.TDSContext(SelteRia.DBData.Primary.TDSContext.ConnectionType.Primary, false, false))
            {
                var userIds = await db.FileLocks.Where(a => a.DOFID == itemId && a.SchoolID == schoolId && a.Date >= DatesAndTimes.Now.AddDays(-30)).Join(db.Users, a => a.Lock_User, user => user.UserID, (file, user) => user)
                    .Select(a => a.UserID)
                    .ToArrayAsync();

                return await UserData.GetUserList(userIds.Select(a => (long)a), 1);
            }
        }

        /// <summary>
        /// Same as GetSOLockUserList for STID: locks in the school from the last 30 days, one user
        /// ID per lock.
        /// </summary>
        public static async Task<IEnumerable<SelteRia.Model.User>> GetSTLockUserList(int schoolId, int itemId, int requestorId)
        {
            using (SelteRia.DBData.Primary.TDSContext db = new SelteRia.DBData.Primary.TDSContext(SelteRia.DBData.Primary.TDSContext.ConnectionType.Primary, false, false))
            {
                var userIds = await db.FileLocks.Where(a => a.STID == itemId && a.SchoolID == schoolId && a.Date >= DatesAndTimes.Now.AddDays(-30)).Join(db.Users, a => a.Lock_User, user => user.UserID, (file, user) => user)
                    .Select(a => a.UserID)
                    .ToArrayAsync();

                return await UserData.GetUserList(userIds.Select(a => (long)a), 1);
            }
        }

        /// <summary>
        /// Same as GetSOLockUserList for TTID: locks in the school from the last 30 days, one user
        /// ID per lock.
        /// </summary>
        public static async Task<IEnumerable<SelteRia.Model.User>> GetTTLockUserList(int schoolId, int itemId, int requestorId)
        {
            using (SelteRia.DBData.Primary.TDSContext db = new SelteRia.DBData.Primary.TDSContext(SelteRia.DBData.Primary.TDSContext.ConnectionType.Primary, false, false))
            {
                var userIds = await db.FileLocks.Where(a => a.TTID == itemId && a.SchoolID == schoolId && a.Date >= DatesAndTimes.Now.AddDays(-30)).Join(db.Users, a => a.Lock_User, user => user.UserID, (file, user) => user)
                    .Select(a => a.UserID)
                    .ToArrayAsync();

                return await UserData.GetUserList(userIds.Select(a => (long)a), 1);
            }
        }
        
        /// <summary>
        /// Same as GetSOLockUserList for WPID: locks in the school from the last 30 days, one user
        /// ID per lock.
        /// </summary>
        public static async Task<IEnumerable<SelteRia.Model.User>> GetWPLockUserList(int schoolId, int itemId, int requestorId)
        {
            using (SelteRia.DBData.Primary.TDSContext db = new SelteRia.DBData.Primary.TDSContext(SelteRia.DBData.Primary.TDSContext.ConnectionType.Primary, false, false))
            {
                var userIds = await db.FileLocks.Where(a => a.WPID == itemId && a.SchoolID == schoolId && a.Date >= DatesAndTimes.Now.AddDays(-30)).Join(db.Users, a => a.Lock_User, user => user.UserID, (file, user) => user)
                    .Select(a => a.UserID)
                    .ToArrayAsync();

                return await UserData.GetUserList(userIds.Select(a => (long)a), 1);
            }
        }

        /// <summary>
        /// Same 30-day user lookup, matched on the GenericID and GenericType pair as in
        /// GetGenericLockList.
        /// </summary>
        public static async Task<IEnumerable<SelteRia.Model.User>> GetGenericLockUserList(int schoolId, Log.DataType type, long itemId, int requestorId)
        {
            using (SelteRia.DBData.Primary.TDSContext db = new SelteRia.DBData.Primary.TDSContext(SelteRia.DBData.Primary.TDSContext.ConnectionType.Primary, false, false))
            {
                var userIds = await db.FileLocks.Where(a => a.GenericID == itemId && a.GenericType == (int)type && a.SchoolID == schoolId && a.Date >= DatesAndTimes.Now.AddDays(-30)).Join(db.Users, a => a.Lock_User, user => user.UserID, (file, user) => user)
                    .Select(a => a.UserID)
                    .ToArrayAsync();

                return await UserData.GetUserList(userIds.Select(a => (long)a), 1);
            }
        }
        
        /// <summary>
        /// Returns every lock held by the requestor across all kinds and schools, with no join to
        /// Users and no date window.
        /// </summary>
        public static async Task<IEnumerable<SelteRia.Model.FileLock>> GetUserLockList(int requestorId)
        {
            List<SelteRia.Model.FileLock> retVal = new List<SelteRia.Model.FileLock>();

            using (SelteRia.DBData.Primary.TDSContext db = new SelteRia.DBData.Primary.TDSContext(SelteRia.DBData.Primary.TDSContext.ConnectionType.Primary, false, false))
            {
                foreach (var file in (await
                    db.FileLocks.Where(a => a.Lock_User == requestorId)
                        .ToArrayAsync()))
                {
                    retVal.Add(new SelteRia.Model.FileLock(file));
                }
            }

            return retVal;
        }
        
        /// <summary>
        /// Returns the requestor's lock on this SO item, or null if there is none; no school filter
        /// applies. All matching rows are loaded and mapped before FirstOrDefault picks one, with
        /// no ordering. The Unlock and TransferLock methods turn the null result into
        /// KeyNotFoundException.
        /// </summary>
        public static async Task<SelteRia.Model.FileLock> GetUserLockForSO(int sofId, int requestorId)
        {
            using (SelteRia.DBData.Primary.TDSContext db = new SelteRia.DBData.Primary.TDSContext(SelteRia.DBData.Primary.TDSContext.ConnectionType.Primary, false, false))
            {
                return (await
                    db.FileLocks.Where(a => a.SOID == sofId && a.Lock_User == requestorId)
                        .ToArrayAsync()).Select(a => new SelteRia.Model.FileLock(a)).FirstOrDefault();
            }
        }

        /// <summary>
        /// Same lookup as GetUserLockForSO, matched on TDFID and Lock_User; null when the requestor
        /// holds no such lock.
        /// </summary>
        public static async Task<SelteRia.Model.FileLock> GetUserLockForTDF(int tdfId, int requestorId)
        {
            using (SelteRia.DBData.Primary.TDSContext db = new SelteRia.DBData.Primary.TDSContext(SelteRia.DBData.Primary.TDSContext.ConnectionType.Primary, false, false))
            {
                return (await
                    db.FileLocks.Where(a => a.TDFID == tdfId && a.Lock_User == requestorId)
                        .ToArrayAsync()).Select(a => new SelteRia.Model.FileLock(a)).FirstOrDefault();
            }
        }

        /// <summary>
        /// Same lookup as GetUserLockForSO, matched on DOFID and Lock_User; null when the requestor
        /// holds no such lock.
        /// </summary>
        public static async Task<SelteRia.Model.FileLock> GetUserLockForDOF(int dofId, int requestorId)
        {
            using (SelteRia.DBData.Primary.TDSContext db = new SelteRia.DBData.Primary.TDSContext(SelteRia.DBData.Primary.TDSContext.ConnectionType.Primary, false, false))
            {
                return (await
                    db.FileLocks.Where(a => a.DOFID == dofId && a.Lock_User == requestorId)
                        .ToArrayAsync()).Select(a => new SelteRia.Model.FileLock(a)).FirstOrDefault();
            }
        }

        /// <summary>
        /// Same lookup as GetUserLockForSO, matched on STID and Lock_User; null when the requestor
        /// holds no such lock.
        /// </summary>
        public static async Task<SelteRia.Model.FileLock> GetUserLockForST(int itemId, int requestorId)
        {
            using (SelteRia.DBData.Primary.TDSContext db = new SelteRia.DBData.Primary.TDSContext(SelteRia.DBData.Primary.TDSContext.ConnectionType.Primary, false, false))
            {
                return (await
                    db.FileLocks.Where(a => a.STID == itemId && a.Lock_User == requestorId)
                        .ToArrayAsync()).Select(a => new SelteRia.Model.FileLock(a)).FirstOrDefault();
            }
        }

        /// <summary>
        /// Same lookup as GetUserLockForSO, matched on TTID and Lock_User; null when the requestor
        /// holds no such lock.
        /// </summary>
        public static async Task<SelteRia.Model.FileLock> GetUserLockForTT(int itemId, int requestorId)
        {
            using (SelteRia.DBData.Primary.TDSContext db = new SelteRia.DBData.Primary.TDSContext(SelteRia.DBData.Primary.TDSContext.ConnectionType.Primary, false, false))
            {
                return (await
                    db.FileLocks.Where(a => a.TTID == itemId && a.Lock_User == requestorId)
                        .ToArrayAsync()).Select(a => new SelteRia.Model.FileLock(a)).FirstOrDefault();
            }
        }
        
        /// <summary>
        /// Same lookup as GetUserLockForSO, matched on WPID and Lock_User; null when the requestor
        /// holds no such lock.
        /// </summary>
        public static async Task<SelteRia.Model.FileLock> GetUserLockForWP(int itemId, int requestorId)
        {
            using (SelteRia.DBData.Primary.TDSContext db = new SelteRia.DBData.Primary.TDSContext(SelteRia.DBData.Primary.TDSContext.ConnectionType.Primary, false, false))
            {
                return (await
                    db.FileLocks.Where(a => a.WPID == itemId && a.Lock_User == requestorId)
                        .ToArrayAsync()).Select(a => new SelteRia.Model.FileLock(a)).FirstOrDefault();
            }
        }

        /// <summary>
        /// Matches the requestor's lock on the GenericID and GenericType pair, so both type and
        /// itemId must agree with the stored row.
        /// </summary>
        public static async Task<SelteRia.Model.FileLock> GetUserLockForGeneric(Log.DataType type, long itemId, int requestorId)
        {
            using (SelteRia.DBData.Primary.TDSContext db = new SelteRia.DBData.Primary.TDSContext(SelteRia.DBData.Primary.TDSContext.ConnectionType.Primary, false, false))
            {
                return (await
                    db.FileLocks.Where(a => a.GenericID == itemId && a.GenericType == (int)type && a.Lock_User == requestorId)
                        .ToArrayAsync()).Select(a => new SelteRia.Model.FileLock(a)).FirstOrDefault();
            }
        }

        #endregion

        #region Other

        /// <summary>
        /// Builds an unsaved lock for the school from the requestor's session. After the school
        /// access check it loads the UserSessions row whose token and UserID both match, then
        /// copies its ClientSystemID, token and UserID into the lock's owner fields. Nothing is
        /// written here; the Lock methods set the item column and pass the result to AddFileLock,
        /// which stamps the date and saves.
        /// </summary>
        public static async Task<SelteRia.Model.FileLock> GetNewFileLock(int schoolId, Guid authenticationToken, int requestorId)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            UserSession session;

            using (SelteRia.DBData.Primary.TDSContext db = new SelteRia.DBData.Primary.TDSContext(SelteRia.DBData.Primary.TDSContext.ConnectionType.Primary, false, false))
            {
                // Both conditions must hold, so a token belonging to another user finds no row
                // here.
                session = await db.UserSessions.Where(p => p.AuthenticationToken.Equals(authenticationToken) && p.UserID.Equals(requestorId))
                   .FirstOrDefaultAsync();
            }

            return new SelteRia.Model.FileLock(new SelteRia.DBData.Primary.Model.FileLock() { SchoolID = schoolId, Lock_ClientSystem = session.ClientSystemID, Lock_Session = session.AuthenticationToken, Lock_User = session.UserID});
        }

        /// <summary>
        /// Inserts a new lock and, in the same save, removes the owner's earlier locks on the same
        /// item, then logs the add. Access checks run for SOID, TDFID and DOFID whenever each is
        /// set, so a lock with both SOID and TDFID set runs both checks. These checks run before
        /// the ID guard. A lock that already has a positive ID is refused, since this method only
        /// inserts.
        /// </summary>
        public static async Task<SelteRia.Model.FileLock> AddFileLock(SelteRia.Model.FileLock fileLock, int requestorId)
        {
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

            // A positive ID marks a lock read from the database, such as one returned by
            // GetFileLock. GetNewFileLock builds its entity without setting an ID.
            if (fileLock.ID > 0)
            {
                throw new Exception("An existing file lock cannot be inserted, it must be updated");
            }

            using (SelteRia.DBData.Primary.TDSContext db = new SelteRia.DBData.Primary.TDSContext(SelteRia.DBData.Primary.TDSContext.ConnectionType.Primary, false, false))
            {

                // don't allow it to be created for another person
                if (fileLock.Lock_User != requestorId)
                {
                    // When the owner differs from the requestor, the lock's token and client
                    // system must still name a session belonging to the requestor; this count
                    // query runs synchronously. For example, a lock with Lock_User 8 sent by
                    // requestor 5 passes only if user 5 has a session with that token and client
                    // system.
                    if(db.UserSessions.Where(p => p.AuthenticationToken.Equals(fileLock.Lock_Session) && p.ClientSystemID.Equals(fileLock.Lock_ClientSystem) && p.UserID.Equals(requestorId)).Count() == 0)
                    {
                        throw new Exception("File locks can only be created for sessions attached to the requesting user account");
                    }
                }

                // Date starts at insert time; RefreshLock moves it forward and the 30-day user
                // lists filter on it.
                fileLock.Date = DatesAndTimes.Now;

                // Only the FileLockData entity is added to the context, not the model that wraps
                // it.
                db.FileLocks.Add(fileLock.FileLockData);

                // Removes the owner's stored locks on any item column the new lock has set; the
                // generic case also needs a matching GenericType. For example, a new lock with
                // SOID 7 for user 3 removes user 3's stored SOID 7 rows and leaves other users'
                // locks on 7 alone. The query reads the database, so the lock added above, not yet
                // saved, is not among the rows removed.
                db.FileLocks.RemoveRange((await db.FileLocks.Where(a => ((fileLock.DOFID != null && a.DOFID == fileLock.DOFID) || (fileLock.TDFID != null && a.TDFID == fileLock.TDFID) || (fileLock.SOID != null && a.SOID == fileLock.SOID)
                    || (fileLock.STID != null && a.STID == fileLock.STID) || (fileLock.TTID != null && a.TTID == fileLock.TTID) || (fileLock.WPID != null && a.WPID == fileLock.WPID)
                    || (fileLock.GenericID != null && a.GenericID == fileLock.GenericID && a.GenericType == (int)fileLock.GenericType)) && a.Lock_User == fileLock.Lock_User)
                     .ToArrayAsync()));

                // One SaveChangesAsync sends the insert and the removals together. If it throws,
                // the exception reaches the caller and no log entry is written.
                await db.SaveChangesAsync();

                // Runs after the save and before fileLock.ID is read for the log entry and the
                // return value.
                fileLock.RefreshIds();
            }

            // Logged after the context is disposed, under Log.DataType.Lock with the lock's ID.
            await Log.AddLog(Log.Operation.Add, Log.DataType.Lock, fileLock.ID, null, null, null, "FileLock", null, null, requestorId);

            return fileLock;
        }

        /// <summary>
        /// Moves a lock the requestor holds onto the session named by authenticationToken. It loads
        /// the lock through GetFileLock, deletes it, and locks the same item again through the
        /// matching Lock method, which copies the new session onto a fresh row. The first item
        /// column found in the order SO, TDF, DOF, ST, TT, WP, generic decides the kind, so a lock
        /// with both SOID and TDFID set is recreated as an SO lock only. The returned lock is the
        /// one AddFileLock saved, not the one loaded here.
        /// </summary>
        public static async Task<SelteRia.Model.FileLock> TransferFileLock(int schoolId, Guid authenticationToken, int fileLockId, int requestorId)
        {
            SelteRia.Model.FileLock fileLock = await GetFileLock(fileLockId, requestorId);

            // Only the holder may transfer; any other requestor gets UnauthorizedAccessException
            // before anything is deleted.
            if (fileLock.Lock_User.Equals(requestorId))
            {
                // The old row is deleted and logged before the new lock is built. If the relock
                // below throws, the old lock stays deleted.
                await DeleteFileLock(null, fileLockId, requestorId);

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
                else if (fileLock.GenericType != Log.DataType.Undefined && fileLock.GenericID.HasValue)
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
        /// Resolves the requestor's SO lock to its ID and passes it to TransferFileLock. A missing
        /// lock, or one without a positive ID, raises KeyNotFoundException instead.
        /// </summary>
        public static async Task<SelteRia.Model.FileLock> TransferLockForSO(int schoolId, Guid authenticationToken, int sofId, int requestorId)
        {
            SelteRia.Model.FileLock fileLock = await GetUserLockForSO(sofId, requestorId);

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
        /// Same as TransferLockForSO for a TDF lock: no held lock with a positive ID means
        /// KeyNotFoundException.
        /// </summary>
        public static async Task<SelteRia.Model.FileLock> TransferLockForTDF(int schoolId, Guid authenticationToken, int tdfId, int requestorId)
        {
            SelteRia.Model.FileLock fileLock = await GetUserLockForTDF(tdfId, requestorId);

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
        /// Same as TransferLockForSO for a DOF lock: no held lock with a positive ID means
        /// KeyNotFoundException.
        /// </summary>
        public static async Task<SelteRia.Model.FileLock> TransferLockForDOF(int schoolId, Guid authenticationToken, int dofId, int requestorId)
        {
            SelteRia.Model.FileLock fileLock = await GetUserLockForDOF(dofId, requestorId);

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
        /// Same as TransferLockForSO for an ST lock: no held lock with a positive ID means
        /// KeyNotFoundException.
        /// </summary>
        public static async Task<SelteRia.Model.FileLock> TransferLockForST(int schoolId, Guid authenticationToken, int itemId, int requestorId)
        {
            SelteRia.Model.FileLock fileLock = await GetUserLockForST(itemId, requestorId);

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
        /// Same as TransferLockForSO for a TT lock: no held lock with a positive ID means
        /// KeyNotFoundException.
        /// </summary>
        public static async Task<SelteRia.Model.FileLock> TransferLockForTT(int schoolId, Guid authenticationToken, int itemId, int requestorId)
        {
            SelteRia.Model.FileLock fileLock = await GetUserLockForTT(itemId, requestorId);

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
        /// Same as TransferLockForSO for a WP lock: no held lock with a positive ID means
        /// KeyNotFoundException.
        /// </summary>
        public static async Task<SelteRia.Model.FileLock> TransferLockForWP(int schoolId, Guid authenticationToken, int itemId, int requestorId)
        {
            SelteRia.Model.FileLock fileLock = await GetUserLockForWP(itemId, requestorId);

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
        /// Same as TransferLockForSO for a generic lock, found by its type and itemId pair.
        /// </summary>
        public static async Task<SelteRia.Model.FileLock> TransferLockForGeneric(int schoolId, Guid authenticationToken, Log.DataType type, long itemId, int requestorId)
        {
            SelteRia.Model.FileLock fileLock = await GetUserLockForGeneric(type, itemId, requestorId);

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
        /// Moves the Date of lock itemId to now, but only when the lock's Lock_Session equals
        /// authenticationToken; the requestor ID plays no part in the match. Keeping Date current
        /// keeps the lock inside the 30-day window of the lock user lists. A lock held under
        /// another session, or no longer present, raises KeyNotFoundException.
        /// </summary>
        public static async Task RefreshLock(Guid authenticationToken, int itemId, int requestorId)
        {
            using (SelteRia.DBData.Primary.TDSContext db = new SelteRia.DBData.Primary.TDSContext(SelteRia.DBData.Primary.TDSContext.ConnectionType.Primary, false, false))
            {
                // This is a deferred query that Any and First each run against the database. The
                // entity from First is tracked, so SaveChangesAsync writes its new Date.
                var fileLock = db.FileLocks.Where(a => a.ID == itemId && a.Lock_Session == authenticationToken);

                if (fileLock.Any())
                {
                    fileLock.First().Date = DatesAndTimes.Now;

                    await db.SaveChangesAsync();
                }
                else
                {
                    throw new KeyNotFoundException("You do not hold a lock for this file");
                }
            }
        }

        /// <summary>
        /// Builds a lock from the requestor's session, sets SOID, and saves it through AddFileLock,
        /// which also removes the requestor's earlier locks on the same SO item.
        /// </summary>
        public static async Task<SelteRia.Model.FileLock> LockSO(int schoolId, Guid authenticationToken, int sofId, int requestorId)
        {
            var fileLock = await GetNewFileLock(schoolId, authenticationToken, requestorId);

            fileLock.SOID = sofId;

            return await AddFileLock(fileLock, requestorId);
        }

        /// <summary>
        /// Same as LockSO with TDFID set; the requestor's earlier TDF locks on this item are
        /// removed in the same save.
        /// </summary>
        public static async Task<SelteRia.Model.FileLock> LockTDF(int schoolId, Guid authenticationToken, int tdfId, int requestorId)
        {
            var fileLock = await GetNewFileLock(schoolId, authenticationToken, requestorId);

            fileLock.TDFID = tdfId;

            return await AddFileLock(fileLock, requestorId);
        }

        /// <summary>
        /// Same as LockSO with DOFID set; the requestor's earlier DOF locks on this item are
        /// removed in the same save.
        /// </summary>
        public static async Task<SelteRia.Model.FileLock> LockDOF(int schoolId, Guid authenticationToken, int dofId, int requestorId)
        {
            var fileLock = await GetNewFileLock(schoolId, authenticationToken, requestorId);

            fileLock.DOFID = dofId;

            return await AddFileLock(fileLock, requestorId);
        }

        /// <summary>
        /// Same as LockSO with STID set. AddFileLock runs no per-kind access check for ST, only the
        /// school check in GetNewFileLock.
        /// </summary>
        public static async Task<SelteRia.Model.FileLock> LockST(int schoolId, Guid authenticationToken, int itemId, int requestorId)
        {
            var fileLock = await GetNewFileLock(schoolId, authenticationToken, requestorId);

            fileLock.STID = itemId;

            return await AddFileLock(fileLock, requestorId);
        }

        /// <summary>
        /// Same as LockSO with TTID set, with only the school check in GetNewFileLock before
        /// saving.
        /// </summary>
        public static async Task<SelteRia.Model.FileLock> LockTT(int schoolId, Guid authenticationToken, int itemId, int requestorId)
        {
            var fileLock = await GetNewFileLock(schoolId, authenticationToken, requestorId);

            fileLock.TTID = itemId;

            return await AddFileLock(fileLock, requestorId);
        }
        
        /// <summary>
        /// Same as LockSO with WPID set, with only the school check in GetNewFileLock before
        /// saving.
        /// </summary>
        public static async Task<SelteRia.Model.FileLock> LockWP(int schoolId, Guid authenticationToken, int itemId, int requestorId)
        {
            var fileLock = await GetNewFileLock(schoolId, authenticationToken, requestorId);

            fileLock.WPID = itemId;

            return await AddFileLock(fileLock, requestorId);
        }

        /// <summary>
        /// Sets both GenericType and GenericID, since AddFileLock's replace step and the generic
        /// queries match on the pair.
        /// </summary>
        public static async Task<SelteRia.Model.FileLock> LockGeneric(int schoolId, Guid authenticationToken, Log.DataType type, long itemId, int requestorId)
        {
            var fileLock = await GetNewFileLock(schoolId, authenticationToken, requestorId);

            fileLock.GenericType = type;
            fileLock.GenericID = itemId;

            return await AddFileLock(fileLock, requestorId);
        }

        /// <summary>
        /// Finds the requestor's SO lock and deletes it through DeleteFileLock with the given
        /// token. KeyNotFoundException is raised before any delete when the requestor holds none.
        /// </summary>
        public static async Task UnlockSO(Guid authenticationToken, int sofId, int requestorId)
        {

            var fileLock = await GetUserLockForSO(sofId, requestorId);

            if (fileLock == null)
            {
                throw new KeyNotFoundException("You do not hold a lock for this file");
            }

            await DeleteFileLock(authenticationToken, fileLock.ID, requestorId);
        }

        /// <summary>
        /// Same as UnlockSO for a TDF lock, deleted with the given token.
        /// </summary>
        public static async Task UnlockTDF(Guid authenticationToken, int tdfId, int requestorId)
        {

            var fileLock = await GetUserLockForTDF(tdfId, requestorId);

            if (fileLock == null)
            {
                throw new KeyNotFoundException("You do not hold a lock for this file");
            }

            await DeleteFileLock(authenticationToken, fileLock.ID, requestorId);
        }

        /// <summary>
        /// Same as UnlockSO for a DOF lock, deleted with the given token.
        /// </summary>
        public static async Task UnlockDOF(Guid authenticationToken, int dofId, int requestorId)
        {

            var fileLock = await GetUserLockForDOF(dofId, requestorId);

            if (fileLock == null)
            {
                throw new KeyNotFoundException("You do not hold a lock for this file");
            }

            await DeleteFileLock(authenticationToken, fileLock.ID, requestorId);
        }

        /// <summary>
        /// Same as UnlockSO for an ST lock, deleted with the given token.
        /// </summary>
        public static async Task UnlockST(Guid authenticationToken, int itemId, int requestorId)
        {

            var fileLock = await GetUserLockForST(itemId, requestorId);

            if (fileLock == null)
            {
                throw new KeyNotFoundException("You do not hold a lock for this file");
            }

            await DeleteFileLock(authenticationToken, fileLock.ID, requestorId);
        }

        /// <summary>
        /// Same as UnlockSO for a TT lock, deleted with the given token.
        /// </summary>
        public static async Task UnlockTT(Guid authenticationToken, int itemId, int requestorId)
        {

            var fileLock = await GetUserLockForTT(itemId, requestorId);

            if (fileLock == null)
            {
                throw new KeyNotFoundException("You do not hold a lock for this file");
            }

            await DeleteFileLock(authenticationToken, fileLock.ID, requestorId);
        }
        
        /// <summary>
        /// Same as UnlockSO for a WP lock, deleted with the given token.
        /// </summary>
        public static async Task UnlockWP(Guid authenticationToken, int itemId, int requestorId)
        {

            var fileLock = await GetUserLockForWP(itemId, requestorId);

            if (fileLock == null)
            {
                throw new KeyNotFoundException("You do not hold a lock for this file");
            }

            await DeleteFileLock(authenticationToken, fileLock.ID, requestorId);
        }

        /// <summary>
        /// Same as UnlockSO for a generic lock, found by type and itemId.
        /// </summary>
        public static async Task UnlockGeneric(Guid authenticationToken, Log.DataType type, long itemId, int requestorId)
        {

            var fileLock = await GetUserLockForGeneric(type, itemId, requestorId);

            if (fileLock == null)
            {
                throw new KeyNotFoundException("You do not hold a lock for this file");
            }

            await DeleteFileLock(authenticationToken, fileLock.ID, requestorId);
        }

        /// <summary>
        /// Removes every lock on this SO item, whichever user holds it, after the SO file access
        /// check. Nothing is logged, and when no rows match the save writes nothing.
        /// </summary>
        public static async Task DeleteSOFileLocksAdmin(int sofId, int requestorId)
        {
            await DataAccessSecurity.CheckSOFileAccess(sofId, requestorId);

            using (SelteRia.DBData.Primary.TDSContext db = new SelteRia.DBData.Primary.TDSContext(SelteRia.DBData.Primary.TDSContext.ConnectionType.Primary, false, false))
            {
                db.FileLocks.RemoveRange((await db.FileLocks.Where(p => p.SOID.Equals(sofId)
                    ).ToArrayAsync()));

                await db.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Removes every lock on this TDF item for all users after the TDF check; nothing is
        /// logged.
        /// </summary>
        public static async Task DeleteTDFFileLocksAdmin(int tdfId, int requestorId)
        {
            await DataAccessSecurity.CheckListForTDFX(tdfId, requestorId);

            using (SelteRia.DBData.Primary.TDSContext db = new SelteRia.DBData.Primary.TDSContext(SelteRia.DBData.Primary.TDSContext.ConnectionType.Primary, false, false))
            {
                db.FileLocks.RemoveRange((await db.FileLocks.Where(p => p.TDFID.Equals(tdfId)
                    ).ToArrayAsync()));

                await db.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Removes every lock on this DOF item for all users after the DOF check; nothing is
        /// logged.
        /// </summary>
        public static async Task DeleteDOFFileLocksAdmin(int dofId, int requestorId)
        {
            await DataAccessSecurity.RestrictDofAccessAsync(dofId, requestorId);

            using (SelteRia.DBData.Primary.TDSContext db = new SelteRia.DBData.Primary.TDSContext(SelteRia.DBData.Primary.TDSContext.ConnectionType.Primary, false, false))
            {
                db.FileLocks.RemoveRange((await db.FileLocks.Where(p => p.DOFID.Equals(dofId)
                    ).ToArrayAsync()));

                await db.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Removes every lock on this ST item for all users after the ST file check; nothing is
        /// logged.
        /// </summary>
        public static async Task DeleteSTFileLocksAdmin(int itemId, int requestorId)
        {
            await DataAccessSecurity.CheckSTFileAccess(itemId, requestorId);

            using (SelteRia.DBData.Primary.TDSContext db = new SelteRia.DBData.Primary.TDSContext(SelteRia.DBData.Primary.TDSContext.ConnectionType.Primary, false, false))
            {
                db.FileLocks.RemoveRange((await db.FileLocks.Where(p => p.STID.Equals(itemId)
                    ).ToArrayAsync()));

                await db.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Removes every lock on this TT item for all users after the TT file check; nothing is
        /// logged.
        /// </summary>
        public static async Task DeleteTTFileLocksAdmin(int itemId, int requestorId)
        {
            await DataAccessSecurity.CheckTTFileAccess(itemId, requestorId);

            using (SelteRia.DBData.Primary.TDSContext db = new SelteRia.DBData.Primary.TDSContext(SelteRia.DBData.Primary.TDSContext.ConnectionType.Primary, false, false))
            {
                db.FileLocks.RemoveRange((await db.FileLocks.Where(p => p.TTID.Equals(itemId)
                    ).ToArrayAsync()));

                await db.SaveChangesAsync();
            }
        }
        
        /// <summary>
        /// Removes every lock on this WP item for all users after the WP file check; nothing is
        /// logged.
        /// </summary>
        public static async Task DeleteWPFileLocksAdmin(int itemId, int requestorId)
        {
            await DataAccessSecurity.CheckWPFileAccess(itemId, requestorId);

            using (SelteRia.DBData.Primary.TDSContext db = new SelteRia.DBData.Primary.TDSContext(SelteRia.DBData.Primary.TDSContext.ConnectionType.Primary, false, false))
            {
                db.FileLocks.RemoveRange((await db.FileLocks.Where(p => p.WPID.Equals(itemId)
                    ).ToArrayAsync()));

                await db.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Unlike the other admin deletes, the locks are loaded first, because the access check
        /// takes the list of their IDs. An item with no locks passes an empty ID list to the check.
        /// All loaded rows are removed in one save, and nothing is logged.
        /// </summary>
        public static async Task DeleteGenericFileLocksAdmin(Log.DataType type, long itemId, int requestorId)
        {
            using (SelteRia.DBData.Primary.TDSContext db = new SelteRia.DBData.Primary.TDSContext(SelteRia.DBData.Primary.TDSContext.ConnectionType.Primary, false, false))
            {
                var locks = await db.FileLocks.Where(p => p.GenericType == (int)type && p.GenericID == itemId
                    ).ToArrayAsync();
                await DataAccessSecurity.CheckFileLockAccess(locks.Select(p => p.ID), null, requestorId);

                db.FileLocks.RemoveRange(locks);

                await db.SaveChangesAsync();
            }
        }
        

        /// <summary>
        /// Removes a lock only when the requestor holds it. After the access check with the
        /// optional token, it looks up the row by ID and Lock_User. A lock held by someone else, or
        /// already gone, is left as is without an exception. Only a removed lock is logged, after
        /// the context is closed.
        /// </summary>
        public static async Task DeleteFileLock(Guid? authenticationToken, int fileLockId, int requestorId)
        {
            await DataAccessSecurity.CheckFileLockAccess(fileLockId, authenticationToken, requestorId);

            FileLock removedLock;
            
            using (SelteRia.DBData.Primary.TDSContext db = new SelteRia.DBData.Primary.TDSContext(SelteRia.DBData.Primary.TDSContext.ConnectionType.Primary, false, false))
            {
                removedLock = await db.FileLocks.Where(p => p.ID.Equals(fileLockId) && p.Lock_User.Equals(requestorId)).FirstOrDefaultAsync();

                if (removedLock != null)
                {
                    db.FileLocks.Remove(removedLock);

                    await db.SaveChangesAsync();
                }
            }

            if (removedLock != null)
            {
                // Three delete entries are written, carrying the SOID, TDFID and DOFID values with
                // the labels SO, TDF and DOF. For a lock on a single SO item, the TDF and DOF
                // entries carry null.
                await Log.AddLog(Log.Operation.Delete, Log.DataType.Lock, removedLock.ID, removedLock.SOID, null, null, "Type", null, "SO", requestorId);
                await Log.AddLog(Log.Operation.Delete, Log.DataType.Lock, removedLock.ID, removedLock.TDFID, null, null, "Type", null, "TDF", requestorId);
                await Log.AddLog(Log.Operation.Delete, Log.DataType.Lock, removedLock.ID, removedLock.DOFID, null, null, "Type", null, "DOF", requestorId);
            }
        }

        /// <summary>
        /// Removes the lock with this ID whoever holds it, after the access check with no token.
        /// Because rows are loaded into an array and passed to RemoveRange, a missing ID removes
        /// nothing and throws nothing. No log entry is written.
        /// </summary>
        public static async Task DeleteFileLockAdmin(int fileLockId, int requestorId)
        {
            await DataAccessSecurity.CheckFileLockAccess(fileLockId, null, requestorId);

            using (SelteRia.DBData.Primary.TDSContext db = new SelteRia.DBData.Primary.TDSContext(SelteRia.DBData.Primary.TDSContext.ConnectionType.Primary, false, false))
            {
                db.FileLocks.RemoveRange((await db.FileLocks.Where(p => p.ID.Equals(fileLockId)
                    ).ToArrayAsync()));

                await db.SaveChangesAsync();
            }
        }
        #endregion
    }
}
