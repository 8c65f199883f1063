/*
 * Reads, adds, updates and deletes lesson cancellation rows in DO_LessonCancellations, and wraps
 * each stored DO_LessonCancellation in a LessonCancellation model. Most methods open their own
 * TDSContext on the primary connection and await a DataAccessSecurity check on the school, the
 * calendars or the cancellation ids before querying. The teacher list is the exception: it checks
 * afterwards, against the calendars it found. The archive-based add and remove methods turn the
 * requested lessons into archived lessons through TimetableDayData and TDArchiveData. They then
 * match those lessons against stored rows on calendar, date, group row id and timeframe order
 * number. Each write is logged through Log, with a calendar's DOF as the log file.
 */
using static SelteRia.Business.ImportExport;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Logging;
using SelteRia.Model.Daily;
using SelteRia.Model.TDArchive;
using ZenvaFen;
using ZenvaFen.Security.Errors;

namespace SelteRia.Business.DailyOrganiser
{
    public partial class LessonCancellationData
    {
        #region "--==Count"
        /// <summary>
        /// Counts recycled and unrecycled rows alike. The school is reached through each row's
        /// Calendar navigation, not through a field on the cancellation.
        /// </summary>
        public static async Task<int> GetLessonCancellationCount(int schoolId, int requestorId)
        {
            int result = 0;
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // The context is opened before the school check. If the check fails, the using
                // block still disposes it.
                await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
                result = await db.DO_LessonCancellations.CountAsync(p => p.Calendar.SchoolID == schoolId); // System Validated
            }
            return result;
        }
        #endregion

