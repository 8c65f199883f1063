/*
 * Reads, creates, adds, updates and deletes the yard duty sessions of a timetable file, wrapping
 * each stored row in a model object. Every method that opens a database context first awaits an
 * access check for the requestor, either on the file or on the session IDs. The single-item add,
 * update and delete methods pass a one-element collection to their batch versions. Add and edit
 * logs are written through the same context before SaveChangesAsync. Delete logs the removed rows
 * only after its save has finished.
 */
using static SelteRia.Business.ImportExport;
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.Logging;

namespace SelteRia.Business.Timetabling
{
    /// <summary>
    /// Holds no state: every method is static and opens its own short-lived TDSContext, so calls
    /// share nothing but the database.
    /// </summary>
    public class YardDutySessionData
    {
        #region Get
        /// <summary>
        /// The access check on the file is awaited before the count query runs, so no query is made
        /// if that check throws.
        /// </summary>
        public static async Task<int> GetTT_YardDutySessionCount(int fileId, int requestorId)
        {
            await DataAccessSecurity.CheckTTFileAccess(fileId, requestorId);

            var result = 0;
            using (var db = new DBData.Primary.TDSContext(DBData.Primary.TDSContext.ConnectionType.Primary))
            {
                result = await db.TT_YardDutySessions.Where(p => p.TT_FileID == fileId).CountAsync();
            }

            return result;
        }
        /// <summary>
        /// Loads every row for the file in one query, then wraps each row in a model. A file with
        /// no sessions yields an empty array, not null.
        /// </summary>
        public static async Task<IEnumerable<Model.Timetabling.TT_YardDutySession>> GetTT_YardDutySession_List(int fileId, int requestorId)
        {
            await DataAccessSecurity.CheckTTFileAccess(fileId, requestorId);

            var result = new List<Model.Timetabling.TT_YardDutySession>();
            using (var db = new DBData.Primary.TDSContext(DBData.Primary.TDSContext.ConnectionType.Primary))
            {
                var query = await db.TT_YardDutySessions.Where(p => p.TT_FileID == fileId).ToArrayAsync();
                foreach (var v in query)
                {
                    result.Add(new Model.Timetabling.TT_YardDutySession(v));
                }
            }
            return result.ToArray();
        }
        /// <summary>
        /// Access is checked against the session ID, not a file. The method returns null when no
        /// row has that ID.
        /// </summary>
        public static async Task<Model.Timetabling.TT_YardDutySession?> GetTT_YardDutySession(int itemId, int requestorId)
        {
            await DataAccessSecurity.CheckTTYardDutySessionAccess(itemId, requestorId);

            Model.Timetabling.TT_YardDutySession? result = null;
            using (var db = new DBData.Primary.TDSContext(DBData.Primary.TDSContext.ConnectionType.Primary))
            {
                var query = await db.TT_YardDutySessions.Where(p => p.ID.Equals(itemId)).FirstOrDefaultAsync();
                if (query != null)
                {
                    result = new Model.Timetabling.TT_YardDutySession(query);
                }
            }
            return result;
        }
        #endregion

        #region New
        /// <summary>
        /// Builds an unsaved model around a new row with only Code set. No access check runs and
        /// nothing is written to the database.
        /// </summary>
        public static Model.Timetabling.TT_YardDutySession GetNewTT_YardDutySession(string code, int requestorId)
        {
            return new Model.Timetabling.TT_YardDutySession(new DBData.Primary.Model.TT_YardDutySession() { Code = code });
        }
        #endregion

