/*
 * Reads, adds and updates archived timetables (Archive_TD rows), finds the archive in effect on a
 * date for a folder, archive group or calendar, and counts or reads archived teachers. Every
 * public method except GetArchiveIdByDate first awaits a DataAccessSecurity check and then opens
 * its own TDSContext for the call. CurrentTDArchive and TD_Current pass the context they opened to
 * the private CurrentInGroup, which relies on GetArchiveIdByDate to test one archive against the
 * start of the next. TD_Add and TD_Update log their changes through Logging, save, look up the
 * school's database name in the authentication context, then send one publish message listing the
 * affected TDF ids.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace SelteRia.Business
{
    public partial class TDArchiveData
    {
        #region Timetables

        /// <summary>
        /// Returns the archives whose IDs are in timetableIds, ordered by ID; an ID with no
        /// matching row is simply absent from the result.
        /// </summary>
        public static async Task<IEnumerable<Model.TDArchive.TDArchive>> TD_List(IEnumerable<int> timetableIds, int userId)
        {
            //Check user has permission to read timetables
            await DataAccessSecurity.CheckTimetablesArchiveAccess(timetableIds, userId);

            List<Model.TDArchive.TDArchive> timetableList = [];
            using (DBData.Primary.TDSContext db = new() {  })
            {
                // Ordering by ID keeps the returned order stable whatever order the IDs were
                // passed in.
                foreach (DBData.Primary.Model.Archive_TD timetable in db.Archive_TDs.Where(p => timetableIds.ToArray().Contains(p.ID)).OrderBy(p => p.ID))
                {
                    //Create timetable
                    timetableList.Add(new Model.TDArchive.TDArchive(timetable));
                }
            }
            return timetableList.ToArray();
        }

        /// <summary>
        /// Pagination is applied only when both page and pageSize have values; page is zero-based,
        /// so page 2 with pageSize 10 skips 20 rows and takes the next 10.
        /// </summary>
        public static async Task<IEnumerable<Model.TDArchive.TDArchive>> TD_ListForTDF(int tdfId, int? page, int? pageSize, int userId)
        {
            //Check user has permission to read archive
            await DataAccessSecurity.CheckListForTDFX(tdfId, userId);

            List<Model.TDArchive.TDArchive> result = [];
            using (DBData.Primary.TDSContext db = new() {  })
            {
                var query = db.Archive_TDs.Where(p => p.TDFID.Equals(tdfId));
                if (page.HasValue && pageSize.HasValue)
                {
                    //Add pagination
                    query = query.Skip(page.Value * pageSize.Value).Take(pageSize.Value);
                }
                foreach (DBData.Primary.Model.Archive_TD item in query)
                {
                    //Create timetable
                    result.Add(new Model.TDArchive.TDArchive(item));
                }
            }
            return result;
        }

        /// <summary>
        /// Returns one archive per TDF in the group, the one with the highest ID, leaving out TDFs
        /// that have a RecycledOn value. Skip and Take count these per-TDF results, so page 1 with
        /// pageSize 2 skips the first two TDFs.
        /// </summary>
        public static async Task<IEnumerable<Model.TDArchive.TDArchive>> TD_ListForGroup(int groupId, int page, int pageSize,int userId)
        {
            //Check user has permission to read archive
            await DataAccessSecurity.CheckArchiveGroupAccess(groupId, userId);

            List<Model.TDArchive.TDArchive> result = [];
            using (DBData.Primary.TDSContext db = new())
            {
                // The includes load the TDF with its folder, and the group with its campus and
                // term date ranges, before each entity is handed to the TDArchive constructor.
                foreach (var item in await db.Archive_TDs
                    .Include(a => a.TDF).ThenInclude(a => a.Folder)
                    .Include(a => a.ArchiveGroup).ThenInclude(a => a.Campus)
                    .Include(a => a.ArchiveGroup).ThenInclude(a => a.TermDates).ThenInclude(a => a.Ranges)
                    .Where(a => a.ArchiveGroupID == groupId && !a.TDF.RecycledOn.HasValue)
                    .OrderBy(a => a.ID)
                    .GroupBy(a => a.TDFID)
                    .Select(g => g.OrderBy(a => a.ID).LastOrDefault())
                    .Skip(page * pageSize)
                    .Take(pageSize)
                    .ToArrayAsync())
                {
                    //Create timetable
                    result.Add(new Model.TDArchive.TDArchive(item));
                }
            }
            return result;
        }

        /// <summary>
        /// Returns every problem found as one line of text; an empty string means no start date is
        /// blocked and none clashes with a published archive in the group.
        /// </summary>
        public static async Task<string> TD_CheckOverlap(int schoolId, int groupId, IEnumerable<DateTime> startDates, int requestorId)
        {
            StringBuilder errors = new();

            //Load settings
            string[] blocks = await Task.WhenAll(startDates.Select(a => SettingsData.GetSetting(schoolId, $"TDFArchiveBlockingDate-{groupId}-{a:yyyyMMdd}", requestorId)));
            // Array.IndexOf finds the first occurrence, so a repeated date reads the result at the
            // first date's position, whose key is the same anyway. Only the exact value "true"
            // marks a date as blocked.
            foreach (DateTime date in startDates) if (blocks[Array.IndexOf(startDates.ToArray(), date)] == "true") errors.AppendLine($"The start date {date:dd/MM/yyyy} is blocked.");

            //Check dates
            using (DBData.Primary.TDSContext db = new())
            {
                string? groupName = await db.ArchiveGroups.Where(a => a.ID == groupId).Select(a => a.Name).FirstOrDefaultAsync();
                // Underscores in the group name become " for " in the message; a missing group
                // leaves group null, which concatenates as an empty string.
                string? group = groupName?.Replace("_", " for ");
                foreach (DateTime date in startDates)
                {
                    // Dates match on the day only, and archives whose TDF has a RecycledBy value
                    // or is Deleted do not count as published.
                    if (db.Archive_TDs.Where(a => a.ArchiveGroupID == groupId && a.StartDate.Date == date.Date && !a.TDF.RecycledBy.HasValue && !a.TDF.Deleted).OrderBy(a => a.ID).Any())
                    {
                        errors.AppendLine("There is already a published timetable in the " + group + " with a start date of " + date.ToString("dd/MM/yyyy"));
                    }
                }
            }

            return errors.ToString();
        }

        /// <summary>
        /// With no items, nothing is checked or opened and an empty list comes back. Otherwise
        /// every item is validated first; all messages are gathered and thrown together as one
        /// exception before any logging or saving, so one bad item stops the whole batch.
        /// </summary>
        public static async Task<IEnumerable<Model.TDArchive.TDArchive>> TD_Add(int schoolId, IEnumerable<Model.TDArchive.TDArchive> items, int requestorId, bool overwrite = false)
        {
            //Create list for items
            List<Model.TDArchive.TDArchive> result = [];

            //Check we have items to insert
            if (items.Any())
            {
				//Check user has permission to insert for school
				await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

                //Open database
                using (DBData.Primary.TDSContext db = new() { })
                {
                    //Check they are not trying to insert an existing timetable
                    StringBuilder errors = new();
                    List<DBData.Primary.Model.Archive_TD> raw = [];
                    foreach (Model.TDArchive.TDArchive item in items)
                    {
                        // The group name is read for each item only so the duplicate message can
                        // name it.
                        string? group = (await db.ArchiveGroups.Where(a => a.ID == item.ArchiveGroupID).Select(a => a.Name).FirstOrDefaultAsync())?.Replace("_", " for ");

                        // Items with an ID above zero already exist and must go through TD_Update
                        // instead.
                        if (item.ID > 0)
                        {
                            errors.AppendLine("An existing td archive cannot be added, it must be updated");
                        }
                        else
                        {
                            // Passing overwrite as true skips this check, so a second archive with
                            // the same group and start day can be added.
                            if (!overwrite && await db.Archive_TDs.AnyAsync(a => a.ArchiveGroupID == item.ArchiveGroupID && a.StartDate.Date == item.StartDate.Date && !a.TDF.RecycledBy.HasValue && !a.TDF.Deleted))
                            {
                                errors.AppendLine("There is already a published timetable in the " + group + " with a start date of " + item.StartDate);
                            }
                            else
                            {
                                item.SchoolID = schoolId;
                                // The entity from TDArchiveData is both added to the context and
                                // kept in raw, so the same objects carry their database-generated
                                // IDs after SaveChangesAsync.
                                DBData.Primary.Model.Archive_TD data = item.TDArchiveData;
                                db.Archive_TDs.Add(data);
                                raw.Add(data);
                            }
                        }
                    }

                    //Check for errors
                    if (errors.Length > 0)
                    {
                        throw new Exception(errors.ToString());
                    }

                    //Add to log
                    await Logging.Log.MultiLog(Logging.Log.Operation.Add, Logging.Log.DataType.TimetableArchive, null, null, "ID", null, "ID", "ID", "ID", raw.ToArray(), requestorId, schoolId, db);

                    //Save
                    await db.SaveChangesAsync();

                    //Get ids
                    foreach (DBData.Primary.Model.Archive_TD item in raw)
                    {
                        // Each saved entity gets its TDF loaded through the WithoutDataLoad
                        // projection before the result model is built; First throws if the TDF row
                        // is missing.
                        item.TDF = db.TDFXes.Where(a => a.ID == item.TDFID).Select(Model.TDF.WithoutDataLoad).First();
                        result.Add(new Model.TDArchive.TDArchive(item));
                    }

                    //Get the school database name
                    string dbName;
                    // The school's database name comes from the authentication context; FirstAsync
                    // throws if the school is not found. With database name X and TDF ids 4 and 9,
                    // the queue message is "Publish:X:TDF:4,9", and Wait blocks until the send
                    // completes.
                    using (DBData.Authentication.AuthContext ctx = await DBData.Authentication.AuthContext.GetContext(false))
                    {
                        dbName = (await ctx.Schools.FirstAsync(a => a.SchoolID == schoolId)).Database;
                    }

                    //Send to publish queue
                    ServiceBus.SendMessage(ZenvaFen.Settings.Settings.GetSetting("ServiceBusQueue_Publishing"), "Publish:" + dbName + ":TDF:" + string.Join(',', result.Select(a => a.TDFID))).Wait();
                }
            }

            //Return result
            return result;
        }

        /// <summary>
        /// With no items, nothing is checked and an empty list comes back. An item with ID 0 throws
        /// at once, but items before it have already had their change sets built; nothing is saved
        /// unless the loop finishes.
        /// </summary>
        public static async Task<IEnumerable<Model.TDArchive.TDArchive>> TD_Update(int schoolId, IEnumerable<Model.TDArchive.TDArchive> items, int requestorId)
        {
            //Create list for results
            List<Model.TDArchive.TDArchive> result = [];

            //Check we have items
            if (items.Any())
            {
				//Check user has permission to update these
				await DataAccessSecurity.CheckTimetablesArchiveAccess(items.Select(p => p.ID).ToArray(), requestorId);

                using (DBData.Primary.TDSContext db = new() { })
                {
                    //Create changelog
                    Logging.TypedLogChangeSetCollection<Model.TDArchive.TDArchive> logs = [];

                    //Check they are not trying to insert a new timetable        
                    foreach (Model.TDArchive.TDArchive item in items)
                    {
                        if (item.ID == 0)
                        {
                            throw new Exception("A new timetable archive cannot be updated, it must be inserted");
                        }
                        else
                        {
                            //Log change
                            Logging.TypedLogChangeSet<Model.TDArchive.TDArchive> changeSet = new(item.ID, item.ID.ToString(), item.ID.ToString(), item);
                            // A change set is kept per item so the logging call below can record
                            // the field changes for the whole batch in one call.
                            logs.Add(changeSet);

                            //Get data item
                            DBData.Primary.Model.Archive_TD dItem = db.Archive_TDs.Where(p => p.ID.Equals(item.ID)).Take(1).Single();
                            // Only StartDate, ArchiveGroupID and Comments are passed to the change
                            // set; the stored row is fetched with Single, which throws if the ID
                            // does not exist.
                            changeSet.LoggedChange(dItem, item, nameof(Model.TDArchive.TDArchive.StartDate));
                            changeSet.LoggedChange(dItem, item, nameof(Model.TDArchive.TDArchive.ArchiveGroupID));
                            changeSet.LoggedChange(dItem, item, nameof(Model.TDArchive.TDArchive.Comments));
                            // The result is built from the database entity dItem, not from the
                            // incoming item.
                            result.Add(new Model.TDArchive.TDArchive(dItem));
                        }
                    }

                    //Add to log
                    await Logging.Log.LogTypedChangeSet(Logging.Log.Operation.Edit, Logging.Log.DataType.TimetableArchive, null, null, logs, requestorId, db);

                    //Save
                    await db.SaveChangesAsync();

                    //Get ids
                    foreach (Model.TDArchive.TDArchive item in result)
                    {
                        // RefreshIds runs only after SaveChangesAsync has completed.
                        item.RefreshIds();
                    }

                    //Get the school database name
                    string dbName;
                    using (DBData.Authentication.AuthContext ctx = await DBData.Authentication.AuthContext.GetContext(false))
                    {
                        // The publish message is sent exactly as in TD_Add, naming the TDF id of
                        // each updated archive.
                        dbName = (await ctx.Schools.FirstAsync(a => a.SchoolID == schoolId)).Database;
                    }

                    //Send to publish queue
                    ServiceBus.SendMessage(ZenvaFen.Settings.Settings.GetSetting("ServiceBusQueue_Publishing"), "Publish:" + dbName + ":TDF:" + string.Join(',', result.Select(a => a.TDFID))).Wait();
                }
            }

            //Return list
            return result;
        }

        /// <summary>
        /// Among the school's archives whose TDF is in the folder and that start on or before the
        /// date, ascending StartDate order with FirstOrDefault returns the earliest-starting one;
        /// null when there is none.
        /// </summary>
        public static async Task<Model.TDArchive.TDArchive> CurrentArchive(int schoolId, int folderId, DateTime date, int userId)
        {
            //Check user has permission to read archive
            await DataAccessSecurity.CheckSchoolAccess(schoolId, userId);

            using (DBData.Primary.TDSContext db = new() {  })
            {
                return db.Archive_TDs.Where(x => x.SchoolID == schoolId && x.TDF.FolderID == folderId && x.StartDate <= date).OrderBy(y => y.StartDate).Select(z => new Model.TDArchive.TDArchive(z)).FirstOrDefault();
            }
        }

        /// <summary>
        /// Returns the archive in effect on the date among the undeleted, unrecycled archives of
        /// the calendar's archive group, or null when the calendar does not exist.
        /// </summary>
        public static async Task<Model.TDArchive.TDArchive?> CurrentTDArchive(int calendarId, DateTime date, int userId)
        {
            //Check user has permission to read the calendar
            await DataAccessSecurity.CheckCalendarAccess(calendarId, userId);

            //Load the calendar 
            using (DBData.Primary.TDSContext db = new(DBData.Primary.TDSContext.ConnectionType.Primary , true))
            {
                //Load archive list for the calendar's group
                int? groupId = await db.DO_Calendars.Where(c => c.Id == calendarId).Select(c => (int?)c.ArchiveGroupID).FirstOrDefaultAsync();
                // An unknown calendar yields null, not an exception.
                if (groupId == null) return null;
                return await CurrentInGroup(groupId.Value, date, db);
            }
        }

        /// <summary>
        /// Returns the archive in effect on the date among the undeleted, unrecycled archives of
        /// the archive group, as CurrentTDArchive finds it for a calendar's group.
        /// </summary>
        public static async Task<Model.TDArchive.TDArchive?> TD_Current(int archiveGroupId, DateTime date, int userId)
        {
            //Check user has permission to read the archive group
            await DataAccessSecurity.CheckArchiveGroupAccess(archiveGroupId, userId);

            using (DBData.Primary.TDSContext db = new(DBData.Primary.TDSContext.ConnectionType.Primary, true))
            {
                return await CurrentInGroup(archiveGroupId, date, db);
            }
        }

        /// <summary>
        /// Loads every archive in the group whose TDF has no RecycledBy and is not Deleted, with
        /// the group's term date ranges, ordered by StartDate then ID so equal start dates keep a
        /// fixed order.
        /// </summary>
        private static async Task<Model.TDArchive.TDArchive?> CurrentInGroup(int groupId, DateTime date, DBData.Primary.TDSContext db)
        {
            List<DBData.Primary.Model.Archive_TD> query = await db.Archive_TDs.AsNoTracking().Where(p =>
                                                                                                    p.ArchiveGroupID == groupId &&
                                                                                                    p.TDF.RecycledBy == null &&
                                                                                                    (!p.TDF.Deleted))
                                                                                                .Include(p => p.ArchiveGroup)
                                                                                                .Include(p => p.ArchiveGroup.TermDates)
                                                                                                .Include(p => p.ArchiveGroup.TermDates.Ranges)
                                                                                                .OrderBy(p => p.StartDate).ThenBy(p => p.ID).ToListAsync();

            //Get current archive
            // The archive tested is the last to start on or before the date: its dates (up to the
            // next archive's start) cover the date. Before the first start the first one is
            // tested, which gives 0.
            int archiveIndex = Math.Max(0, query.FindLastIndex(p => p.StartDate.Date <= date.Date));
            // With archives starting 1 Sep and 1 Jan, a date of 15 Oct gives index 0 and the first
            // archive's ID; a date of 1 Aug also tests index 0 but lies before its start, so
            // archiveId is 0.
            int archiveId = GetArchiveIdByDate(query, date, archiveIndex);

            //If version controlling, then we need to use this timetable's current start date for comparison
            if (ZenvaFen.Settings.Settings.GetSetting("VersionControlling", "false").ToLower().Equals("true"))
            {
                //Get version control data
                // Only the newest change log row for StartDate on this archive is read, and
                // its value before the change is taken as the start date; First throws if no
                // such row exists.
                DateTime versionControlStartDate = DateTime.Parse(await db.SystemLogs.Where(x => x.DataType == (int)Logging.Log.DataType.TimetableArchive && x.DataID == archiveId && x.FieldName.ToLower().Equals("startdate")).OrderByDescending(x => x.ID).Select(x => x.StartValue).FirstAsync());

                //Update the archive list item and check for a new archive
                query[archiveIndex].StartDate = versionControlStartDate;
                // After the start date is replaced, the list is sorted again by day and then ID,
                // so the archive may have moved.
                query = query.OrderBy(p => p.StartDate.Date).ThenBy(p => p.ID).ToList();
                // The archive after archiveId in the new order is the one tested next; past the
                // end of the list the index wraps to 0. If archiveId is 0, FindIndex returns -1,
                // so index 0 is tested.
                int testArchiveIndex = query.FindIndex(x => x.ID == archiveId) + 1;
                archiveIndex = testArchiveIndex >= query.Count ? 0 : testArchiveIndex;

                //Get archive
                archiveId = GetArchiveIdByDate(query, date, archiveIndex);
            }

            //Return archive
            // The archive's TDF is loaded without its file body.
            DBData.Primary.Model.Archive_TD? archive = await db.Archive_TDs.AsNoTracking().FirstOrDefaultAsync(a => a.ID == archiveId);
            // A zero or unknown archiveId means no archive covers the date, so null is returned.
            if (archive == null) return null;
            // FirstAsync throws if the archive's TDF row does not exist.
            archive.TDF = await db.TDFXes.AsNoTracking().Where(a => a.ID == archive.TDFID).Select(Model.TDF.WithoutDataLoad).FirstAsync();
            return new Model.TDArchive.TDArchive(archive);
        }

        /// <summary>
        /// Returns the ID of the archive at archiveIndex when the date's day is on or after that
        /// archive's start and before the next archive's start, or on or after its start when it is
        /// the last in the list; otherwise 0. The list must already be in start-date order and
        /// archiveIndex must be within it.
        /// </summary>
        public static int GetArchiveIdByDate(List<DBData.Primary.Model.Archive_TD> allArchive, DateTime date, int archiveIndex)
        {
            int archiveId = 0;
            // DateTime.MinValue always yields 0 without reading the list.
            if (date != DateTime.MinValue)
            {
                DateTime startDate = allArchive[archiveIndex].StartDate.Date;
                // A null next start marks the last archive, whose range has no end; with starts 1
                // Sep and 1 Jan, index 1 covers every day from 1 Jan onward.
                DateTime? startDateLast = (archiveIndex >= allArchive.Count() - 1 ? null : allArchive[archiveIndex + 1].StartDate.Date);
                if ((date.Date >= startDate && startDateLast != null && date.Date < startDateLast) || (date.Date >= startDate && startDateLast == null))
                {
                    //Return archive
                    archiveId = allArchive[archiveIndex].ID;
                }
            }
            return archiveId;
        }
        #endregion

        #region Teachers

        /// <summary>
        /// Counts the teacher rows stored for the archive; the ordering has no effect on the count.
        /// </summary>
        public static async Task<int> Teachers_Count(int tdArchiveId, int userId)
        {
            //Check user has permission to read teachers
            await DataAccessSecurity.CheckTDArchivesAccessAsync(tdArchiveId, userId);

            int result = 0;
            using (DBData.Primary.TDSContext db = new() {  })
            {
                result = db.Archive_Teachers.Where(p => p.Archive_TDID.Equals(tdArchiveId)).OrderBy(p => p.ID).Count();
            }
            return result;
        }

        /// <summary>
        /// Returns the archived teacher with the ID, or null when no row matches; Take(1) means the
        /// loop body runs at most once.
        /// </summary>
        public static async Task<Model.TDArchive.TDS_TeachersArchive?> Teachers_Single(int itemId, int userId)
        {
            //Check user has permission to read teachers
            await DataAccessSecurity.CheckTeachersArchiveAccess(itemId, userId);

            Model.TDArchive.TDS_TeachersArchive? result = null;
            using (DBData.Primary.TDSContext db = new() {  })
            {
                foreach (DBData.Primary.Model.Archive_Teacher item in db.Archive_Teachers.Where(p => p.ID == itemId).OrderBy(p => p.ID).Take(1))
                {
                    result = new Model.TDArchive.TDS_TeachersArchive(item);
                }
            }
            return result;
        }
        #endregion
    }
}