        #region "--==Get"
        /// <summary>
        /// Returns every cancellation in the school's calendars, whether recycled or not. An empty
        /// match gives an empty array, not null.
        /// </summary>
        public static async Task<IEnumerable<LessonCancellation>> GetLessonCancellation_List(int schoolId, int requestorId)
        {
            List<LessonCancellation> result = new List<LessonCancellation>();
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
                DO_LessonCancellation[] temp = await db.DO_LessonCancellations.Where(p => p.Calendar.SchoolID == schoolId).ToArrayAsync(); // System Validated
                foreach (DO_LessonCancellation item in temp)
                {
                    result.Add(new LessonCancellation(item));
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// When notRecycled is true, only rows with a null RecycledOn are kept. When it is false,
        /// every row is returned, so false does not mean "recycled only".
        /// </summary>
        public static async Task<IEnumerable<LessonCancellation>> GetLessonCancellation_List(int schoolId, bool notRecycled, int requestorId)
        {
            List<LessonCancellation> result = new List<LessonCancellation>();
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
                // The ternary picks one of two queries before ToArrayAsync, so the recycled filter
                // runs in the database rather than in memory.
                DO_LessonCancellation[] temp = await (notRecycled ? db.DO_LessonCancellations.Where(p => p.Calendar.SchoolID == schoolId && p.RecycledOn == null) : db.DO_LessonCancellations.Where(p => p.Calendar.SchoolID == schoolId)).ToArrayAsync(); // System Validated
                foreach (DO_LessonCancellation item in temp)
                {
                    result.Add(new LessonCancellation(item));
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// The time part of the date argument is dropped with date.Date, so a 14:30 value is
        /// compared as midnight of the same day. A stored Date that carries a time of day never
        /// matches.
        /// </summary>
        public static async Task<IEnumerable<LessonCancellation>> GetLessonCancellation_List(DateTime date, int schoolId, bool notRecycled, int requestorId)
        {
            List<LessonCancellation> result = new List<LessonCancellation>();
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
                DO_LessonCancellation[] temp = await (notRecycled ? db.DO_LessonCancellations.Where(p => p.Calendar.SchoolID == schoolId && p.Date == date.Date && p.RecycledOn == null) : db.DO_LessonCancellations.Where(p => p.Calendar.SchoolID == schoolId && p.Date == date.Date)).ToArrayAsync(); // System Validated
                foreach (DO_LessonCancellation item in temp)
                {
                    result.Add(new LessonCancellation(item));
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// Single-calendar form that forwards to the array overload, which does the access check.
        /// </summary>
        public static async Task<IEnumerable<LessonCancellation>> GetLessonCancellation_ListForCalendar(int calendarId, int requestorId)
        {
            return await GetLessonCancellation_ListForCalendars(new int[] { calendarId }, requestorId);
        }

        public static async Task<IEnumerable<LessonCancellation>> GetLessonCancellation_ListForCalendars(int[] calendarIds, int requestorId)
        {
            // The check runs before the context is opened. The query has no recycled filter. If
            // the check passes for an empty array, Contains matches no rows and the result is
            // empty.
            await DataAccessSecurity.CheckCalendarAccess(calendarIds, requestorId);
            List<LessonCancellation> result = new List<LessonCancellation>();
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                DO_LessonCancellation[] temp = await db.DO_LessonCancellations.Where(p => calendarIds.Contains(p.CalendarID)).ToArrayAsync(); // System Validated
                foreach (DO_LessonCancellation item in temp)
                {
                    result.Add(new LessonCancellation(item));
                }
            }
            return result.ToArray();
        }

        public static async Task<IEnumerable<LessonCancellation>> GetLessonCancellation_ListForTeacher(int teacherId, int requestorId)
        {
            return await GetLessonCancellation_ListForTeachers(new int[] { teacherId }, requestorId);
        }

        /// <summary>
        /// A cancellation is kept when its calendar has any DO_TeacherDetails row for one of the
        /// given teachers. The filter never looks at the lesson itself, so every cancellation in
        /// such a calendar is returned, including those for other teachers.
        /// </summary>
        public static async Task<IEnumerable<LessonCancellation>> GetLessonCancellation_ListForTeachers(int[] teacherIds, int requestorId)
        {
            List<LessonCancellation> result = new List<LessonCancellation>();
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                DO_LessonCancellation[] temp = await db.DO_LessonCancellations
                    .Join(db.DO_Calendars, l => l.CalendarID, c => c.Id, (l, c) => new { Cancellation = l, Calendar = c })
                    .Where(j => db.DO_TeacherDetails.Any(t => t.CalendarID == j.Calendar.Id && teacherIds.Contains(t.TeacherID)))
                    .Select(j => j.Cancellation)
                    .ToArrayAsync(); // System Validated
                // Access is checked only for the calendars the query actually found, once per
                // distinct calendar. When nothing matched, no check is made and an empty array is
                // returned.
                if (temp.Any())
                    await DataAccessSecurity.CheckCalendarAccess(temp.Select(a => a.CalendarID).Distinct().ToArray(), requestorId);
                foreach (DO_LessonCancellation item in temp)
                {
                    result.Add(new LessonCancellation(item));
                }
            }
            return result.ToArray();
        }

        public static async Task<IEnumerable<LessonCancellation>> GetLessonCancellation_ListForCalendar(int calendarId, DateTime date, int requestorId)
        {
            return await GetLessonCancellation_ListForCalendars(new int[] { calendarId }, date, requestorId);
        }

        /// <summary>
        /// Unlike the school overload, the date is compared as given, with no .Date. An argument
        /// that has a time of day matches only rows stored with that exact time.
        /// </summary>
        public static async Task<IEnumerable<LessonCancellation>> GetLessonCancellation_ListForCalendars(int[] calendarIds, DateTime date, int requestorId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarIds, requestorId);
            List<LessonCancellation> result = new List<LessonCancellation>();
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                DO_LessonCancellation[] temp = await db.DO_LessonCancellations.Where(p => calendarIds.Contains(p.CalendarID) && p.Date.Equals(date)).ToArrayAsync(); // System Validated
                foreach (DO_LessonCancellation item in temp)
                {
                    result.Add(new LessonCancellation(item));
                }
            }
            return result.ToArray();
        }

        public static async Task<IEnumerable<LessonCancellation>> GetLessonCancellation_ListForCalendar(int calendarId, DateTime startDate, DateTime endDate, int requestorId)
        {
            return await GetLessonCancellation_ListForCalendars(new int[] { calendarId }, startDate, endDate, requestorId);
        }

        public static async Task<IEnumerable<LessonCancellation>> GetLessonCancellation_ListForCalendars(int[] calendarIds, DateTime startDate, DateTime endDate, int requestorId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarIds, requestorId);
            List<LessonCancellation> result = new List<LessonCancellation>();
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // Both ends of the range are inclusive and compared as given. An endDate at
                // midnight includes rows stored at that midnight, but not rows later on the same
                // day.
                DO_LessonCancellation[] temp = await db.DO_LessonCancellations.Where(p => calendarIds.Contains(p.CalendarID) && p.Date >= startDate && p.Date <= endDate).ToArrayAsync(); // System Validated
                foreach (DO_LessonCancellation item in temp)
                {
                    result.Add(new LessonCancellation(item));
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// The access check on the single id runs first. Null is returned when no row has this id.
        /// Take(1) keeps the query to at most one row.
        /// </summary>
        public static async Task<LessonCancellation?> GetLessonCancellation(int itemId, int requestorId)
        {
            await DataAccessSecurity.CheckLessonCancellationAccess(itemId, requestorId);
            LessonCancellation? result = null;
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                DO_LessonCancellation[] selected = await db.DO_LessonCancellations.Where(p => p.Id.Equals(itemId)).Take(1).ToArrayAsync(); // System Validated
                if (selected.Any())
                    result = new LessonCancellation(selected.First());
            }
            return result;
        }

        /// <summary>
        /// Builds an unsaved template with Id 0, CalendarID 0 and an empty GroupRowID. Id 0 is what
        /// the add methods accept and the update method rejects. The date and audit times are all
        /// set to DatesAndTimes.Now. Nothing is written to the database.
        /// </summary>
        public static LessonCancellation GetNewLessonCancellation(string name, int requestorId)
        {
            DO_LessonCancellation item = new DO_LessonCancellation()
            {
                Id = 0,
                CalendarID = 0,
                Date = DatesAndTimes.Now,
                TimeframeOrderNo = 0,
                GroupRowID = string.Empty,
                CancellationReasonID = 0,
                CreatedOn = DatesAndTimes.Now,
                CreatedBy = requestorId,
                EditedOn = DatesAndTimes.Now,
                EditedBy = requestorId,
                RecycledOn = null,
                RecycledBy = null
            };
            return new LessonCancellation(item);
        }
        #endregion

        #region "--==Add"
        /// <summary>
        /// Forwards to the four-argument AddLessonCancellations. Null is returned when that call
        /// returns no rows.
        /// </summary>
        public static async Task<LessonCancellation?> AddLessonCancellation(int calendarId, LessonCancellation item, int schoolId, int requestorId)
        {
            return (await AddLessonCancellations(calendarId, new LessonCancellation[] { item }, schoolId, requestorId)).FirstOrDefault();
        }

        /// <summary>
        /// Access is checked against the items' own CalendarIDs, but the archive days and every new
        /// row use the calendarId parameter. Items are grouped by Date. A group whose date is not
        /// an exact key of dayData, time part included, is dropped without error. Each remaining
        /// group is sent to TDArchiveData.GetLessons with its lesson keys and flags. Each lesson it
        /// returns becomes a new cancellation for calendarId on that date.
        /// </summary>
        public static async Task<IEnumerable<LessonCancellation>> AddLessonCancellations(int calendarId, IEnumerable<LessonCancellation> items, bool forPeriod, bool forRollClass, bool forMrcg, bool includeMRCGs, bool includeComposites, int schoolId, int requestorId)
        {
            List<LessonCancellation> result = new List<LessonCancellation>();
            if (items.Any())
            {
                await DataAccessSecurity.CheckCalendarAccess(items.Select(a => a.CalendarID).Distinct().ToArray(), requestorId);
                Dictionary<DateTime, ArchiveDay> dayData = await TimetableDayData.GetDatesAndTimetableArchiveDays_FromCalendar(calendarId, requestorId, true);
                List<LessonCancellation> newCancellations = new List<LessonCancellation>();
                foreach (var grp in items.GroupBy(a => a.Date))
                {
                    if (dayData.ContainsKey(grp.Key))
                    {
                        newCancellations.AddRange((await TDArchiveData.GetLessons(dayData[grp.Key].Archive_TDID, dayData[grp.Key].ID, grp.Select(a => new Lesson() { GroupRowID = a.GroupRowID, TimeframeOrderNo = a.TimeframeOrderNo, CancellationReasonID = a.CancellationReasonID }).ToArray(), forPeriod, forRollClass, forMrcg, includeMRCGs, includeComposites)).Select(a => new LessonCancellation() { CalendarID = calendarId, Date = grp.Key, GroupRowID = a.GroupRowID, TimeframeOrderNo = a.TimeframeOrderNo, CancellationReasonID = a.CancellationReasonID }));
                    }
                }

                using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
                {
                    // SetCommandTimeout takes seconds, so each command in this context may run for
                    // up to five minutes.
                    db.Database.SetCommandTimeout(300);

                    int[] calendarIds = newCancellations.Select(a => a.CalendarID).Distinct().ToArray();
                    DateTime[] dates = newCancellations.Select(a => a.Date).Distinct().ToArray();
                    // Calendar ids and dates are filtered separately, so rows for pairings that
                    // were not requested can also be loaded. The exact four-part match is done in
                    // memory below. Recycled rows are not excluded, so a recycled row with the
                    // same key also stops a new one being added.
                    DO_LessonCancellation[] actualCancellations = await db.DO_LessonCancellations.Where(a => calendarIds.Contains(a.CalendarID) && dates.Contains(a.Date)).ToArrayAsync(); // System Validated

                    // This is a left anti-join. Each new cancellation is paired with the stored
                    // rows that share its four key values, and kept only when there are none.
                    // Example: the archive returns three lessons and one already has a stored row,
                    // so two go on to Add. Duplicates among the new cancellations are not removed
                    // here.
                    result = newCancellations
                        .GroupJoin(actualCancellations,
                        a => new { a.CalendarID, a.Date, a.GroupRowID, a.TimeframeOrderNo },
                            b => new { b.CalendarID, b.Date, b.GroupRowID, b.TimeframeOrderNo },
                            (a, b2) => new { a, b2 }).SelectMany(a => a.b2.DefaultIfEmpty(), (a, b) => new { a, b })
                        .Where(a => a.b == null)
                        .Select(a => a.a.a)
                        .ToList();

                    result = (await Add(result, requestorId, schoolId, db, calendarId, false)).ToList();
                }
            }
            return result;
        }

        /// <summary>
        /// Unlike the archive-based add, items are inserted as given, with no archive lookup and no
        /// check against stored rows.
        /// </summary>
        public static async Task<IEnumerable<LessonCancellation>> AddLessonCancellations_V3(IEnumerable<LessonCancellation> items, int schoolId, int requestorId)
        {
            List<LessonCancellation> result = new List<LessonCancellation>();
            if (items.Any())
            {
                await DataAccessSecurity.CheckCalendarAccess(items.Select(a => a.CalendarID).Distinct().ToArray(), requestorId);
                int? dofId = null;
                if (items.Any())
                {
                    using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
                    {
                        // Items that share calendar, date, timeframe order number and group row id
                        // collapse to the first one in input order. Five items with two repeats
                        // become three inserts.
                        IEnumerable<LessonCancellation> deDuplicated = items
                            .GroupBy(a => new { a.CalendarID, a.Date, a.TimeframeOrderNo, a.GroupRowID })
                            .Select(b => b.First());

                        foreach (LessonCancellation item in deDuplicated)
                        {
                            // Throwing here comes before SaveChangesAsync, so no item in the batch
                            // is inserted, including items already added to the context.
                            if (item.ID > 0)
                                throw new InvalidInputException("An existing lesson cancellation cannot be added, it must be updated");

                            if (!item.HasData)
                            {
                                item.CreatedOn = DatesAndTimes.Now;
                                item.CreatedBy = requestorId;
                                item.EditedOn = DatesAndTimes.Now;
                                item.EditedBy = requestorId;
                                // The DOF lookup happens only inside the no-data branch and stops
                                // once dofId has a value. If every item already has data, the
                                // batch is logged with a null DOF id.
                                dofId ??= await db.DO_Calendars.Where(a => a.Id.Equals(item.CalendarID)).Select(a => a.DOFID).FirstOrDefaultAsync(); // System Validated
                            }
                            DO_LessonCancellation data = item.LessonCancellationData;

                            db.DO_LessonCancellations.Add(data);
                            result.Add(new LessonCancellation(data));
                        }

                        // The log is written through the same context before the save. If the log
                        // call throws, no rows are inserted.
                        await Log.MultiLog(Log.Operation.Add, Log.DataType.LessonCancellation, FileType.DOF, dofId, "ID", null, "{Date} {TimeframeOrderNo}", "ID", "TimeframeOrderNo", result.ToArray(), requestorId, schoolId, db);

                        await db.SaveChangesAsync();
                        foreach (LessonCancellation _ in result)
                        {
                            // This runs only after SaveChangesAsync, when the inserted entities
                            // carry their database-generated keys.
                            _.RefreshIDs();
                        }
                    }
                }
            }

            return result;
        }
        #endregion

        #region "--==Remove"
        /// <summary>
        /// The items' IDs are used only for the access check. The rows that are deleted are found
        /// by matching the archive lessons on the four key values, so rows other than those ids can
        /// be removed.
        /// </summary>
        public static async Task<IEnumerable<LessonCancellation>> RemoveLessonCancellations(int calendarId, IEnumerable<LessonCancellation> items, bool forPeriod, bool forRollClass, bool forMrcg, bool includeMRCGs, bool includeComposites, int requestorId)
        {
            List<LessonCancellation> result = new List<LessonCancellation>();
            if (items.Any())
            {
                // Every item is expected to carry the ID of an existing cancellation for this
                // check.
                await DataAccessSecurity.CheckLessonCancellationAccess(items.Select(a => a.ID).ToArray(), requestorId);
                Dictionary<DateTime, ArchiveDay> dayData = await TimetableDayData.GetDatesAndTimetableArchiveDays_FromCalendar(calendarId, requestorId, true);

                List<LessonCancellation> newCancellations = new List<LessonCancellation>();
                foreach (var grp in items.GroupBy(a => a.Date))
                {
                    if (dayData.ContainsKey(grp.Key))
                    {
                        newCancellations.AddRange((await TDArchiveData.GetLessons(dayData[grp.Key].Archive_TDID, dayData[grp.Key].ID, grp.Select(a => new Lesson() { GroupRowID = a.GroupRowID, TimeframeOrderNo = a.TimeframeOrderNo, CancellationReasonID = a.CancellationReasonID }).ToArray(), forPeriod, forRollClass, forMrcg, includeMRCGs, includeComposites)).Select(a => new LessonCancellation() { CalendarID = calendarId, Date = grp.Key, GroupRowID = a.GroupRowID, TimeframeOrderNo = a.TimeframeOrderNo, CancellationReasonID = a.CancellationReasonID }));
                    }
                }

                using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
                {
                    db.Database.SetCommandTimeout(300);

                    int[] calendarIds = newCancellations.Select(a => a.CalendarID).Distinct().ToArray();
                    DateTime[] dates = newCancellations.Select(a => a.Date).Distinct().ToArray();
                    // Rows with a CalendarActivityTimeframeID are left out, so cancellations tied
                    // to a calendar activity timeframe are never removed by this method.
                    DO_LessonCancellation[] actualCancellations = await db.DO_LessonCancellations.Where(a => calendarIds.Contains(a.CalendarID) && dates.Contains(a.Date) && !a.CalendarActivityTimeframeID.HasValue).ToArrayAsync(); // System Validated

                    // This is an inner join. If the archive returns the same lesson twice, the
                    // same stored row appears twice in the result, and its ID is passed twice to
                    // the delete.
                    result = actualCancellations
                        .Join(newCancellations,
                            a => new { a.CalendarID, a.Date, a.GroupRowID, a.TimeframeOrderNo },
                            b => new { b.CalendarID, b.Date, b.GroupRowID, b.TimeframeOrderNo },
                            (a, b) => new LessonCancellation(a)).ToList();

                    // The delete opens its own context and checks access again on the matched ids.
                    // The outer context is used here only for reading. The returned list holds
                    // snapshots of the deleted rows.
                    await DeleteLessonCancellations_V3(result.Select(a => a.ID).ToArray(), requestorId);
                }
            }
            return result;
        }

        /// <summary>
        /// Items are passed to Add as given, with none of the archive expansion or stored-row
        /// matching of the longer overload.
        /// </summary>
        public static async Task<IEnumerable<LessonCancellation>> AddLessonCancellations(int calendarId, IEnumerable<LessonCancellation> items, int schoolId, int requestorId)
        {
            List<LessonCancellation> result = new List<LessonCancellation>();
            if (items.Any())
            {
                await DataAccessSecurity.CheckCalendarAccess(items.Select(a => a.CalendarID).Distinct().ToArray(), requestorId);

                using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
                {
                    db.Database.SetCommandTimeout(300);

                    result = (await Add(items, requestorId, schoolId, db, calendarId, false)).ToList();
                }
            }

            return result;
        }
        #endregion

        #region "--==Update"
        /// <summary>
        /// Only access to the existing ids is checked. Each item's calendar is loaded by the
        /// CalendarID the caller now gives, so dofId and schoolId stay null when that calendar is
        /// not found.
        /// </summary>
        public static async Task<IEnumerable<LessonCancellation>> UpdateLessonCancellations_V3(IEnumerable<LessonCancellation> items, FileType? fileType, int? fileId, int requestorId)
        {
            List<LessonCancellation> result = new List<LessonCancellation>();
            if (items.Any())
            {
                await DataAccessSecurity.CheckLessonCancellationAccess(items.Select(p => p.ID).ToArray(), requestorId);
                using TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary);
                TypedLogChangeSetCollection<LessonCancellation> logs = new TypedLogChangeSetCollection<LessonCancellation>();
                foreach (LessonCancellation lessonCancellation in items)
                {
                    LessonCancellation item = lessonCancellation;
                    DO_Calendar? calendar = await db.DO_Calendars.Where(a => a.Id.Equals(item.CalendarID)).FirstOrDefaultAsync();
                    int? dofId = calendar?.DOFID;
                    int? schoolId = calendar?.SchoolID;
                    // This check comes after the access check and before any save. One new item in
                    // the batch aborts the whole update.
                    if (item.ID == 0)
                        throw new InvalidInputException("A new lesson cancellation cannot be updated, it must be inserted");
                    TypedLogChangeSet<LessonCancellation> changeSet = new TypedLogChangeSet<LessonCancellation>(item.ID, item.ID.ToString(), item.ID.ToString(), item, FileType.DOF, dofId, schoolId);
                    logs.Add(changeSet);

                    // FirstAsync throws when no row has this id. Unlike the single get, a missing
                    // row aborts the batch instead of being skipped.
                    DO_LessonCancellation dItem = await db.DO_LessonCancellations.Where(p => p.Id.Equals(item.ID)).FirstAsync(); // System Validated

                    // Only these six fields go through the change set. The audit fields below are
                    // set directly on the loaded row.
                    changeSet.LoggedChange(dItem, item, "CalendarID");
                    changeSet.LoggedChange(dItem, item, "Date");
                    changeSet.LoggedChange(dItem, item, "TimeframeOrderNo");
                    changeSet.LoggedChange(dItem, item, "CancellationReasonID");
                    changeSet.LoggedChange(dItem, item, "GroupRowID", "GroupRowID");
                    changeSet.LoggedChange(dItem, item, "CalendarActivityTimeframeID");

                    dItem.EditedOn = DatesAndTimes.Now;
                    dItem.EditedBy = requestorId;
                    // The result wraps the loaded row after its changes, so it reflects the stored
                    // values rather than the caller's object.
                    result.Add(new LessonCancellation(dItem));
                }
                // The log uses the caller's fileType and fileId, while each change set carries the
                // DOF of its own calendar. It is written before the save, so a failure here leaves
                // the rows unchanged.
                await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.LessonCancellation, fileType, fileId, logs, requestorId, db);
                await db.SaveChangesAsync();
                foreach (LessonCancellation _ in result)
                {
                    _.RefreshIDs();
                }
            }
            return result;
        }
        #endregion

