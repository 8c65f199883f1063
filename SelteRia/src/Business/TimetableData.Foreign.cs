/*
 * Counts and pages through a school's rooms that are not allocated to a timetable. Both methods
 * run the school access check before touching the database, then open their own TDSContext. Each
 * builds the same join of room layouts through timetabled lessons to lesson periods and uses it as
 * a negated Any in the room filter. The recycled flag is applied the same way in both, so a count
 * and its pages agree on which rooms qualify.
 */
using static SelteRia.Business.ImportExport;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Query;
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Logging;
using SelteRia.Model;
using SelteRia.Model.IOMapping;
using SelteRia.Model.TDArchive;
using ZenvaFen;
using Faculty = SelteRia.DBData.Primary.Model.Faculty;
using Room = SelteRia.DBData.Primary.Model.Room;

namespace SelteRia.Business
{
    public partial class TimetableData
    {
        /// <summary>
        /// Returns how many rooms pass the school, allocation and recycled filters. The count is
        /// taken after Distinct.
        /// </summary>
        public static async Task<int> GetUnallocatedRoomCount(int schoolId, bool notRecycled, int requestorId)
        {
            // The access check comes first, so no query runs for a requestor who fails it.
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            int rooms = 0;

            using (TDSContext db = new TDSContext())
            {
                var allRlQuery = from p in db.RoomLayouts
                                 join p2 in db.TimetabledLessons on p.ID equals p2.RoomLayoutID
                                 join p3 in db.LessonPeriods on p2.ID equals p3.TTLessonID
                                 where p.SchoolID == p.SchoolID
                                 select p;

                // RecycledOn.HasValue != notRecycled picks one side of the bin. With notRecycled
                // true, only rooms with no RecycledOn are kept. With false, only recycled rooms
                // are kept.
                rooms = await db.Rooms.Where(p => p.SchoolID.Equals(schoolId) && !allRlQuery.Any() && p.RecycledOn.HasValue != notRecycled).Distinct().CountAsync();
            }

            return rooms;
        }

        /// <summary>
        /// Returns one page of the same rooms that GetUnallocatedRoomCount counts, wrapped as
        /// TDS_Room models.
        /// </summary>
        public static async Task<IEnumerable<TDS_Room>> GetUnallocatedRoomListPaged(int schoolId, bool notRecycled, int pageIndex, int pageSize, int requestorId)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            List<TDS_Room> rooms = new List<TDS_Room>();

            using (TDSContext db = new TDSContext())
            {
                var allRlQuery = from p in db.RoomLayouts
                                 join p2 in db.TimetabledLessons on p.ID equals p2.RoomLayoutID
                                 join p3 in db.LessonPeriods on p2.ID equals p3.TTLessonID
                                 where p.SchoolID == p.SchoolID
                                 select p;

                // pageIndex is zero-based. For example, pageIndex 2 with pageSize 20 skips 40 rows
                // and returns rows 41 to 60. A page past the end yields an empty list.
                Room[] roomsData = await db.Rooms.Where(p => p.SchoolID.Equals(schoolId) && !allRlQuery.Any() && p.RecycledOn.HasValue != notRecycled)
                                                 .Skip(pageIndex * pageSize).Take(pageSize).ToArrayAsync();
                    
                if (roomsData != null)
                {
                    // Each database Room is converted by the TDS_Room constructor, in the order
                    // returned by the query.
                    rooms.AddRange(from p in roomsData
                                   select new TDS_Room(p));
                }
            }

            return rooms;
        }
    }
}
