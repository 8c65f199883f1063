/*
 * Reads, adds, updates and deletes the timetabling settings stored for a timetable file, turning
 * database rows into TT_Setting models that also carry the IDs of their linked teachers. Every
 * operation opens its own primary TDSContext and awaits DataAccessSecurity.CheckTTFileAccess for
 * the file or files involved before it changes anything. Adds and updates check that a sites
 * setting does not exceed 4. Teacher links live in a separate TT_Settings_Teachers table, so they
 * are written or removed alongside the settings. Each add, edit or delete is logged through Log,
 * sharing the same context.
 */
using SelteRia.DBData.Primary.Model;
using SelteRia.DBData.Primary;
using SelteRia.Model.Timetabling;
using Microsoft.EntityFrameworkCore;
using SelteRia.Logging;
using Newtonsoft.Json.Linq;
using static SelteRia.Logging.Log;
using TT_Setting = SelteRia.Model.Timetabling.TT_Setting;

namespace SelteRia.Business.Timetabling
{
    public class SettingData
    {
        #region Gets
        /// <summary>
        /// Counts the settings of one file after the access check, without loading the rows.
        /// </summary>
        public static async Task<int> GetTT_SettingCount(int fileId, int requestorId)
        {
            await DataAccessSecurity.CheckTTFileAccess(fileId, requestorId);

            var result = 0;

            using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                result = await db.TT_Settings.Where(p => p.TT_FileID == fileId).CountAsync();
            }

            return result;
        }

        public static async Task<IEnumerable<TT_Setting>> GetTT_Setting_List(int fileId, int requestorId)
        {
            await DataAccessSecurity.CheckTTFileAccess(fileId, requestorId);

            var result = new List<TT_Setting>();

            using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // The settings are loaded first, and each row's teacher links are then projected
                // into the list of teacher IDs that the model takes.
                var items = await db.TT_Settings.Where(a => a.TT_FileID == fileId).ToArrayAsync();
                foreach (var item in items)
                {
                    var setting = new TT_Setting(item, item.TT_Settings_Teachers.Select(a => a.TT_TeacherID));
                    result.Add(setting);
                }
            }