        #region Add
        public static async Task<Model.Timetabling.TT_YardDutySession?> AddTT_YardDutySession(Model.Timetabling.TT_YardDutySession item, int fileId, int schoolId, int requestorId)
        {
            // Returns null if the batch call returns nothing.
            return (await AddTT_YardDutySessions([item], fileId, schoolId, requestorId)).FirstOrDefault();
        }
        public static async Task<IEnumerable<Model.Timetabling.TT_YardDutySession>> AddTT_YardDutySessions(IEnumerable<Model.Timetabling.TT_YardDutySession> items, int fileId, int schoolId, int requestorId)
        {
            var result = new List<Model.Timetabling.TT_YardDutySession>();
            // An empty input returns an empty list at once, without the access check and without
            // opening a context.
            if (items.Any())
            {
                await DataAccessSecurity.CheckTTFileAccess(fileId, requestorId);

                // This using declaration keeps the context open until the method returns, so it is
                // still open for the ID refresh after the save.
                using var db = new DBData.Primary.TDSContext(DBData.Primary.TDSContext.ConnectionType.Primary);
                foreach (var item in items)
                {
                    // The file comes from the fileId parameter, not from the item. Code, Name
                    // and the session's period are copied across.
                    var yardDuty = new DBData.Primary.Model.TT_YardDutySession()
                    {
                        TT_FileID = fileId,
                        Code = item.Code,
                        Name = item.Name,
                        TT_PeriodID = item.PeriodID,
                    };
                    // The row is only marked for insert here. The model on the next line wraps
                    // this same row instance, so values the save writes back onto the row are
                    // visible to RefreshIds afterwards.
                    db.TT_YardDutySessions.Add(yardDuty);
                    result.Add(new Model.Timetabling.TT_YardDutySession(yardDuty));
                }

                // Runs before the save and is handed this context, so the log entries go through
                // the same context as the new rows.
                await Log.MultiLog(Log.Operation.Add, Log.DataType.TTYardDutySession, null, null, "ID", "{Name}", "ID", "ID", result.ToArray(), requestorId, db);
                await db.SaveChangesAsync();

                foreach (var item in result)
                {
                    // Runs only after SaveChangesAsync, once the inserted rows hold their stored
                    // values.
                    item.RefreshIds();
                }
            }

            return result;
        }
        #endregion

        #region Update
        public static async Task<Model.Timetabling.TT_YardDutySession?> UpdateTT_YardDutySession(Model.Timetabling.TT_YardDutySession item, int requestorId)
        {
            return (await UpdateTT_YardDutySessions(new Model.Timetabling.TT_YardDutySession[] { item }, requestorId)).FirstOrDefault();
        }
        /// <summary>
        /// Access is checked for all the item IDs together before any row is loaded. An empty input
        /// skips both the check and the context.
        /// </summary>
        public static async Task<IEnumerable<Model.Timetabling.TT_YardDutySession>> UpdateTT_YardDutySessions(IEnumerable<Model.Timetabling.TT_YardDutySession> items, int requestorId)
        {
            var result = new List<Model.Timetabling.TT_YardDutySession>();

            if (items.Any())
            {
                await DataAccessSecurity.CheckTTYardDutySessionAccess(items.Select(p => p.ID).ToArray(), requestorId);

                using (var db = new DBData.Primary.TDSContext(DBData.Primary.TDSContext.ConnectionType.Primary))
                {
                    // Raises the command timeout for this context to 600 seconds.
                    db.Database.SetCommandTimeout(600);

                    var logs = new TypedLogChangeSetCollection<Model.Timetabling.TT_YardDutySession>();
                    foreach (var item in items)
                    {
                        // Take(1).Single() throws InvalidOperationException when no row has this
                        // ID, which ends the whole batch before anything is saved.
                        var dItem = db.TT_YardDutySessions.Where(p => p.ID.Equals(item.ID)).Take(1).Single();
                        if (item.ID == 0)
                        {
                            throw new Exception($"A new yard duty session cannot be updated, it must be inserted");
                        }
                        // A code must be unique within one file and one period, leaving this
                        // session out. For example, code "A" may appear in two different periods
                        // but not twice in the same one. The file is taken from the stored row,
                        // not from the item.
                        if (db.TT_YardDutySessions.Where(a => a.Code == item.Code && a.TT_PeriodID == item.PeriodID && a.TT_FileID == dItem.TT_FileID && a.ID != item.ID).Any())
                        {
                            throw new Exception($"The given code is currently in use by another yard duty session, please enter a unique name.");
                        }

                        // Each row-to-model property pair is given by name. TT_PeriodID on the row
                        // maps to PeriodID on the model, and the other three names match on both
                        // sides.
                        var changeSet = new TypedLogChangeSet<Model.Timetabling.TT_YardDutySession>(item.ID, item.ID.ToString(), item.ID.ToString(), item);
                        logs.Add(changeSet);
                        changeSet.LoggedChange(dItem, item, "Code");
                        changeSet.LoggedChange(dItem, item, "Name");
                        changeSet.LoggedChange(dItem, item, "TT_PeriodID", "PeriodID");
                        changeSet.LoggedChange(dItem, item, "Index");

                        // Wraps the tracked row dItem, not the input item, so the result reflects
                        // the row as it stands after the LoggedChange calls.
                        result.Add(new Model.Timetabling.TT_YardDutySession(dItem));
                    }

                    // Writes all the change sets through this context before the save, so an
                    // exception in any earlier item means nothing is logged or saved.
                    await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.TTYardDutySession, null, null, logs, requestorId, db);

                    await db.SaveChangesAsync();

                    foreach (var item in result)
                    {
                        item.RefreshIds();
                    }
                }
            }

