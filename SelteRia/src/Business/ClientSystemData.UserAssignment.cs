/*
 * Brings each user's system access rows in line with a requested set of system ids. It first
 * checks the requestor's access and each user's system limit. Then, in one context, it recycles
 * rows that are no longer requested, restores recycled rows that are requested again, and inserts
 * rows for systems that have none. Everything is saved at the end.
 */
using System;
using System.Collections.Generic;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using System.Linq;
using System.Threading.Tasks;
using ZenvaFen;

namespace SelteRia.Business {
    public partial class ClientSystemData {
        /// <summary>
        /// Each key is a user id, and its array is that user's complete desired set of systems; any
        /// system not in the array is recycled for that user.
        /// </summary>
        public static async Task UpdateClientSystemsUserAssignment(int schoolId, Dictionary<int, int[]> userSystemIds, int requestorId) {
            //Check Data access security.
            await DataAccessSecurity.CheckUserAccess(userSystemIds.Keys.Select(x => (long)x).ToArray(), requestorId);
            await DataAccessSecurity.CheckClientSystemAccess(userSystemIds.Values.SelectMany(x => x).ToArray(), requestorId);
            //check user licenses with systems violates clientsystem's limit
            foreach (var entry in userSystemIds) {
                // All checks run before the context is opened, so if any check throws, nothing is
                // changed.
                await CheckClientSystemUserLimit(schoolId, entry.Key, entry.Value, requestorId);
            }
            using TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary);
            foreach (var entry in userSystemIds) {

                #region delete data
                // Removal is soft: rows get a recycle time and user instead of being deleted, and
                // system 1 is excluded, so it is never recycled here.
                var activeDbClientSystemsUsers = db.UserSystemAccesses.Where(p => p.UserID.Equals(entry.Key) && !entry.Value.Contains(p.SystemID) && p.SystemID != 1 && !p.RecycledOn.HasValue);
                foreach (var usr in activeDbClientSystemsUsers) {
                    usr.RecycledOn = DatesAndTimes.Now;
                    usr.RecycledBy = requestorId;
                }
                #endregion

                #region add data
                // Recycled rows for requested systems are reactivated by clearing both recycle
                // fields.
                var activeClientUserIds = db.UserSystemAccesses.Where(p => p.UserID.Equals(entry.Key) && entry.Value.Contains(p.SystemID) && p.RecycledOn.HasValue);
                foreach (var usr in activeClientUserIds) {
                    usr.RecycledOn = null;
                    usr.RecycledBy = null;
                }
                //add all clientsystemuserIds, except for the ones already stored, recycled or not
                var storedClientSystemIds = db.UserSystemAccesses.Where(p => p.UserID.Equals(entry.Key) && entry.Value.Contains(p.SystemID)).Select(p => p.SystemID).ToArray();
                // Example: requested {2,3,5} with stored rows for 2 and 3 (3 recycled) adds only
                // 5; 3 was reactivated above.
                var meetingClientSystemsId = entry.Value.Where(x => CanAddClientSystemUser(x, storedClientSystemIds));
                foreach (var clientSystemId in meetingClientSystemsId) {
                    db.UserSystemAccesses.Add(new UserSystemAccess { UserID = entry.Key, SystemID = clientSystemId, CreatedBy = requestorId, EditedBy = requestorId, CreatedOn = DatesAndTimes.Now, EditedOn = DatesAndTimes.Now });

                }
                #endregion
            }
           // A single save commits every user's changes together.
           await db.SaveChangesAsync();

        }

        /// <summary>
        /// A system is added for the user unless the user already has an access row for it, recycled or not.
        /// </summary>
        private static bool CanAddClientSystemUser(int clientSystemId, int[] storedSystemIds)
        {
            return !storedSystemIds.Contains(clientSystemId);
        }
    }
}
