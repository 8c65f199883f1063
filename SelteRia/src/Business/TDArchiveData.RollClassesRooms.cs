/*
 * Reads archived timetable data (roll classes, rooms, room unavailabilities, student lessons and
 * timetable rows) and turns the Entity Framework rows into model objects or counts. Rows are
 * reached in three ways: by an archive id; by a calendar and a date, where GetValidArchive picks
 * the archive in effect; or by a calendar across every archive returned by GetValidArchivesAll,
 * grouped by start date. Each method opens its own TDSContext on the primary connection and
 * finishes all conversion before that context is disposed. Results are only returned after a
 * DataAccessSecurity check has been awaited, either in the method itself or in the method it
 * delegates to.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Transactions;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using DB = SelteRia.DBData;
using MO = SelteRia.Model;

namespace SelteRia.Business
{
    public partial class TDArchiveData
    {
        /// <summary>
        /// Returns the roll-class archive row whose primary key is itemId, or null when there is
        /// none. The item-level access check is awaited before any query runs.
        /// </summary>
        public static async Task<MO.TDArchive.TDS_RollClassesArchive> RollClasses_Single(int itemId, int userId)
        {
            await DataAccessSecurity.CheckHasAccessOnRollClassArchives(itemId, userId);

            MO.TDArchive.TDS_RollClassesArchive temp = null;
            using (var db = new DB.Primary.TDSContext(DB.Primary.TDSContext.ConnectionType.Primary, false, false))
            {
                // The ID filter matches at most one row. Take(1) with the foreach leaves temp null
                // when nothing matches, so callers must handle a null result.
                foreach (Archive_RollClass item in db.Archive_RollClasses.Where(p => p.ID.Equals(itemId)).OrderBy(p => p.ID).Take(1))
                {
                    temp = new MO.TDArchive.TDS_RollClassesArchive(item);
                }
            }

            return temp;
        }

        /// <summary>
        /// Pages through the roll classes of one archive in ID order. Page is zero-based, so page 2
        /// with pageSize 20 skips 40 rows and returns rows 41 to 60.
        /// </summary>
        public static async Task<IEnumerable<MO.TDArchive.TDS_RollClassesArchive>> RollClasses_List(int tdArchiveId, int page, int pageSize, int userId)
        {
            await DataAccessSecurity.CheckTDArchivesAccessAsync(tdArchiveId, userId);

            List<MO.TDArchive.TDS_RollClassesArchive> temp = new List<MO.TDArchive.TDS_RollClassesArchive>();
            using (var db = new DB.Primary.TDSContext(DB.Primary.TDSContext.ConnectionType.Primary, false, false))
            {
                // The query is enumerated while the context is still open, and each entity is
                // converted to its model inside the using block, so nothing is read from the
                // context after it is disposed.
                foreach (var item in db.Archive_RollClasses.Where(p => p.Archive_TDID.Equals(tdArchiveId)).OrderBy(p => p.ID)
                    .Skip(page * pageSize).Take(pageSize))
                {
                    temp.Add(new MO.TDArchive.TDS_RollClassesArchive(item));
                }
            }

            return temp;
        }

        /// <summary>
        /// Resolves the archive in effect for the calendar on the given date and pages its roll
        /// classes. When GetValidArchive finds no archive, the result is an empty sequence, not
        /// null.
        /// </summary>
        public static async Task<IEnumerable<MO.TDArchive.TDS_RollClassesArchive>> RollClasses_ListForCalendar(int calendarId, DateTime date, int page, int pageSize, int userId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, userId);
            var theResult = new List<MO.TDArchive.TDS_RollClassesArchive>();

            using (var db = new DB.Primary.TDSContext(DB.Primary.TDSContext.ConnectionType.Primary, false, false))
            {
                var theArchive = GetValidArchive(calendarId, db, date);

                if (theArchive != null)
                {
                    // ToArray loads the whole page before the rows are converted.
                    foreach (var item in db.Archive_RollClasses.Where(p => p.Archive_TDID.Equals(theArchive.ID)).OrderBy(p => p.ID)
                        .Skip(page * pageSize).Take(pageSize).ToArray())
                    {
                        theResult.Add(new MO.TDArchive.TDS_RollClassesArchive(item));
                    }
                }
            }

            // The ordering by Order only applies within the page already fetched. Across pages,
            // rows stay in ID order.
            return theResult.OrderBy(g => g.Order);
        }

        /// <summary>
        /// Builds one dictionary entry per valid archive of the calendar, keyed by the archive's
        /// StartDate. Each entry holds all of that archive's roll classes in ID order, with no
        /// paging.
        /// </summary>
        public static async Task<Dictionary<DateTime, IEnumerable<MO.TDArchive.TDS_RollClassesArchive>>> RollClasses_ListForCalendar(int calendarId, int userId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, userId);

            var result = new Dictionary<DateTime, IEnumerable<MO.TDArchive.TDS_RollClassesArchive>>();
            var points = new List<MO.TDArchive.TDS_RollClassesArchive>();
            using (var db = new DB.Primary.TDSContext(DB.Primary.TDSContext.ConnectionType.Primary, false, false))
            {
                var allValidArchives = await GetValidArchivesAll(calendarId, db);
                foreach (var archive in allValidArchives)

                {
                    // A new list is created for every archive, so each dictionary entry holds its
                    // own rows rather than sharing one list.
                    points = new List<MO.TDArchive.TDS_RollClassesArchive>();
                    foreach (var item in db.Archive_RollClasses.Where(p => p.Archive_TDID.Equals(archive.ID)).
                        OrderBy(p => p.ID).
                        ToArray())
                    {
                        points.Add(new MO.TDArchive.TDS_RollClassesArchive(item));
                    }
                    // When two archives share a StartDate, only the first one enumerated is kept.
                    // The rows loaded for a later archive with the same date are discarded.
                    if (!result.ContainsKey(archive.StartDate))
                    {
                        result.Add(archive.StartDate, points);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Picks the group's archive with the highest ID and delegates to RollClasses_List, which
        /// runs the access check on that archive id. The group lookup itself runs before any check.
        /// </summary>
        public static async Task<IEnumerable<MO.TDArchive.TDS_RollClassesArchive>> RollClasses_ListForGroup(int groupId, int page, int pageSize, int userId)
        {
            int tdArchiveId = 0;
            using (var db = new DB.Primary.TDSContext(DB.Primary.TDSContext.ConnectionType.Primary, false, false))
            {
                // The archive with the highest ID in the group wins. If the group has no
                // archives, tdArchiveId stays 0 and that 0 is what gets passed on to
                // RollClasses_List.
                foreach (var item in db.Archive_TDs.Where(p => p.ArchiveGroupID.Equals(groupId)).OrderByDescending(p => p.ID).Take(1))
                {
                    tdArchiveId = item.ID;
                }
            }

            return await RollClasses_List(tdArchiveId, page, pageSize, userId);
        }

        /// <summary>
        /// Unpaged form. With page 0 and pageSize int.MaxValue, the skip is 0 * int.MaxValue = 0,
        /// so every roll class of the archive valid on the date is returned.
        /// </summary>
        public static async Task<IEnumerable<MO.TDArchive.TDS_RollClassesArchive>> RollClasses_ListForCalendar(int calendarId, DateTime date, int userId)
        {
            return await RollClasses_ListForCalendar(calendarId, date, 0, int.MaxValue, userId);
        }

        /// <summary>
        /// Counts the rooms of one archive. The OrderBy has no effect on the number returned.
        /// </summary>
        public static async Task<int> Rooms_Count(int tdArchiveId, int userId)
        {
            await DataAccessSecurity.CheckTDArchivesAccessAsync(tdArchiveId, userId);

            int temp = 0;
            using (var db = new DB.Primary.TDSContext(DB.Primary.TDSContext.ConnectionType.Primary, false, false))
            {
                temp = db.Archive_Rooms.Where(p => p.Archive_TDID.Equals(tdArchiveId)).OrderBy(p => p.ID).Count();
            }

            return temp;
        }

        /// <summary>
        /// Counts the rooms of the archive valid for the calendar on the date, and returns 0 when
        /// no archive applies. The rows are loaded with ToArray and theResult is incremented once
        /// per row.
        /// </summary>
        public static async Task<int> Rooms_CountForCalendar(int calendarId, DateTime date, int userId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, userId);
            var theResult = 0;

            using (var db = new DB.Primary.TDSContext(DB.Primary.TDSContext.ConnectionType.Primary, false, false))
            {
                var theArchive = GetValidArchive(calendarId, db, date);

                if (theArchive != null)
                {
                    foreach (var item in db.Archive_Rooms.Where(p => p.Archive_TDID.Equals(theArchive.ID)).OrderBy(p => p.ID).ToArray())
                    {
                        theResult++;
                    }
                }
            }

            return theResult;
        }

        /// <summary>
        /// Same single-row lookup as RollClasses_Single, but for rooms and guarded by
        /// AccessToArchiveRooms. Returns null when the id is unknown.
        /// </summary>
        public static async Task<MO.TDArchive.TDS_RoomsArchive> Rooms_Single(int itemId, int userId)
        {
            await DataAccessSecurity.AccessToArchiveRooms(itemId, userId);

            MO.TDArchive.TDS_RoomsArchive temp = null;
            using (var db = new DB.Primary.TDSContext(DB.Primary.TDSContext.ConnectionType.Primary, false, false))
            {
                foreach (Archive_Room item in db.Archive_Rooms.Where(p => p.ID.Equals(itemId)).OrderBy(p => p.ID).Take(1))
                {
                    temp = new MO.TDArchive.TDS_RoomsArchive(item);
                }
            }

            return temp;
        }

        /// <summary>
        /// Zero-based, ID-ordered paging of one archive's rooms, with the same skip arithmetic as
        /// RollClasses_List.
        /// </summary>
        public static async Task<IEnumerable<MO.TDArchive.TDS_RoomsArchive>> Rooms_List(int tdArchiveId, int page, int pageSize, int userId)
        {
            await DataAccessSecurity.CheckTDArchivesAccessAsync(tdArchiveId, userId);

            List<MO.TDArchive.TDS_RoomsArchive> temp = new List<MO.TDArchive.TDS_RoomsArchive>();
            using (var db = new DB.Primary.TDSContext(DB.Primary.TDSContext.ConnectionType.Primary, false, false))
            {
                foreach (var item in db.Archive_Rooms.Where(p => p.Archive_TDID.Equals(tdArchiveId)).OrderBy(p => p.ID)
                    .Skip(page * pageSize).Take(pageSize))
                {
                    temp.Add(new MO.TDArchive.TDS_RoomsArchive(item));
                }
            }

            return temp;
        }

        public static async Task<IEnumerable<MO.TDArchive.TDS_RoomsArchive>> Rooms_ListForCalendar(int calendarId, DateTime date, int page, int pageSize, int userId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, userId);
            var theResult = new List<MO.TDArchive.TDS_RoomsArchive>();
            using (var db = new DB.Primary.TDSContext(DB.Primary.TDSContext.ConnectionType.Primary, false, false))
            {
                var theArchive = GetValidArchive(calendarId, db, date);

                if (theArchive != null)
                {
                    foreach (var item in db.Archive_Rooms.Where(p => p.Archive_TDID.Equals(theArchive.ID)).OrderBy(p => p.ID)
                        .Skip(page * pageSize).Take(pageSize).ToArray())
                    {
                        theResult.Add(new MO.TDArchive.TDS_RoomsArchive(item));
                    }
                }
            }

            // Rows are fetched page by page in ID order and only then sorted by Code in memory.
            // Code order therefore holds within the returned page, not across pages.
            return theResult.OrderBy(g => g.Code);
        }

        /// <summary>
        /// Unpaged overload. Page 0 with int.MaxValue returns every room of the archive valid on
        /// the date, sorted by Code.
        /// </summary>
        public static async Task<IEnumerable<MO.TDArchive.TDS_RoomsArchive>> Rooms_ListForCalendar(int calendarId, DateTime date, int userId)
        {
            return await Rooms_ListForCalendar(calendarId, date, 0, int.MaxValue, userId);
        }

        /// <summary>
        /// Room version of the per-archive dictionary. There is one entry per valid archive, keyed
        /// by StartDate; a fresh list is made per archive, and the first archive wins when two
        /// share a date.
        /// </summary>
        public static async Task<Dictionary<DateTime, IEnumerable<MO.TDArchive.TDS_RoomsArchive>>> Rooms_ListForCalendar(int calendarId, int userId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, userId);

            var result = new Dictionary<DateTime, IEnumerable<MO.TDArchive.TDS_RoomsArchive>>();
            using (var db = new DB.Primary.TDSContext(DB.Primary.TDSContext.ConnectionType.Primary, false, false))
            {
                var allValidArchives = await GetValidArchivesAll(calendarId, db);
                foreach (var archive in allValidArchives)
                {
                    var points = new List<MO.TDArchive.TDS_RoomsArchive>();
                    foreach (var item in db.Archive_Rooms.Where(p => p.Archive_TDID.Equals(archive.ID)).
                        OrderBy(p => p.ID).
                        ToArray())
                    {
                        points.Add(new MO.TDArchive.TDS_RoomsArchive(item));
                    }
                    if (!result.ContainsKey(archive.StartDate))
                    {
                        result.Add(archive.StartDate, points);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Loads up to 99999 rooms of the archive valid on the date, already sorted by Code. It
        /// then returns the first room whose Code equals code, or null when none matches or no
        /// archive applies.
        /// </summary>
        public static async Task<MO.TDArchive.TDS_RoomsArchive> Room_FromCode_FromCalendar(int calendarId, DateTime date, string code, int userId)
        {
            var points = await Rooms_ListForCalendar(calendarId, date, 0, 99999, userId);

            // Check the user has room access
            foreach (var item in points)
            {
                // Because of the break, only the first room in the list goes through the
                // room-access check. With an empty list, no room check runs and FirstOrDefault
                // returns null.
                await DataAccessSecurity.AccessToArchiveRooms(item.ID, userId);
                break;
            }

            return points.FirstOrDefault(g => g.Code.Equals(code));
        }

        /// <summary>
        /// Lists the timetable rows of the archive valid on the date whose RoomID equals roomId.
        /// Rooms_Single is awaited after the calendar check, so AccessToArchiveRooms also runs for
        /// roomId before the timetable query.
        /// </summary>
        public static async Task<IEnumerable<MO.TDArchive.TDS_TimetablesArchive>> Rooms_ClassListForCalendar(int calendarId, DateTime date, int roomId, int userId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, userId);
            var theRoomX = await Rooms_Single(roomId, userId);
            var tempoX = new List<MO.TDArchive.TDS_TimetablesArchive>();

            using (var db = new DB.Primary.TDSContext(DB.Primary.TDSContext.ConnectionType.Primary, false, false))
            {
                var theArchive = GetValidArchive(calendarId, db, date);

                if (theArchive != null)
                {
                    // The timetable rows of the archive held in the room.
                    foreach (var item in db.Archive_Timetables.Where(p => p.Archive_TDID.Equals(theArchive.ID) && p.RoomID == roomId).ToArray())
                    {
                        tempoX.Add(new MO.TDArchive.TDS_TimetablesArchive(item));
                    }
                }
            }

            // Sorted in memory by PeriodID, with ties broken by ID, so rows in the same period
            // come out in a fixed order.
            return tempoX.OrderBy(g => g.PeriodID).ThenBy(g => g.ID);
        }

        /// <summary>
        /// Finds the timetable row for a room code in the period whose Order equals
        /// timeframeOrderNo, within the archive valid on the date, and maps it to a RoomClass.
        /// </summary>
        public static async Task<MO.IOMapping.RoomClass> RoomClass_ForPeriodForCalendar(int calendarId, DateTime date, int timeframeOrderNo, string roomCode, int userId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, userId);
            var theResult = new MO.IOMapping.RoomClass();

            using (var db = new DB.Primary.TDSContext(DB.Primary.TDSContext.ConnectionType.Primary, false, false))
            {
                var theArchive = GetValidArchive(calendarId, db, date);

                if (theArchive != null)
                {
                    // The filter follows the Period and Room navigations inside the query. The
                    // projection pulls only the Period entity, the roll class code and GroupRowID,
                    // so the full timetable entity is never loaded.
                    foreach (var item in db.Archive_Timetables.Where(p =>
                        p.Archive_TDID.Equals(theArchive.ID)
                        && p.Period.Order == timeframeOrderNo
                        && p.Room.Code.Equals(roomCode)).Select(p => new { p.Period, RollClass = p.RollClass.Code, p.GroupRowID }).ToArray())
                    {
                        // Each match overwrites theResult, so with several matches the last row
                        // enumerated wins. With no match or no archive, the empty RoomClass
                        // created above is returned rather than null.
                        theResult = new MO.IOMapping.RoomClass()
                        {
                            RoomCode = roomCode,
                            PeriodCode = item.Period.Code,
                            DayNo = item.Period.DayNo,
                            RollClass = item.RollClass,
                            Block = item.GroupRowID,
                            Order = item.Period.Order
                        };
                    }
                }
            }

            return theResult;
        }

        /// <summary>
        /// Room unavailabilities are tied to an archive through their Room. The filter therefore
        /// goes through the Room navigation's Archive_TDID, and the ordering has no effect on the
        /// count.
        /// </summary>
        public static async Task<int> RoomUnavailables_Count(int tdArchiveId, int userId)
        {
            await DataAccessSecurity.CheckTDArchivesAccessAsync(tdArchiveId, userId);

            int temp = 0;
            using (var db = new DB.Primary.TDSContext(DB.Primary.TDSContext.ConnectionType.Primary, false, false))
            {
                temp = db.Archive_RoomUnavailables.Where(p => p.Room.Archive_TDID.Equals(tdArchiveId)).OrderBy(p => p.RoomID).ThenBy(p => p.PeriodID).Count();
            }

            return temp;
        }

        /// <summary>
        /// Paged in RoomID then PeriodID order, zero-based as elsewhere. For example, page 1 with
        /// pageSize 10 skips the first 10 rows.
        /// </summary>
        public static async Task<IEnumerable<MO.TDArchive.TDS_RoomUnavailablesArchive>> RoomUnavailables_List(int tdArchiveId, int page, int pageSize, int userId)
        {
            await DataAccessSecurity.CheckTDArchivesAccessAsync(tdArchiveId, userId);

            List<MO.TDArchive.TDS_RoomUnavailablesArchive> temp = new List<MO.TDArchive.TDS_RoomUnavailablesArchive>();
            using (var db = new DB.Primary.TDSContext(DB.Primary.TDSContext.ConnectionType.Primary, false, false))
            {
                foreach (var item in db.Archive_RoomUnavailables.Where(p => p.Room.Archive_TDID.Equals(tdArchiveId)).OrderBy(p => p.RoomID).ThenBy(p => p.PeriodID)
                    .Skip(page * pageSize).Take(pageSize))
                {
                    temp.Add(new MO.TDArchive.TDS_RoomUnavailablesArchive(item));
                }
            }

            return temp;
        }

        public static async Task<IEnumerable<MO.TDArchive.TDS_RoomUnavailablesArchive>> RoomUnavailables_ListForCalendar(int calendarId, DateTime date, int page, int pageSize, int userId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, userId);
            var theResult = new List<MO.TDArchive.TDS_RoomUnavailablesArchive>();
            using (var db = new DB.Primary.TDSContext(DB.Primary.TDSContext.ConnectionType.Primary, false, false))
            {
                var theArchive = GetValidArchive(calendarId, db, date);

                if (theArchive != null)
                {
                    // The page is enumerated directly from the query without ToArray, still inside
                    // the open context. It is returned in RoomID then PeriodID order with no
                    // further in-memory sort.
                    foreach (var item in db.Archive_RoomUnavailables.Where(p => p.Room.Archive_TDID.Equals(theArchive.ID)).OrderBy(p => p.RoomID).ThenBy(p => p.PeriodID)
                        .Skip(page * pageSize).Take(pageSize))
                    {
                        theResult.Add(new MO.TDArchive.TDS_RoomUnavailablesArchive(item));
                    }
                }
            }

            return theResult;
        }

        /// <summary>
        /// Count of student lessons in one archive. The ordering does not change the result.
        /// </summary>
        public static async Task<int> StudentLessons_Count(int tdArchiveId, int userId)
        {
            await DataAccessSecurity.CheckTDArchivesAccessAsync(tdArchiveId, userId);

            int temp = 0;
            using (var db = new DB.Primary.TDSContext(DB.Primary.TDSContext.ConnectionType.Primary, false, false))
            {
                temp = db.Archive_StudentLessons.Where(p => p.Archive_TDID.Equals(tdArchiveId)).OrderBy(p => p.ID).Count();
            }

            return temp;
        }

        /// <summary>
        /// Single student-lesson lookup by id, guarded by CheckStudentLessonsArchiveAccess. Returns
        /// null when the id is absent.
        /// </summary>
        public static async Task<MO.TDArchive.TDS_StudentLessonsArchive> StudentLessons_Single(int itemId, int userId)
        {
            await DataAccessSecurity.CheckStudentLessonsArchiveAccess(itemId, userId);

            MO.TDArchive.TDS_StudentLessonsArchive temp = null;
            using (var db = new DB.Primary.TDSContext(DB.Primary.TDSContext.ConnectionType.Primary, false, false))
            {
                foreach (Archive_StudentLesson item in db.Archive_StudentLessons.Where(p => p.ID.Equals(itemId)).OrderBy(p => p.ID).Take(1))
                {
                    temp = new MO.TDArchive.TDS_StudentLessonsArchive(item);
                }
            }

            return temp;
        }

        /// <summary>
        /// Paging applies only when both page and pageSize have values; page 1 with pageSize 50
        /// skips 50 rows and takes the next 50. If either value is null, every lesson of the
        /// archive is returned in ID order.
        /// </summary>
        public static async Task<IEnumerable<MO.TDArchive.TDS_StudentLessonsArchive>> StudentLessons_List(int tdArchiveId, int? page, int? pageSize, int userId)
        {
            await DataAccessSecurity.CheckTDArchivesAccessAsync(tdArchiveId, userId);

            List<MO.TDArchive.TDS_StudentLessonsArchive> temp = new List<MO.TDArchive.TDS_StudentLessonsArchive>();
            using (var db = new DB.Primary.TDSContext(DB.Primary.TDSContext.ConnectionType.Primary, false, false))
            {
                var query = db.Archive_StudentLessons.Where(p => p.Archive_TDID.Equals(tdArchiveId));

                if (page.HasValue && pageSize.HasValue)
                    query = query.OrderBy(d => d.ID)
                            .Skip(page.Value * pageSize.Value).Take(pageSize.Value);
                else
                    query = query.OrderBy(d => d.ID);

                foreach (var item in query)
                {
                    temp.Add(new MO.TDArchive.TDS_StudentLessonsArchive(item));
                }
            }
            return temp;
        }

        /// <summary>
        /// Pages the lessons of the archive valid for the calendar on the date, and returns an
        /// empty sequence when no archive applies.
        /// </summary>
        public static async Task<IEnumerable<MO.TDArchive.TDS_StudentLessonsArchive>> StudentLessons_ListForCalendar(int calendarId, DateTime date, int page, int pageSize, int userId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, userId);
            var theResult = new List<MO.TDArchive.TDS_StudentLessonsArchive>();

            using (var db = new DB.Primary.TDSContext(DB.Primary.TDSContext.ConnectionType.Primary, false, false))
            {
                var theArchive = GetValidArchive(calendarId, db, date);

                if (theArchive != null)
                {
                    foreach (var item in db.Archive_StudentLessons.Where(p => p.Archive_TDID.Equals(theArchive.ID)).OrderBy(p => p.ID)
                        .Skip(page * pageSize).Take(pageSize).ToArray())
                    {
                        theResult.Add(new MO.TDArchive.TDS_StudentLessonsArchive(item));
                    }
                }
            }

            // Sorting by Order is done in memory on the current page only.
            return theResult.OrderBy(g => g.Order);
        }
    }
}