            return result;
        }
        /// <summary>
        /// Repeats UpdateTT_YardDutySessions step for step: the same access check, lookup,
        /// uniqueness rule, logged fields and save order. A change to one of these rules should be
        /// made in both methods.
        /// </summary>
        public static async Task<IEnumerable<Model.Timetabling.TT_YardDutySession>> UpdateTT_YardDutySessionsInternal(IEnumerable<Model.Timetabling.TT_YardDutySession> items, int requestorId)
        {
            var result = new List<Model.Timetabling.TT_YardDutySession>();

            if (items.Any())
            {
                await DataAccessSecurity.CheckTTYardDutySessionAccess(items.Select(p => p.ID).ToArray(), requestorId);

                using (var db = new DBData.Primary.TDSContext(DBData.Primary.TDSContext.ConnectionType.Primary))
                {
                    db.Database.SetCommandTimeout(600);

                    var logs = new TypedLogChangeSetCollection<Model.Timetabling.TT_YardDutySession>();
                    foreach (var item in items)
                    {
                        // Throws when the ID has no row, as in the public version.
                        var dItem = db.TT_YardDutySessions.Where(p => p.ID.Equals(item.ID)).Take(1).Single();
                        if (item.ID == 0)
                        {
                            throw new Exception($"A new yard duty session cannot be updated, it must be inserted");
                        }
                        // Code must be unique per file and period, leaving the session itself out.
                        if (db.TT_YardDutySessions.Where(a => a.Code == item.Code && a.TT_PeriodID == item.PeriodID && a.TT_FileID == dItem.TT_FileID && a.ID != item.ID).Any())
                        {
                            throw new Exception($"The given code is currently in use by another yard duty session, please enter a unique name.");
                        }
                        
                        var changeSet = new TypedLogChangeSet<Model.Timetabling.TT_YardDutySession>(item.ID, item.ID.ToString(), item.ID.ToString(), item);
                        logs.Add(changeSet);
                        changeSet.LoggedChange(dItem, item, "Code");
                        changeSet.LoggedChange(dItem, item, "Name");
                        changeSet.LoggedChange(dItem, item, "TT_PeriodID", "PeriodID");
                        changeSet.LoggedChange(dItem, item, "Index");

                        // Built from the tracked row, so it shows the stored state after the
                        // logged changes.
                        result.Add(new Model.Timetabling.TT_YardDutySession(dItem));
                    }

                    await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.TTYardDutySession, null, null, logs, requestorId, db);

                    await db.SaveChangesAsync();

                    foreach (var item in result)
                    {
                        item.RefreshIds();
                    }
                }
            }

            return result;
        }
        #endregion

        #region Delete
        public static async Task DeleteTT_YardDutySession(long itemId, int requestorId)
        {
            // The single ID is passed on as a one-element array. Access checking and logging
            // happen in the batch method.
            await DeleteTT_YardDutySessions(new long[] { itemId }, requestorId);
        }
        public static async Task DeleteTT_YardDutySessions(IEnumerable<long> itemIds, int requestorId)
        {
            // Unlike add and update, this check has no empty-input guard, so it runs even for an
            // empty ID list.
            await DataAccessSecurity.CheckTTYardDutySessionAccess(itemIds, requestorId);

            DBData.Primary.Model.TT_YardDutySession[] temp;
            using (var db = new DBData.Primary.TDSContext(DBData.Primary.TDSContext.ConnectionType.Primary))
            {
                db.Database.SetCommandTimeout(600);

                // IDs that match no row are skipped without error, so only the rows found are
                // removed and logged.
                temp = await db.TT_YardDutySessions.Where(p => itemIds.Contains(p.ID)).ToArrayAsync();
                db.TT_YardDutySessions.RemoveRange(temp);

                await db.SaveChangesAsync();
            }

            // Runs after the context is disposed and is given no context. If SaveChangesAsync
            // throws, the exception propagates and no delete is logged.
            await Log.MultiLog(Log.Operation.Delete, Log.DataType.TTYardDutySession, null, null, "ID", "{Name}", "ID", "ID", temp.ToArray(), requestorId);
        }
        #endregion
    }
}
