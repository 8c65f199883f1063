/*
 * Static data access for Daily Organiser calendars: it reads, creates, updates, recycles,
 * restores, deletes, publishes and unpublishes calendar rows through TDSContext, and passes
 * school, calendar, DOF or archive-group ids to DataAccessSecurity in most methods. Most methods
 * open and dispose their own context; one GetCalendar overload works on a context the caller owns.
 * The batch AddCalendars and UpdateCalendars do the real writing for their single-item wrappers:
 * they validate, save and log, then rebuild calendar days and import teachers for each calendar,
 * and can send a publish message on a service bus queue. Which calendar a school has published is
 * stored in DO_CalendarPublisheds rows. LISS consumption rows are matched to calendars by campus
 * and term dates ids.
 */
using Microsoft.EntityFrameworkCore;
using static SelteRia.Business.ImportExport;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.DBData.Primary.SPModels;
using SelteRia.Logging;
using SelteRia.Model.Daily;
using SelteRia.Model;
using ZenvaFen.Security;
using ZenvaFen;
using System;

namespace SelteRia.Business.DailyOrganiser
{
    public partial class CalendarData
    {
        /// <summary>
        /// Reads the calendar's SchoolID first and checks access only afterwards, against that
        /// school. When no calendar has the id, FirstOrDefaultAsync yields 0 and the check is made
        /// for school 0.
        /// </summary>
        public static async Task<int> GetSchoolIDFromCalendarID(int calendarId, int requestorId)
        {
            var result = 0;
            using (var db = new TDSContext())
            {
                result = await db.DO_Calendars.Where(p => p.Id.Equals(calendarId)).Select(p => p.SchoolID).FirstOrDefaultAsync();
            }
            await DataAccessSecurity.CheckSchoolAccess(result, requestorId);
            return result;
        }

        /// <summary>
        /// Counts calendars whose DOF belongs to the school and is in Normal status. This filters
        /// on DOF.SchoolID rather than on the calendar's own SchoolID, and it does not exclude
        /// recycled calendars or deleted DOFs.
        /// </summary>
        public static async Task<int> GetCalendarCount(int schoolId, int requestorId)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            var result = 0;
            using (var db = new TDSContext())
            {
                result = await db.DO_Calendars.Where(p => p.DOF.SchoolID.Equals(schoolId) && p.DOF.Status == (short)Stateful.CurrentStatus.Normal).CountAsync();
            }
            return result;
        }