        /// <summary>
        /// Forwards a single id to the batch delete.
        /// </summary>
        public static async Task DeleteLessonCancellation(int itemId, int requestorId)
        {
            await DeleteLessonCancellations_V3(new int[] { itemId }, requestorId);
        }

        /// <summary>
        /// This is a hard delete: rows are removed, not marked as recycled. Ids with no matching
        /// row are skipped without error.
        /// </summary>
        public static async Task DeleteLessonCancellations_V3(IEnumerable<int> itemIds, int requestorId)
        {
            await DataAccessSecurity.CheckLessonCancellationAccess(itemIds, requestorId);
            int? dofId = null;
            List<LessonCancellation> items = new List<LessonCancellation>();
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                db.Database.SetCommandTimeout(300);

                DO_LessonCancellation[] temp = await db.DO_LessonCancellations.Where(a => itemIds.Contains(a.Id)).ToArrayAsync(); // System Validated
                foreach (DO_LessonCancellation item in temp)
                {
                    // Snapshots are taken before the removal so the log below still has each row's
                    // date and timeframe order number.
                    items.Add(new LessonCancellation(item));
                    // The ??= stops the lookup once dofId has a value. The whole batch is then
                    // logged against the DOF of the first row whose calendar gave one.
                    dofId ??= await db.DO_Calendars.Where(a => a.Id.Equals(item.CalendarID)).Select(a => a.DOFID).FirstOrDefaultAsync(); // System Validated
                }

                db.DO_LessonCancellations.RemoveRange(temp);
                await db.SaveChangesAsync();
            }

            // The log runs after the save and outside the context. If logging fails, the rows are
            // already deleted.
            await Log.MultiLog(Log.Operation.Delete, Log.DataType.LessonCancellation, FileType.DOF, dofId, "ID", "{Date} {TimeframeOrderNo}", "ID", "TimeframeOrderNo", items.ToArray(), requestorId);
        }
    }
}