            return result.ToArray();
        }

        /// <summary>
        /// Returns null when no setting has this ID, and in that case no access check runs;
        /// otherwise access is checked against the file the stored row belongs to.
        /// </summary>
        public static async Task<TT_Setting> GetTT_Setting(int itemId, int requestorId)
        {
            TT_Setting result = null;

            using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                var item = await db.TT_Settings.Where(p => p.Id.Equals(itemId)).FirstOrDefaultAsync();
                if (item != null)
                {
                    await DataAccessSecurity.CheckTTFileAccess(new[] { item.TT_FileID }, requestorId);
                    result = new TT_Setting(item, item.TT_Settings_Teachers.Select(a => a.TT_TeacherID));
                }
            }

            return result;
        }

        /// <summary>
        /// Builds a blank model over a new, unsaved row with no teachers, so its ID is still 0,
        /// which AddTT_Settings expects.
        /// </summary>
        public static TT_Setting GetNewTT_Setting(string code, int requestorId)
        {
            return new TT_Setting(new DBData.Primary.Model.TT_Setting(), Array.Empty<long>());
        }
        #endregion

        #region Adds & Updates
        /// <summary>
        /// Wraps the single item in an array and returns the first saved model, or null if nothing
        /// came back.
        /// </summary>
        public static async Task<TT_Setting> AddTT_Setting(TT_Setting item, int fileId, int schoolId, int requestorId)
        {
            return (await AddTT_Settings(new TT_Setting[] { item }, fileId, schoolId, requestorId)).FirstOrDefault();
        }

        public static async Task<IEnumerable<TT_Setting>> AddTT_Settings(IEnumerable<TT_Setting> items, int fileId, int schoolId, int requestorId)
        {
            var result = new List<TT_Setting>();
            // An empty input skips both the access check and the database work and returns an
            // empty list.
            if (items.Any())
            {
                await DataAccessSecurity.CheckTTFileAccess(fileId, requestorId);

                using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
                {
                    foreach (var item in items)
                    {
                        // A positive ID marks a row that already exists, and such rows must go
                        // through UpdateTT_Settings instead.
                        if (item.ID > 0)
                            throw new Exception("An existing setting cannot be added, it must be updated");

                        if (item.Type == TT_SettingType.NoOfSites)
                        {
                            if (item.Value > 4)
                            {
                                throw new Exception("Value for sites cannot exceed 4.");
                            }
                        }

                        // Every item is bound to the file given here, whatever FileID it arrived
                        // with.
                        item.FileID = fileId;
                        var data = item.Data;
                        db.TT_Settings.Add(data);
                        // A new row usually has no loaded teacher links, so the null fallback
                        // yields an empty list until the teachers are added below.
                        result.Add(new TT_Setting(data, data.TT_Settings_Teachers?.Select(a => a.TT_TeacherID) ?? Array.Empty<long>()));
                    }

                    await Log.MultiLog(Operation.Add, DataType.TTSetting, null, null, "ID", null, "{ID}", "ID", "ID", result.ToArray(), requestorId, schoolId, db);

                    // The first save gives the new rows their keys, and item.ID is only read after
                    // RefreshIds, so the teacher link rows are added and saved afterwards in a
                    // second save.
                    await db.SaveChangesAsync();
                    //add the teachers
                    foreach (var item in result)
                    {
                        item.RefreshIds();
                        db.TT_Settings_Teachers.AddRange(item.Teachers.Select(tea => new TT_Settings_Teacher() { TT_SettingID = item.ID, TT_TeacherID = tea }));
                    }
                    await db.SaveChangesAsync();
                }
            }
            return result;
        }

        public static async Task<TT_Setting> UpdateTT_Setting(TT_Setting item, int requestorId)
        {
            return (await UpdateTT_Settings(new[] { item }, requestorId)).FirstOrDefault();
        }

        public static async Task<IEnumerable<TT_Setting>> UpdateTT_Settings(IEnumerable<TT_Setting> items, int requestorId)
        {
            var result = new List<TT_Setting>();
            if (items.Any())
            {
                // The FileIDs sent by the caller are checked first, and each stored row's own file
                // is checked again inside the loop.
                await DataAccessSecurity.CheckTTFileAccess(items.Select(p => p.FileID).ToArray(), requestorId);

                using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
                {
                    var logs = new TypedLogChangeSetCollection<TT_Setting>();
                    var dbItems = new List<DBData.Primary.Model.TT_Setting>();
                    foreach (var item in items)
                    {
                        // The lookup runs before the ID 0 check, so a new item costs one query
                        // before the exception is thrown.
                        var dItem = await db.TT_Settings.Where(p => p.Id.Equals(item.ID)).FirstOrDefaultAsync();

                        if (item.ID == 0)
                            throw new Exception("A new setting cannot be updated, it must be inserted");

                        if (dItem == null)
                            throw new Exception("The setting to update does not exist");
                        await DataAccessSecurity.CheckTTFileAccess(new[] { dItem.TT_FileID }, requestorId);

                        if (item.Type == TT_SettingType.NoOfSites)
                        {
                            if (item.Value > 4)
                            {
                                throw new Exception("Value for sites cannot exceed 4.");
                            }
                        }

                        var changeSet = new TypedLogChangeSet<TT_Setting>(item.ID, item.ID.ToString(), item.ID.ToString(), item);
                        logs.Add(changeSet);
                        // Each LoggedChange call compares the stored row with the incoming value
                        // for one field, which here are the file, the type as an int and the value
                        // as a decimal.
                        changeSet.LoggedChange(dItem, item, "TT_FileID", "FileID");
                        changeSet.LoggedChange(dItem, "Type", (int)item.Type);
                        changeSet.LoggedChange(dItem, "Value", (decimal)item.Value);

                        var tt_teacherIds = item.Teachers.ToArray();
                        // Links whose teacher is no longer in the item are removed, and teachers
                        // with no existing link are added; for example, stored teachers {1,2} and
                        // new teachers {2,3} remove 1 and add 3, and leave 2 untouched.
                        db.TT_Settings_Teachers.RemoveRange(await db.TT_Settings_Teachers.Where(stea => stea.TT_SettingID == item.ID && !item.Teachers.Contains(stea.TT_TeacherID)).ToArrayAsync());
                        db.TT_Settings_Teachers.AddRange(
                            item.Teachers
                            .Where(tea => !db.TT_Settings_Teachers.Any(x => x.TT_TeacherID == tea && x.TT_SettingID == item.ID))
                            .Select(tea => new TT_Settings_Teacher() { TT_SettingID = item.ID, TT_TeacherID = tea }));
                        
                        dbItems.Add(dItem);
                    }

                    // The change sets are logged before the save so that the log entries and the
                    // edits share one SaveChangesAsync.
                    await Log.LogTypedChangeSet(Operation.Edit, DataType.TTSetting, null, null, logs, requestorId, db);

                    await db.SaveChangesAsync();
                    // The returned models are built from the tracked rows after the save, with an
                    // empty teacher list wherever the links are not loaded.
                    foreach (var dItem in dbItems)
                        result.Add(new TT_Setting(dItem, dItem.TT_Settings_Teachers?.Select(a => a.TT_TeacherID) ?? Array.Empty<long>()));
                }
            }
            return result;
        }

        #endregion

        #region Deletes
        public static async Task DeleteTT_Setting(long itemId, int requestorId)
        {
            await DeleteTT_Settings(new long[] { itemId }, requestorId);
        }

        public static async Task DeleteTT_Settings(IEnumerable<long> itemIds, int requestorId)
        {
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // IDs that match no row are simply ignored, and the access check covers each
                // distinct file among the rows that were found.
                var items = await db.TT_Settings.Where(p => itemIds.ToArray().Contains(p.Id)).ToArrayAsync();
                await DataAccessSecurity.CheckTTFileAccess(items.Select(x => x.TT_FileID).Distinct().ToArray(), requestorId);

                var temp = await db.TT_Settings.Where(p => itemIds.Contains(p.Id)).ToArrayAsync();

                // The teacher links are removed in the same save as their settings, so no link is
                // left pointing at a deleted setting.
                db.TT_Settings_Teachers.RemoveRange(await db.TT_Settings_Teachers.Where(x => itemIds.Contains(x.TT_SettingID)).ToArrayAsync());

                db.TT_Settings.RemoveRange(temp);
                await db.SaveChangesAsync();

                // The log entry is written after the save and is built from the rows loaded before
                // deletion, with empty teacher lists.
                await Log.MultiLog(Operation.Delete, DataType.TTSetting, null, null, "ID", "{ID}", "ID", "ID", items.Select(x => new TT_Setting(x, Array.Empty<long>())).ToArray(), requestorId);
            }
        }

        #endregion

    }
}