        /// <summary>
        /// Returns the school's linked calendars, those with both CampusID and TermDatesID set, and
        /// marks each one published when a LISS consumption has the same campus and term dates
        /// pair.
        /// </summary>
        public static async Task<IEnumerable<Calendar>> GetCalendar_List(int schoolId, bool notRecycled, int requestorId)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false, true))
            {
                // The test RecycledOn.HasValue != notRecycled picks one side only. With
                // notRecycled true it keeps rows with no RecycledOn; with false it keeps only
                // recycled rows.
                var calendars = await db.DO_Calendars
                    .Where(a =>
                        a.SchoolID == schoolId
                        && a.RecycledOn.HasValue != notRecycled
                        && a.DOF.Status == (short)Stateful.CurrentStatus.Normal
                        && !a.DOF.Deleted
                        && a.CampusID.HasValue
                        && a.TermDatesID.HasValue
                )
                .Select(a => new Calendar(a))
                .ToArrayAsync();

                // The school's consumptions are fetched in one call and matched in memory, so the
                // number of queries does not grow with the number of calendars.
                IEnumerable<Model.LISSConsumption> schoolLissConsumption = await IntegrationData.GetLISSConsumptions(schoolId, requestorId, null, null);

                // IsPublished here depends only on a consumption with the same campus and term
                // dates ids existing. DO_CalendarPublisheds rows are not consulted.
                foreach (Calendar item in calendars)
                    item.IsPublished = schoolLissConsumption.Where(w => w.CampusID == item.CampusID && w.TermDatesID == item.TermDatesID).Any();

                return calendars;
            }
        }

        /// <summary>
        /// Retrieve all Calendars for a School
        /// </summary>
        /// <param name="schoolId"></param>
        /// <returns></returns>
        public static async Task<IEnumerable<Calendar>> GetCalendar_Legacy(int schoolId, bool notRecycled, int requestorId)
        {
            // This is the counterpart of the school overload of GetCalendar_List and keeps only
            // calendars with neither CampusID nor TermDatesID. It eagerly loads each row's
            // DO_CalendarPublisheds, so those records are present when the rows become Calendar
            // objects.
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false, true))
            {
                // Rows are materialised by ToArrayAsync before the Select, so the Calendar
                // constructor runs in memory. The Select over the array is lazy, and every
                // enumeration of the returned sequence builds new Calendar objects from the
                // already loaded rows.
                return (await db.DO_Calendars.Include(a => a.DO_CalendarPublisheds)
                    .Where(a =>
                        a.SchoolID == schoolId
                        && a.RecycledOn.HasValue != notRecycled
                        && a.DOF.Status == (short)Stateful.CurrentStatus.Normal
                        && !a.DOF.Deleted
                        && !a.CampusID.HasValue
                        && !a.TermDatesID.HasValue
                )
                .ToArrayAsync())
                .Select(a => new Calendar(a));
            }
        }

        /// <summary>
        /// Retrieve all Calendars for a School
        /// </summary>
        /// <param name="schoolId"></param>
        /// <returns></returns>
        public static async Task<IEnumerable<Calendar>> GetCalendar_List(int[] itemIds, bool notRecycled, int requestorId)
        {
            // This overload selects by calendar ids after checking access for all of them. It has
            // no school filter, and ids that match nothing are silently absent from the result.
            await DataAccessSecurity.CheckCalendarAccess(itemIds, requestorId);

            using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false, true))
            {
                return (await db.DO_Calendars
                    .Where(a =>
                        itemIds.Contains(a.Id)
                        && a.RecycledOn.HasValue != notRecycled
                        && a.DOF.Status == (short)Stateful.CurrentStatus.Normal
                        && !a.DOF.Deleted
                )
                .ToArrayAsync())
                .Select(a => new Calendar(a));
            }
        }

        /// <summary>
        /// Filters on school, a missing RecycledOn and a DOF that is not deleted. It has no
        /// condition on DOF status, CampusID or TermDatesID.
        /// </summary>
        public static async Task<IEnumerable<Calendar>> GetUnlinkedCalendar_List(int schoolId, int requestorId)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false, true))
            {
                return (await db.DO_Calendars
                    .Where(a =>
                        a.SchoolID == schoolId
                        && !a.RecycledOn.HasValue
                        && !a.DOF.Deleted
                )
                .ToArrayAsync())
                .Select(a => new Calendar(a));
            }
        }


        /// <summary>
        /// Get the DOF's calendar
        /// </summary>
        /// <param name="dofId"></param>
        /// <returns></returns>
        public static async Task<Calendar> GetCalendarForDOF(int dofId, int requestorId)
        {
            // Passes notRecycled as true, so only a calendar that is not recycled is returned. The
            // result is null when there is none, and the first match when the DOF has several.
            return (await GetCalendarListForDOFs(new int[] { dofId }, true, requestorId)).FirstOrDefault();
        }

        /// <summary>
        /// Gets the calendars for the passed DOF IDs
        /// </summary>
        /// <param name="dofIds"></param>
        /// <param name="notRecycled"></param>
        /// <returns></returns>
        public static async Task<IEnumerable<Calendar>> GetCalendarListForDOFs(int[] dofIds, bool notRecycled, int requestorId)
        {
            await DataAccessSecurity.RestrictDofAccessAsync(dofIds, requestorId);
            var result = new List<Calendar>();
            using (var db = new TDSContext())
            {
                // Rows with a null DOFID cannot equal any id in dofIds, so they never match.
                foreach (var item in await db.DO_Calendars
                    .Where(p =>
                        dofIds.Contains(p.DOFID.Value)
                        && p.RecycledOn.HasValue != notRecycled
                        && !p.DOF.Deleted
                )
                .ToArrayAsync())
                {
                    result.Add(new Calendar(item));
                }
            }
            // The list is copied into an array, so callers receive a fixed-size sequence.
            return result.ToArray();
        }
        /// <summary>
        /// Get a calendar
        /// </summary>
        /// <param name="itemId"></param>
        /// <returns></returns>
        public static async Task<Calendar> GetCalendar(int itemId, int requestorId)
        {
            // Returns null when no calendar has the id or its DOF is deleted. Recycled calendars
            // are still returned.
            await DataAccessSecurity.CheckCalendarAccess(itemId, requestorId);

            Calendar result = null;
            using (var db = new TDSContext())
            {
                var data = await db.DO_Calendars
                    .Where(p =>
                        p.Id.Equals(itemId)
                        && !p.DOF.Deleted
                )
                .FirstOrDefaultAsync();
                if (data != null)
                {
                    result = new Calendar(data);
                }
            }
            return result;
        }

        /// <summary>
        /// Same lookup as the overload above, but on the caller's context, which the caller keeps
        /// and disposes. CopyCalendar uses it to read the new copy on the context that ran the copy
        /// procedure.
        /// </summary>
        public static async Task<Calendar> GetCalendar(int itemId, int requestorId, TDSContext db)
        {
            await DataAccessSecurity.CheckCalendarAccess(itemId, requestorId);

            Calendar result = null;
            var data = await db.DO_Calendars
                .Where(p =>
                    p.Id.Equals(itemId)
                    && !p.DOF.Deleted
            )
            .FirstOrDefaultAsync();
            if (data != null)
            {
                result = new Calendar(data);
            }
            return result;
        }

        /// <summary>
        /// Builds an unsaved calendar that starts now and ends seven days later, with timetable day
        /// order 1 and the requestor stamped as creator and editor. No Id is set, so AddCalendars
        /// accepts it as a new calendar.
        /// </summary>
        public static Calendar GetNewCalendar(string name, int requestorId)
        {
            return new Calendar(new DO_Calendar()
            {
                Name = name,
                StartDate = DatesAndTimes.Now,
                EndDate = DatesAndTimes.Now.AddDays(7),
                FirstTimetableDayOrderNo = 1,
                CreatedBy = requestorId,
                EditedBy = requestorId,
                CreatedOn = DatesAndTimes.Now,
                EditedOn = DatesAndTimes.Now,
            });
        }

        #region Logging

        /// <summary>
        /// Calculates the replacement counts for timetable days on a per teacher basis.<br/>
        /// These replacement counts will determine which teachers we apply automatic rearrangements on.
        /// </summary>
        /// <param name="requestorId">The Client request info.<br/>
        /// The calendarId and date.
        /// </param>
        public static async Task InitialiseCalendar(int calendarId, DateTime date, int requestorId)
        {
            // The context is created here and handed to SetReplacementCounts with null as its
            // third argument. This method saves nothing itself.
            await DataAccessSecurity.CheckCalendarAccess(calendarId, requestorId);

            using (var db = new TDSContext())
            {
                await TeacherReplacementData.SetReplacementCounts(calendarId, date, null, db);
            }
        }

        /// <summary>
        /// Retrieve the published calendar Id for a school
        /// </summary>
        /// <param name="schoolId"></param>
        /// <returns></returns>
        public static async Task<int> GetPublishedCalendarID(int schoolId, int requestorId)
        {
            // Reads the school's publish row and returns 0 when there is none. The calendar access
            // check runs after the lookup, so with nothing published it is made for calendar id 0.
            var result = 0;
            using (var db = new TDSContext())
            {
                result = await db.DO_CalendarPublisheds.Where(p => p.SchoolID.Equals(schoolId)).Select(p => p.CalendarID).FirstOrDefaultAsync();
            }
            await DataAccessSecurity.CheckCalendarAccess(result, requestorId);
            return result;
        }

        /// <summary>
        /// Retrieve the assigned archive Id to a school
        /// </summary>
        /// <param name="schoolId"></param>
        /// <param name="date"></param>
        /// <param name="requestorId"></param>
        /// <param name="isIntegration"></param>
        /// <returns></returns>
        public static async Task<int> GetValidArchiveID(int schoolId, DateTime date, int requestorId, bool isIntegration = false)
        {
            // Resolves the school's published calendar first. A school with no published calendar
            // gets 0, and TDArchiveData is not called.
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            var result = 0;
            var calendarId = await GetPublishedCalendarID(schoolId, requestorId);
            if (calendarId > 0)
            {
                result = await TDArchiveData.GetValidArchiveID(calendarId, date, isIntegration);
            }
            return result;
        }


        /// <summary>
        /// Retrieve the list of Valid Archive which intersects with the given date range on a school
        /// </summary>
        /// <param name="schoolId"></param>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        /// <param name="requestorId"></param>
        /// <returns></returns>
        public static async Task<IEnumerable<Archive_TD>> GetValidArchives(int schoolId, DateTime startDate, DateTime endDate, int requestorId)
        {
            // Returns null rather than an empty list when the school has no published calendar.
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            int calendarId = await GetPublishedCalendarID(schoolId, requestorId);
            if (calendarId > 0)
            {
                // Both bounds are cut to midnight, so the overlap test below compares whole days
                // only.
                startDate = startDate.Date;
                endDate = endDate.Date;
                using (TDSContext db = new TDSContext())
                {
                    // Sorting newest first lets each archive end on the day before the next later
                    // archive starts. The newest archive has no end and uses DateTime.MaxValue.
                    var archives = (await TDArchiveData.GetValidArchivesAll(calendarId, db)).OrderByDescending(x => x.StartDate).ToArray();
                    var validArchives = new List<Archive_TD>(archives.Length);
                    for (int i = 0; i < archives.Length; i++)
                    {
                        Archive_TD archive = archives[i];
                        // Example: archives start on day 30 and day 1, giving the order [day 30,
                        // day 1]. The day 1 archive ends on day 29. For a range from day 10 to day
                        // 20, the day 30 archive fails the start test and the day 1 archive passes
                        // both tests.
                        DateTime arEndDate = i > 0 ? archives[i - 1].StartDate.AddDays(-1).Date : DateTime.MaxValue;
                        // Both ends are inclusive, so an archive that begins on endDate or ends on
                        // startDate still counts as overlapping.
                        if (archive.StartDate.Date <= endDate && arEndDate >= startDate)
                        {
                            validArchives.Add(archive);
                        }
                    }
                    return validArchives;
                }
            }
            return null;
        }

        /// <summary>
        /// Gives the calendar a teacher detail for each teacher of its valid timetable archives
        /// (those valid on date, or all of them when no date is given) that has none yet
        /// </summary>
        /// <param name="calendarId"></param>
        /// <param name="date"></param>
        /// <param name="requestorId"></param>
        /// <returns></returns>
        public static async Task ImportTeachersForCalendar(int calendarId, DateTime? date, int requestorId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, requestorId);

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // FirstAsync throws when the calendar does not exist. Its SchoolID is used on
                // every new teacher detail.
                DO_Calendar calendar = await db.DO_Calendars.FirstAsync(a => a.Id == calendarId);
                // With a date, only archives valid on that date are used. Without one, every
                // archive from GetValidArchivesAll is used.
                IEnumerable<Archive_TD> archives = date.HasValue
                    ? await TDArchiveData.GetValidArchives(calendarId, date.Value, db).ToArrayAsync()
                    : await TDArchiveData.GetValidArchivesAll(calendarId, db);
                int[] archiveIds = archives.Select(a => a.ID).ToArray();
                // Distinct collapses a teacher who appears in several archives into one id.
                int[] teacherIds = await db.Archive_Teachers
                    .Where(a => archiveIds.Contains(a.Archive_TDID))
                    .Select(a => a.TeacherID)
                    .Distinct()
                    .ToArrayAsync();
                var existing = await db.DO_TeacherDetails
                    .Where(a => a.CalendarID == calendarId)
                    .Select(a => new { a.TeacherID, a.Order })
                    .ToArrayAsync();
                // New details are numbered on from the highest existing Order, or from 0 when the
                // calendar has none. Example: existing orders 1 to 4 and three new teachers give
                // orders 5, 6 and 7.
                int nextOrder = existing.Any() ? existing.Max(a => a.Order) : 0;
                // Except drops teachers who already have a detail on this calendar and any
                // duplicate ids left in the list.
                int[] newTeacherIds = teacherIds.Except(existing.Select(a => a.TeacherID)).ToArray();
                foreach (int teacherId in newTeacherIds)
                {
                    // ++nextOrder increments before use, so each added detail gets the next number
                    // with no gaps.
                    db.DO_TeacherDetails.Add(new DO_TeacherDetail
                    {
                        SchoolID = calendar.SchoolID,
                        CalendarID = calendarId,
                        TeacherID = teacherId,
                        Order = ++nextOrder,
                        CreatedOn = DatesAndTimes.Now,
                        CreatedBy = requestorId,
                        EditedOn = DatesAndTimes.Now,
                        EditedBy = requestorId
                    });
                }
                // The save and the cache release run only when at least one detail was added, so a
                // repeated call with nothing new writes nothing. The cache is released after the
                // save.
                if (newTeacherIds.Any())
                {
                    await db.SaveChangesAsync();
                    await db.StoredProcedures.DO_ReleaseTeacherCache(calendarId);
                }
            }
        }

        #endregion Logging

        #region Database

        /// <summary>
        /// Copy/Clone a calendar
        /// </summary>
        /// <param name="calendarId"></param>
        /// <param name="newName"></param>
        /// <param name="requestorId"></param>
        /// <returns></returns>
        public static async Task<Calendar> CopyCalendar(int calendarId, string newName, int requestorId)
        {
            // The copy is made entirely by the DO_Copy stored procedure. SetCommandTimeout raises
            // the command timeout to 600 seconds for this context only.
            await DataAccessSecurity.CheckCalendarAccess(calendarId, requestorId);

            Calendar result;
            using (var db = new TDSContext())
            {
                db.Database.SetCommandTimeout(600);

                // DO_Copy returns the new calendar's id. A negative value is treated as failure
                // and becomes an exception, so no partial result is returned.
                int newCalId = await db.StoredProcedures.DO_Copy(calendarId, requestorId, newName);
                if (newCalId < 0)
                {
                    throw new Exception("An error occurred while copying the calendar");
                }
                // The copy is read on the same context through the overload that takes a
                // TDSContext.
                result = await GetCalendar(newCalId, requestorId, db);
            }
            return result;
        }

        /// <summary>
        /// Create a new calendar from an existing calendars data
        /// </summary>
        /// <param name="sourceCalendarId"></param>
        /// <param name="targetCalendarId"></param>
        /// <param name="requestorId"></param>
        /// <returns></returns>
        public static async Task<Calendar> ImportCalendarData(int sourceCalendarId, int targetCalendarId, DO_ImportOptions options, int requestorId)
        {
            // The requestor needs access to both calendars before any data moves.
            await DataAccessSecurity.CheckCalendarAccess(sourceCalendarId, requestorId);
            await DataAccessSecurity.CheckCalendarAccess(targetCalendarId, requestorId);

            Calendar result;
            using (var db = new TDSContext())
            {
                int returnedValue = 0;
                // Each option flag is passed to DO_ImportCalendar unchanged; the procedure decides
                // what to copy. A negative return value is treated as failure.
                returnedValue = await db.StoredProcedures.DO_ImportCalendar(sourceCalendarId, targetCalendarId, requestorId, options.EmergencyTeacherDetails, options.CalendarSettings, options.LessonCancellationReasons, options.RoomAvailabilityReasons,
                    options.TeacherAbsenceReasons, options.TeacherDetails, options.UnsupervisedClasses);

                if (returnedValue < 0)
                {
                    throw new Exception("An error occurred while importing the calendar DBData.Primary.Model.");
                }

                // Refresh Calendar Days
                await CalendarDaysData.SetDOCalendarDays(targetCalendarId);
                // Get the updated calendar details
                result = await GetCalendar(targetCalendarId, requestorId);
            }
            return result;
        }

        /// <summary>
        /// Add a new calendar to the database
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public static async Task<Calendar> AddCalendar(string name, int schoolId, int requestorId, Microsoft.Extensions.Logging.ILogger logger)
        {
            // Builds a new calendar through GetNewCalendar and adds it for the school with
            // publishing enabled.
            return await AddCalendar(GetNewCalendar(name, requestorId), schoolId, default, default, requestorId, logger, false);
        }

        /// <summary>
        /// Add a new calendar to the database
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public static async Task<Calendar> AddCalendar(Calendar item, int schoolId, FileType? fileType, int? fileId, int requestorId, Microsoft.Extensions.Logging.ILogger logger, bool noPublish = false)
        {
            // Wraps the single item in an array for AddCalendars and returns its only result, or
            // null if none comes back.
            return (await AddCalendars(new Calendar[] { item }, schoolId, default, default, requestorId, logger, noPublish)).FirstOrDefault();
        }

        /// <summary>
        /// Add new calendars to the database
        /// </summary>
        /// <param name="items"></param>
        /// <returns></returns>
        public static async Task<IEnumerable<Calendar>> AddCalendars(IEnumerable<Calendar> items, int schoolId, FileType? fileType, int? fileId, int requestorId, Microsoft.Extensions.Logging.ILogger logger, bool noPublish = false)
        {
            // Empty input returns an empty list without an access check or any database work.
            List<Calendar> result = new List<Calendar>();
            if (items.Any())
            {
                await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

                using (var db = new TDSContext())
                {
                    foreach (var item in items)
                    {
                        // Only items with ID 0 or below are accepted here; an item with an ID
                        // above 0 has to go through UpdateCalendars.
                        if (item.ID > 0)
                        {
                            throw new ZenvaFen.Security.Errors.InvalidInputException("An existing calendar cannot be added, it must be updated");
                        }

                        // The end may be at most twelve calendar months after the start. Example:
                        // a calendar starting on the 15th of a month may end on the 15th of the
                        // same month a year later; one day more throws.
                        if (item.EndDate > item.StartDate.AddMonths(12))
                        {
                            throw new ZenvaFen.Security.Errors.InvalidInputException("Calendar end date must be less than or equal to 12 months from the start date.");
                        }

                        // When HasData is false, the audit stamps are set to now and the
                        // requestor. Otherwise the item's own stamps are kept.
                        if (!item.HasData)
                        {
                            item.CreatedOn = DatesAndTimes.Now;
                            item.CreatedBy = requestorId;
                            item.EditedOn = DatesAndTimes.Now;
                            item.EditedBy = requestorId;
                        }
                        // SchoolID is always overwritten with the schoolId argument.
                        // ToUniversalTime leaves a Utc-kind value as it is and treats Local or
                        // Unspecified values as local time.
                        item.SchoolID = schoolId;
                        item.StartDate = item.StartDate.ToUniversalTime();
                        item.EndDate = item.EndDate.ToUniversalTime();
                        var data = item.CalendarData;
                        db.DO_Calendars.Add(data);
                        // The calendar as stored: IsPublished is read from its publish records, never from the item.
                        result.Add(new Calendar(data));
                    }
                    // All added calendars are inserted with one SaveChanges. Only after it, once
                    // the rows carry their stored keys, does each result call RefreshIDs.
                    await db.SaveChangesAsync();

                    foreach (var item in result)
                        item.RefreshIDs();

                    // One multi-item log entry records every added calendar, using the Name
                    // template and ID fields.
                    await Log.MultiLog(Log.Operation.Add, Log.DataType.Calendar, fileType, fileId, nameof(Calendar.ID), "{" + nameof(Calendar.Name) + "}", nameof(Calendar.ID), nameof(Calendar.ID), result.ToArray(), requestorId);
                }

                // The context has been disposed by this point. Day generation and teacher import
                // open their own contexts and run calendar by calendar, after the insert has been
                // committed.
                foreach (var item in result)
                {
                    await CalendarDaysData.SetDOCalendarDays(item.ID);

                    await ImportTeachersForCalendar(item.ID, default, requestorId);
                }

                // The message reads "Publish:", the session's Database claim, ":DOF:" and the
                // comma-joined DOF ids; DOF ids 12 and 15 give "...:DOF:12,15". The queue name
                // comes from a setting, and Wait blocks until the send finishes.
                if (!noPublish)
                    ServiceBus.SendMessage(ZenvaFen.Settings.Settings.GetSetting("ServiceBusQueue_Publishing", ""), "Publish:" + ZenvaFen.Session.SessionAccess.GetClaim("Database") + ":DOF:" + string.Join(',', result.Select(a => a.DOFID)), default, null).Wait();
            }
            return result;
        }

        /// <summary>
        /// Update a  calendar in the database
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public static async Task<Calendar> UpdateCalendar(Calendar item, int requestorId, bool publish = true)
        {
            // Forwards to the overload below with no file type or file id.
            return await UpdateCalendar(item, null, null, requestorId, publish);
        }

        /// <summary>
        /// Update a calendar in the database
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public static async Task<Calendar> UpdateCalendar(Calendar item, FileType? fileType, int? fileId, int requestorId, bool publish = true)
        {
            // Wraps the single item in an array for UpdateCalendars and returns the first result,
            // or null if none comes back.
            return (await UpdateCalendars(new[] { item }, default, default, requestorId, publish)).FirstOrDefault();
        }

        /// <summary>
        /// Update multiple calendars in the database
        /// </summary>
        /// <param name="items"></param>
        /// <returns></returns>
        public static async Task<IEnumerable<Calendar>> UpdateCalendars(IEnumerable<Calendar> items, FileType? fileType, int? fileId, int requestorId, bool publish = true)
        {
            List<Calendar> result = new List<Calendar>();
            // Empty input returns an empty list without an access check or any database work.
            if (items.Any())
            {
                // Access is checked for every item ID before any row is loaded.
                await DataAccessSecurity.CheckCalendarAccess(items.Select(p => p.ID).ToArray(), requestorId);

                using (var db = new TDSContext())
                {
                    var logs = new TypedLogChangeSetCollection<Calendar>();
                    foreach (var item in items)
                    {
                        // Only items that already have an ID can be updated.
                        if (item.ID == 0)
                        {
                            throw new ZenvaFen.Security.Errors.InvalidInputException("A new calendar day edit cannot be updated, it must be inserted");
                        }

                        // Uses the same twelve-month limit as AddCalendars.
                        if (item.EndDate > item.StartDate.AddMonths(12))
                        {
                            throw new ZenvaFen.Security.Errors.InvalidInputException("Calendar end date must be less than or equal to 12 months from the start date.");
                        }

                        // The change set is keyed by the calendar ID and filed against the
                        // calendar's DOF and school.
                        var logChangeSetGuid = item.ID;
                        var logChangeSetString = item.ID.ToString();
                        var logChangeSetId = item.ID.ToString();
                        var changeSet = new TypedLogChangeSet<Calendar>(logChangeSetGuid, logChangeSetString, logChangeSetId, item, FileType.DOF, item.DOFID, item.SchoolID);
                        logs.Add(changeSet);

                        // The item's dates are converted to UTC before the comparison, so the
                        // stored value and the item value are compared in the same kind.
                        item.StartDate = item.StartDate.ToUniversalTime();
                        item.EndDate = item.EndDate.ToUniversalTime();

                        // Loads the tracked row. Single throws when no calendar has the ID.
                        var dItem = db.DO_Calendars.Where(p => p.Id.Equals(item.ID)).Take(1).Single();

                        // Only the properties named in these LoggedChange calls are compared
                        // between the row and the item; no other property of the item is written
                        // to dItem in this method.
                        changeSet.LoggedChange(dItem, item, "DOFID");
                        changeSet.LoggedChange(dItem, item, "ArchiveGroupID");
                        changeSet.LoggedChange(dItem, item, "Name");
                        // EndDate is handled only for calendars with neither CampusID nor
                        // TermDatesID, the same set GetCalendar_Legacy returns.
                        if (item.CampusID == null && item.TermDatesID == null) changeSet.LoggedChange(dItem, item, "EndDate");
                        changeSet.LoggedChange(dItem, item, "UseMonday");
                        changeSet.LoggedChange(dItem, item, "UseTuesday");
                        changeSet.LoggedChange(dItem, item, "UseWednesday");
                        changeSet.LoggedChange(dItem, item, "UseThursday");
                        changeSet.LoggedChange(dItem, item, "UseFriday");
                        changeSet.LoggedChange(dItem, item, "UseSaturday");
                        changeSet.LoggedChange(dItem, item, "UseSunday");
                        changeSet.LoggedChange(dItem, item, "FirstTimetableDayOrderNo");
                        changeSet.LoggedChange(dItem, item, "Continuous");
                        changeSet.LoggedChange(dItem, item, "Initialised");

                        // Edit stamps go on the row, not the item. A DOFID of 0 is stored as null.
                        dItem.EditedOn = DatesAndTimes.Now;
                        dItem.EditedBy = requestorId;
                        dItem.DOFID = dItem.DOFID == 0 ? null : dItem.DOFID;

                        // The result is built from the tracked row, so it carries the stored
                        // values rather than the caller's item.
                        result.Add(new Calendar(dItem));
                    }

                    // The change log is written on the same context before SaveChanges.
                    await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.Calendar, fileType, fileId, logs, requestorId, db);
                    await db.SaveChangesAsync();

                    // Once the update is saved, each calendar refreshes its ids, rebuilds its days
                    // and imports teachers, one calendar after another.
                    foreach (var item in result)
                    {
                        item.RefreshIDs();
                        await CalendarDaysData.SetDOCalendarDays(item.ID);

                        await ImportTeachersForCalendar(item.ID, default, requestorId);
                    }

                    // Sends the same publish message format as AddCalendars, unless publish is
                    // false.
                    if (publish)
                        ServiceBus.SendMessage(ZenvaFen.Settings.Settings.GetSetting("ServiceBusQueue_Publishing", ""), "Publish:" + ZenvaFen.Session.SessionAccess.GetClaim("Database") + ":DOF:" + string.Join(',', result.Select(a => a.DOFID)), default, null).Wait();
                }
            }
            return result;
        }

        /// <summary>
        /// Update a calendar parameters
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public static async Task<IEnumerable<DOSetting>> UpdateCalendarParameters(IEnumerable<DOSetting> items, FileType? fileType, int? fileId, int requestorId)
        {
            // Each item's ID is read as a calendar id for the access check and the row lookup. It
            // is replaced by the settings row id further down.
            List<DOSetting> result = new List<DOSetting>();
            if (items.Any())
            {
                await DataAccessSecurity.CheckCalendarAccess(items.Select(p => p.ID).ToArray(), requestorId);

                using (var db = new TDSContext())
                {
                    var logs = new TypedLogChangeSetCollection<DOSetting>();
                    foreach (var item in items)
                    {
                        // Uses the same ID-present rule and twelve-month limit as UpdateCalendars.
                        if (item.ID == 0)
                        {
                            throw new ZenvaFen.Security.Errors.InvalidInputException("A new calendar day edit cannot be updated, it must be inserted");
                        }

                        if (item.EndDate > item.StartDate.AddMonths(12))
                        {
                            throw new ZenvaFen.Security.Errors.InvalidInputException("Calendar end date must be less than or equal to 12 months from the start date.");
                        }

                        // Single throws when the calendar or its DO_DOSettings row is missing.
                        var dItem = db.DO_Calendars.Where(p => p.Id.Equals(item.ID)).Take(1).Single();
                        var setting = db.DO_DOSettings.Where(p => p.CalendarID.Equals(dItem.Id)).Take(1).Single();

                        var logChangeSetGuid = item.ID;
                        var logChangeSetString = item.ID.ToString();
                        var logChangeSetId = item.ID.ToString();
                        // The change set uses the calendar's DOF and school, read from the loaded
                        // row.
                        var changeSet = new TypedLogChangeSet<DOSetting>(logChangeSetGuid, logChangeSetString, logChangeSetId, item, FileType.DOF, dItem.DOFID, dItem.SchoolID);
                        logs.Add(changeSet);

                        // Only EndDate is converted to UTC and logged through the change set;
                        // StartDate is used only in the limit check.
                        item.EndDate = item.EndDate.ToUniversalTime();
                        // After this, the item's ID holds the settings row id and CalendarID holds
                        // the calendar id, so returned items no longer carry the calendar id in
                        // ID.
                        item.ID = setting?.Id ?? 0;
                        item.CalendarID = dItem.Id;

                        changeSet.LoggedChange(dItem, item, "EndDate");

                        // The calendar row gets the edit stamp, and the same values are copied
                        // onto the returned item.
                        dItem.EditedOn = DatesAndTimes.Now;
                        dItem.EditedBy = requestorId;

                        item.EditedOn = dItem.EditedOn;
                        item.EditedBy = dItem.EditedBy;
                        result.Add(item);
                    }

                    // Log first, then save, on the same context, as in UpdateCalendars.
                    await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.Calendar, fileType, fileId, logs, requestorId, db);
                    await db.SaveChangesAsync();
                }
            }
            return result;
        }

        /// <summary>
        /// Publish a pre-existing calendar to a school
        /// </summary>
        /// <param name="calendarId"></param>
        /// <param name="schoolId"></param>
        /// <returns></returns>
        public static async Task<bool> PublishCalendar(int calendarId, int schoolId, int requestorId, Guid authenticationContext, Microsoft.Extensions.Logging.ILogger? logger)
        {
            // A school has one publish row here, found with FirstOrDefault. Three cases follow:
            // another calendar is published, so it is unpublished and this one published; this
            // calendar is already published, so true is returned with no change; nothing is
            // published, so this one is published.
            int? dofId = 0;
            bool result = false;
            await DataAccessSecurity.CheckCalendarAccess(calendarId, requestorId);
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            DataManagers.DOFFileManager dof;
            using (var db = new TDSContext())
            {
                var calendarPublished = await db.DO_CalendarPublisheds.Where(p => p.SchoolID.Equals(schoolId)).FirstOrDefaultAsync();
                // The old calendar must have a DOF, otherwise an exception is thrown before
                // anything is removed.
                if(calendarPublished != null && calendarPublished.CalendarID != calendarId)
                {
                    dofId = await db.DO_Calendars.Where(a => a.Id == calendarPublished.CalendarID).Select(a => a.DOFID).FirstOrDefaultAsync();
                    if (!dofId.HasValue)
                        throw new Exception("Could not locate DOF for Calendar");

                    dof = DataManagers.FileManager.GetDOF(dofId.Value, requestorId, logger, authenticationContext);
                    // The removal is saved at once, before the new row is added, so the old
                    // publish row stays gone even if a later step throws.
                    db.DO_CalendarPublisheds.Remove(calendarPublished);
                    await db.SaveChangesAsync();
                    // The unpublish entry is logged against the DOF of the previously published
                    // calendar.
                    await Log.MultiLog(Log.Operation.Unpublish, Log.DataType.DOF, nameof(DBData.Primary.Model.DOF.ID), nameof(DBData.Primary.Model.DOF.Name), nameof(DBData.Primary.Model.DOF.Name), nameof(DBData.Primary.Model.DOF.Name), new[] { dof.DataContainer }, requestorId);
                }
                else if (calendarPublished != null)
                    return true;

                // The newly published calendar also needs a DOFID, whose DOF is loaded for the log
                // entry.
                dofId = await db.DO_Calendars.Where(a => a.Id == calendarId).Select(a => a.DOFID).FirstOrDefaultAsync();
                if (!dofId.HasValue)
                    throw new Exception("Could not locate DOF for Calendar");

                dof = DataManagers.FileManager.GetDOF(dofId.Value, requestorId, logger, authenticationContext);

                // The publish row links this school to this calendar.
                calendarPublished = new DO_CalendarPublished();
                calendarPublished.SchoolID = schoolId;
                calendarPublished.CalendarID = calendarId;
                db.DO_CalendarPublisheds.Add(calendarPublished);

                // The publish entry is logged before SaveChanges commits the new row.
                await Log.MultiLog(Log.Operation.Publish, Log.DataType.Calendar, FileType.DOF, dofId, nameof(Calendar.ID), nameof(Calendar.Name), nameof(Calendar.Name), nameof(Calendar.Name), new[] { dof.DataContainer }, requestorId);
                await db.SaveChangesAsync();

                result = true;
            }
            return result;
        }

        /// <summary>
        /// Unpublish a calendar from a school
        /// </summary>
        /// <param name="calendarId"></param>
        /// <param name="schoolId"></param>
        /// <returns></returns>
        public static async Task<bool> UnpublishCalendar(int calendarId, int schoolId, int requestorId, Guid authenticationContext, Microsoft.Extensions.Logging.ILogger? logger)
        {
            // Looks up the publish row by calendar id only, so it is removed from whichever school
            // it belongs to.
            bool result = false;
            await DataAccessSecurity.CheckCalendarAccess(calendarId, requestorId);
            using (var db = new TDSContext())
            {
                var calendar = await db.DO_Calendars.Where(a => a.Id == calendarId).FirstOrDefaultAsync();

                // A missing calendar or a calendar without a DOF throws before any change.
                var dofId = calendar?.DOFID;
                if (!dofId.HasValue)
                    throw new Exception("Could not locate DOF for Calendar");

                var dof = DataManagers.FileManager.GetDOF(dofId.Value, requestorId, logger, authenticationContext);
                var publish = await db.DO_CalendarPublisheds.Where(a => a.CalendarID == calendarId).FirstOrDefaultAsync();

                // Removes, saves and logs only when a publish row exists.
                if (publish != null)
                {
                    db.DO_CalendarPublisheds.Remove(publish);
                    await db.SaveChangesAsync();
                    await Log.MultiLog(Log.Operation.Unpublish, Log.DataType.Calendar, FileType.DOF, dofId, nameof(Calendar.ID), nameof(Calendar.Name), nameof(Calendar.Name), nameof(Calendar.Name), new[] { dof.DataContainer }, requestorId);

                    result = true;
                }

                // LISS consumptions with the calendar's campus and term dates pair are unlinked by
                // resetting both ids to their default value and stamping the edit.
                if (calendar != null)
                {
                    var consumptions = await db.LISSConsumptions
                                .Where(p => p.CampusID == calendar.CampusID && p.TermDatesID == calendar.TermDatesID)
                                .ToArrayAsync();

                    if (consumptions.Any())
                    {
                        foreach (var item in consumptions)
                        {
                            item.CampusID = default;
                            item.TermDatesID = default;
                            item.EditedBy = requestorId;
                            item.EditedOn = DatesAndTimes.Now;
                        }
                    }

                    // Saved even when no consumption matched. The result becomes true whenever the
                    // calendar was found, with or without a publish row.
                    await db.SaveChangesAsync();

                    result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// Recycles the specified calendar creating a logged event.
        /// </summary>
        /// <param name="itemId">The Model.Calendar ID</param>
        /// <param name="requestorId">The Client request info.</param>
        public static async Task RecycleCalendar(int itemId, int requestorId)
        {
            await RecycleCalendars(new int[] { itemId }, requestorId);
        }

        /// <summary>
        /// Recycles the specified calendars creating a logged event.
        /// </summary>
        /// <param name="itemIds">The Model.Calendar IDs</param>
        /// <param name="requestorId">The Client request info.</param>
        public static async Task RecycleCalendars(IEnumerable<int> itemIds, int requestorId)
        {
            // Ids that match no calendar are skipped without error. itemIds is enumerated more
            // than once, in the check, in Count and in the query.
            await DataAccessSecurity.CheckCalendarAccess(itemIds, requestorId);

            int? dofId = null;
            var count = itemIds.Count();
            var items = new List<Calendar>();
            using (var db = new TDSContext())
            {
                foreach (var item in await db.DO_Calendars.Where(p => itemIds.Contains(p.Id)).ToArrayAsync())
                {
                    // Each Calendar snapshot is taken before RecycledOn is set, so the log records
                    // the state before recycling.
                    items.Add(new Calendar(item));
                    item.RecycledOn = DatesAndTimes.Now;
                    item.RecycledBy = requestorId;
                    // The whole batch is logged under the DOFID of the first calendar that has
                    // one.
                    dofId = dofId ?? item.DOFID;
                }
                await db.SaveChangesAsync();
            }
            // The log entry is written after the context has been disposed and the change saved.
            await Log.MultiLog(Log.Operation.Recycle, Log.DataType.Calendar, FileType.DOF, dofId, nameof(Calendar.ID), "{" + nameof(Calendar.Name) + "}", nameof(Calendar.ID), nameof(Calendar.ID), items.ToArray(), requestorId);
        }

        /// <summary>
        /// Restores the specified calendar creating a logged event.
        /// </summary>
        /// <param name="itemId">The Model.Calendar ID</param>
        /// <param name="requestorId">The Client request info.</param>
        public static async Task RestoreCalendar(int itemId, int requestorId)
        {
            await RestoreCalendars(new int[] { itemId }, requestorId);
        }

        /// <summary>
        /// Restores the specified calendars creating a logged event.
        /// </summary>
        /// <param name="itemIds">The Model.Calendar IDs</param>
        /// <param name="requestorId">The Client request info.</param>
        public static async Task RestoreCalendars(IEnumerable<int> itemIds, int requestorId)
        {
            await DataAccessSecurity.CheckCalendarAccess(itemIds, requestorId);

            int? dofId = null;
            var count = itemIds.Count();
            var items = new List<Calendar>();
            using (var db = new TDSContext())
            {
                // Counts the calendars being restored per school, so the app file limit can be
                // checked per school.
                Dictionary<int, int> insertCounts = new Dictionary<int, int>();
                foreach (var item in await db.DO_Calendars.Where(p => itemIds.Contains(p.Id)).ToArrayAsync())
                {
                    if (!insertCounts.ContainsKey(item.SchoolID)) insertCounts.Add(item.SchoolID, 0);
                    insertCounts[item.SchoolID]++;
                    items.Add(new Calendar(item));
                    // Clearing RecycledOn and RecycledBy is what returns a calendar to the
                    // non-recycled queries above.
                    item.RecycledOn = null;
                    item.RecycledBy = null;
                    dofId = dofId ?? item.DOFID;
                }
                // EnsureWontExceedMaxAppFiles is called for each school with its restore count
                // before SaveChanges. Example: two calendars of school 4 and one of school 9 give
                // calls for 4 with 2 and for 9 with 1.
                foreach (var school in insertCounts) await SystemIO.EnsureWontExceedMaxAppFiles(school.Key, requestorId, school.Value);
                await db.SaveChangesAsync();
            }
            await Log.MultiLog(Log.Operation.Restore, Log.DataType.Calendar, FileType.DOF, dofId, nameof(Calendar.ID), "{" + nameof(Calendar.Name) + "}", nameof(Calendar.ID), nameof(Calendar.ID), items.ToArray(), requestorId);
        }

        /// <summary>
        /// Permanently deletes the specified calendar creating a logged event.
        /// </summary>
        /// <param name="itemId">The Model.Calendar ID</param>
        /// <param name="requestorId">The Client request info.</param>
        public static async Task DeleteCalendar(int itemId, int requestorId)
        {
            await DeleteCalendars(new int[] { itemId }, requestorId);
        }

        /// <summary>
        /// Permanently deletes the specified calendars creating a logged event.
        /// </summary>
        /// <param name="itemIds">The Model.Calendar IDs</param>
        /// <param name="requestorId">The Client request info.</param>
        public static async Task DeleteCalendars(IEnumerable<int> itemIds, int requestorId)
        {
            // Ids that match no calendar are skipped. The rows are removed permanently, not
            // recycled.
            await DataAccessSecurity.CheckCalendarAccess(itemIds, requestorId);

            int? dofId = null;
            var count = itemIds.Count();
            var items = new List<Calendar>();
            using (var db = new TDSContext())
            {
                var temp = await db.DO_Calendars.Where(p => itemIds.Contains(p.Id)).ToArrayAsync();

                foreach (var item in temp)
                {
                    // The publish records in each row's collection are cleared before the snapshot
                    // is taken and the rows are removed.
                    item.DO_CalendarPublisheds.Clear();
                    items.Add(new Calendar(item));
                    dofId = dofId ?? item.DOFID;
                }
                db.DO_Calendars.RemoveRange(temp);

                await db.SaveChangesAsync();
            }
            // The delete entry is logged after the context has been disposed and the removal
            // saved.
            await Log.MultiLog(Log.Operation.Delete, Log.DataType.Calendar, FileType.DOF, dofId, nameof(Calendar.ID), "{" + nameof(Calendar.Name) + "}", nameof(Calendar.ID), nameof(Calendar.ID), items.ToArray(), requestorId);
        }

        #endregion Database

        /// <summary>
        /// When the user is preparing to create a brand new calendar, get a guess at what values to set the first schedule up to
        /// </summary>
        /// <param name="archiveGroupId"></param>
        /// <returns></returns>
        public static async Task<Calendar?> GetNewCalendarDefaultSettings(int archiveGroupId, int requestorId)
        {
            // Returns null when the archive group has no timetable archive whose TDF is live: not
            // recycled, in Normal status, not deleted, with no publish status and not needing
            // publish.
            await DataAccessSecurity.CheckArchiveGroupAccess(archiveGroupId, requestorId);

            using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false, true))
            {
                Calendar calendar;

                // The earliest StartDate among those archives becomes the suggested calendar
                // start.
                DateTime? timetablesStart = await db.Archive_TDs
                    .Include(a => a.TDF)
                    .Where(a => a.ArchiveGroupID == archiveGroupId && !a.TDF.RecycledOn.HasValue && a.TDF.Status == (short)Stateful.CurrentStatus.Normal && !a.TDF.Deleted && !a.TDF.PublishStatus.HasValue && !a.TDF.NeedsPublish)
                    .OrderBy(a => a.StartDate)
                    .Select(a => (DateTime?)a.StartDate)
                    .FirstOrDefaultAsync();

                if (!timetablesStart.HasValue)
                {
                    return null;
                }

                // Loads every day of the same filtered archives. It is used below only for day
                // orders and the day count.
                Archive_Day[] days = await db.Archive_Days
                    .Include(a => a.Archive_TD)
                    .ThenInclude(a => a.TDF)
                    .Include(a => a.Archive_TD).ThenInclude(a => a.ArchiveGroup)
                    .Where(a => a.Archive_TD.ArchiveGroupID == archiveGroupId && !a.Archive_TD.TDF.RecycledOn.HasValue && a.Archive_TD.TDF.Status == (short)Stateful.CurrentStatus.Normal && !a.Archive_TD.TDF.Deleted && !a.Archive_TD.TDF.PublishStatus.HasValue && !a.Archive_TD.TDF.NeedsPublish)
                    .ToArrayAsync();

                // Union with 1 and then Min can never give more than 1. Example: orders {2, 3}
                // give 1, and orders {0, 2} give 0.
                int firstDayOrder = days.Select(a => a.Order).Union(new[] { 1 }).Min(); //default to the first day order of day orders, or 1

                // The end is twelve months after the start, exactly the most AddCalendars and
                // UpdateCalendars accept. Saturday and Sunday are left unset.
                calendar = new Calendar()
                {
                    StartDate = DateTime.SpecifyKind(timetablesStart.Value, DateTimeKind.Utc),//Probably will need to go another year from the start date
                    EndDate = DateTime.SpecifyKind(timetablesStart.Value.AddMonths(12), DateTimeKind.Utc),//Probably will need to go another year from the start date
                    Continuous = days.Count() > 0 ? days.Count() % 5 != 0 : true,//Check if day count doesnt match 5 days a week
                    FirstTimetableDayOrderNo = firstDayOrder,//Scan for the day orders to try and figure out what day order to set it to
                    UseMonday = true,
                    UseTuesday = true,
                    UseWednesday = true,
                    UseThursday = true,
                    UseFriday = true,
                    Name = "Daily Organiser New",
                    CreatedBy = requestorId,//Session info
                    EditedBy = requestorId,//Session info
                    CreatedOn = DatesAndTimes.Now,
                    EditedOn = DatesAndTimes.Now,
                };

                return calendar;
            }
        }

        /// <summary>
        /// Retrieve the last edited date for the selected calendar
        /// </summary>
        /// <param name="calendarId"></param>
        /// <returns></returns>
        public static async Task<CalendarEditState> GetLastEditedDateForCalendar(int calendarId, int requestorId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, requestorId);

            using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                // Uses the first row from DO_LastEdited. With no row, LastEdit is
                // DateTime.MinValue and NumberOfRecords is 0.
                var result = (await db.StoredProcedures.DO_LastEdited(calendarId)).FirstOrDefault();
                return new CalendarEditState()
                {
                    LastEdit = result?.EditedOn ?? DateTime.MinValue,
                    NumberOfRecords = result?.NumberOfRecords ?? 0
                };
            }
        }

        public static async Task<IEnumerable<DO_GetFileUncountedResult>> GetFileUncountedStatistics(int calendarId, int requestorId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, requestorId);
            using (var db = new TDSContext())
            {
                // Returns the DO_GetFileUncounted stored procedure's results for the calendar.
                return await db.StoredProcedures.DO_GetFileUncounted(calendarId);
            }
        }



        /// <summary>
        /// Retrieve a calendar based on campus and term id
        /// </summary>
        /// <param name="schoolId"></param>
        /// <param name="campusId"></param>
        /// <param name="termId"></param>
        /// <param name="requestorId"></param>
        /// <returns></returns>
        public static async Task<Calendar> GetCalendarByCampusTerm(int schoolId, int campusId, int termId, int requestorId)
        {
            // Queries before checking access, and checks only when a calendar is found, so a
            // school with no match gets null with no check.
            Calendar result = null;

            using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false, true))
            {
                // Matches non-recycled calendars by campus and term dates ids, with a DOF that is
                // not deleted.
                var data = await db.DO_Calendars
                    .Where(a =>
                        a.SchoolID == schoolId
                        && !a.DOF.Deleted
                        && a.CampusID == campusId
                        && a.TermDatesID == termId
                        && !a.RecycledOn.HasValue
                )
                .FirstOrDefaultAsync();

                if (data != null)
                    result = new Calendar(data);
            }

            if (result != null)
                await DataAccessSecurity.CheckCalendarAccess(result.ID, requestorId);

            return result;
        }

        /// <summary>
        /// Retrieve a calendar based on campus for the specific school
        /// </summary>
        /// <param name="schoolId"></param>
        /// <param name="campusId"></param>
        /// <param name="requestorId"></param>
        /// <returns></returns>
        public static async Task<Calendar> GetCalendarsByCampus(int schoolId, int campusId, int requestorId)
        {
            // Returns one calendar, not a list. Any term matches, and with no OrderBy the row
            // picked among several is the one the database returns first.
            Calendar result = null;

            using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false, true))
            {
                var data = await db.DO_Calendars
                    .Where(a =>
                        a.SchoolID == schoolId
                        && !a.DOF.Deleted
                        && a.CampusID == campusId
                        && !a.RecycledOn.HasValue)
                    .FirstOrDefaultAsync();

                if (data != null)
                    result = new Calendar(data);
            }

            // As in GetCalendarByCampusTerm, access is checked only when a calendar was found.
            if (result != null)
                await DataAccessSecurity.CheckCalendarAccess(result.ID, requestorId);

            return result;
        }

        /// <summary>
        /// Retrieve the assigned archive Id to a school
        /// </summary>
        /// <param name="schoolId"></param>
        /// <param name="calendarId"></param>
        /// <param name="date"></param>
        /// <param name="requestorId"></param>
        /// <param name="isIntegration"></param>
        /// <returns></returns>
        public static async Task<int> GetValidArchiveID(int schoolId, int calendarId, DateTime date, int requestorId, bool isIntegration = false)
        {
            // Both access checks run before the calendarId guard. A calendarId of 0 or below
            // returns 0.
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
            await DataAccessSecurity.CheckCalendarAccess(calendarId, requestorId);

            var result = 0;
            if (calendarId > 0)
            {
                result = await TDArchiveData.GetValidArchiveID(calendarId, date, isIntegration);
            }
            return result;
        }

        /// <summary>
        /// Retrieve a specific archive on a school
        /// </summary>
        /// <param name="schoolId"></param>
        /// <param name="archiveId"></param>
        /// <param name="requestorId"></param>
        /// <returns></returns>
        public static async Task<Archive_TD> GetArchiveById(int schoolId, int archiveId, int requestorId)
        {
            // Returns null unless the archive belongs to the school and its TDF is live by the
            // same rules as in GetNewCalendarDefaultSettings.
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            using (var db = new TDSContext())
            {
                return await db.Archive_TDs.Where(u =>
                u.ID == archiveId &&
                u.SchoolID == schoolId &&
                !u.TDF.RecycledOn.HasValue &&
                !u.TDF.Deleted &&
                u.TDF.Status == (short)Stateful.CurrentStatus.Normal &&
                !u.TDF.PublishStatus.HasValue &&
                !u.TDF.NeedsPublish).FirstOrDefaultAsync();
            }
        }

    }


}
