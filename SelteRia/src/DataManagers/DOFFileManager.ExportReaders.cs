/*
 * Reads the rows that belong to one calendar from the Primary database through TDSContext, one
 * table per method. Every method opens its own context, filters by CalendarID, loads the matches
 * into an array and disposes the context before returning, so calls share no state and can run in
 * any order. Two methods pair the stored cancellation and room-availability reasons with incoming
 * import rows by Code and key them by the import's ID. GetActivities and GetEmergencyTeachers also
 * give a new Guid key to any row that lacks one and save it before returning.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.FileIO.ReaderWriters;
using SelteRia.Configuration;
using SelteRia.Model.IOMapping;
using SelteRia.Logging;
using System.Text.Json.Nodes;
using Microsoft.EntityFrameworkCore;
using SelteRia.Model;
using Teacher = SelteRia.DBData.Primary.Model.Teacher;

namespace SelteRia.DataManagers
{
    public partial class DOFFileManager : DataFileManager<Model.DOF, DOFFileReaderWriter>
    {
        /// <summary>
        /// Left-joins the calendar's stored cancellation reasons to importData on Code. A stored
        /// reason with a matching import row is keyed by that row's CancellationReasonID, and one
        /// without a match gets a fresh Guid. Import rows with no stored counterpart are dropped.
        /// For example, stored codes A and B with one import row (A, X) give { X: A, newGuid: B }.
        /// A code that appears on two import rows yields the stored reason twice, under two keys.
        /// </summary>
        public async Task<Dictionary<Guid, DBData.Primary.Model.DO_CancellationReason>> GetCancelReasons(int calendarId, IEnumerable<CancelReason> importData)
        {
            DBData.Primary.Model.DO_CancellationReason[] reasons = Array.Empty<DBData.Primary.Model.DO_CancellationReason>();

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                reasons = await db.DO_CancellationReasons
                    .Where(p => p.CalendarID == calendarId)
                    .ToArrayAsync();
            }

            var query = from p in reasons
                        join q in importData on p.Code equals q.Code into r
                        from q in r.DefaultIfEmpty()
                        select new
                        {
                            // DefaultIfEmpty yields null for an unmatched stored reason, which is
                            // what selects the random key here.
                            key = q == null ? Guid.NewGuid() : q.CancellationReasonID,
                            CancelReason = p
                        };

            // ToDictionary throws ArgumentException if two pairs end up with the same key, such as
            // two stored reasons that share one code matching the same import row.
            return query.ToDictionary(k => k.key, v => v.CancelReason);
        }

        /// <summary>
        /// Works the same way as GetCancelReasons: rows are joined on Code and keyed by
        /// RoomAvailabilityReasonID, or by a fresh Guid when no import row matches.
        /// </summary>
        public async Task<Dictionary<Guid, DBData.Primary.Model.DO_RoomAvailabilityReason>> GetAvailabilityReasons(int calendarId, IEnumerable<RoomAvailabilityReason> importData)
        {
            DBData.Primary.Model.DO_RoomAvailabilityReason[] reasons = Array.Empty<DBData.Primary.Model.DO_RoomAvailabilityReason>();

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                reasons = await db.DO_RoomAvailabilityReasons
                    .Where(p => p.CalendarID == calendarId)
                    .ToArrayAsync();
            }

            var query = from p in reasons
                        join q in importData on p.Code equals q.Code into r
                        from q in r.DefaultIfEmpty()
                        select new
                        {
                            key = q == null ? Guid.NewGuid() : q.RoomAvailabilityReasonID,
                            AvailabilityReason = p
                        };

            return query.ToDictionary(k => k.key, v => v.AvailabilityReason);
        }

        /// <summary>
        /// Returns the calendar's bulletin messages in database order. The result is empty when
        /// none exist.
        /// </summary>
        public async Task<IEnumerable<DBData.Primary.Model.DO_BulletinMessage>> GetBulletins(int calendarId)
        {
            DBData.Primary.Model.DO_BulletinMessage[] existing = Array.Empty<DBData.Primary.Model.DO_BulletinMessage>();
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                existing = await db.DO_BulletinMessages
                    .Where(p => p.CalendarID.Equals(calendarId))
                    .ToArrayAsync();
            }
            return existing;
        }

        /// <summary>
        /// Returns the calendar's activities after making sure each one carries a
        /// CalendarActivityKey.
        /// </summary>
        public async Task<IEnumerable<DBData.Primary.Model.DO_CalendarActivity>> GetActivities(int calendarId)
        {
            DBData.Primary.Model.DO_CalendarActivity[] result = Array.Empty<DBData.Primary.Model.DO_CalendarActivity>();

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
				result = await db.DO_CalendarActivities
					.Where(p => p.CalendarID.Equals(calendarId))
					.ToArrayAsync();

				// Rows without a key get a new Guid, so every returned activity can be referenced
				// by key.
				foreach (var item in result)
                    if (!item.CalendarActivityKey.HasValue)
                        item.CalendarActivityKey = Guid.NewGuid();

				// Saving here writes the generated keys back, so later reads return the same Guid
				// and do not generate another one.
				await db.SaveChangesAsync();
            }

            return result;
        }


        /// <summary>
        /// Returns every activity-day row for the calendar, without further filtering or ordering.
        /// </summary>
        public async Task<IEnumerable<DBData.Primary.Model.DO_CalendarActivityDay>> GetActivityDays(int calendarId)
        {
            DBData.Primary.Model.DO_CalendarActivityDay[] result = Array.Empty<DBData.Primary.Model.DO_CalendarActivityDay>();

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                result = await db.DO_CalendarActivityDays
                    .Where(p => p.CalendarID.Equals(calendarId))
                    .ToArrayAsync();
            }

            return result;
        }

        /// <summary>
        /// Filters on ActivityTypeID as well as calendar. The value is 4 when isYardDuty is true
        /// and 3 otherwise, so one call never mixes the two kinds of timeframe.
        /// </summary>
        public async Task<IEnumerable<DBData.Primary.Model.DO_CalendarActivityTimeframe>> GetActivityPeriods(int calendarId, bool isYardDuty)
        {
            DBData.Primary.Model.DO_CalendarActivityTimeframe[] result = Array.Empty<DBData.Primary.Model.DO_CalendarActivityTimeframe>();

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                result = await db.DO_CalendarActivityTimeframes
                    .Where(p => p.ActivityTypeID == (isYardDuty ? 4 : 3))
                    .Where(p => p.CalendarID.Equals(calendarId))
                    .ToArrayAsync();
            }

            return result;
        }

        /// <summary>
        /// Returns the calendar's activity roll-class rows unfiltered.
        /// </summary>
        public async Task<IEnumerable<DBData.Primary.Model.DO_CalendarActivityRollClass>> GetActivityRollClasses(int calendarId)
        {
            DBData.Primary.Model.DO_CalendarActivityRollClass[] result = Array.Empty<DBData.Primary.Model.DO_CalendarActivityRollClass>();

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                result = await db.DO_CalendarActivityRollClasses
                    .Where(p => p.CalendarID.Equals(calendarId))
                    .ToArrayAsync();
            }

            return result;
        }

        /// <summary>
        /// Returns the calendar's activity room rows unfiltered.
        /// </summary>
        public async Task<IEnumerable<DBData.Primary.Model.DO_CalendarActivityRoom>> GetActivityRooms(int calendarId)
        {
            DBData.Primary.Model.DO_CalendarActivityRoom[] result = { };

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                result = await db.DO_CalendarActivityRooms
                    .Where(p => p.CalendarID.Equals(calendarId))
                    .ToArrayAsync();
            }

            return result;
        }

        /// <summary>
        /// Returns the calendar's activity teacher rows unfiltered.
        /// </summary>
        public async Task<IEnumerable<DBData.Primary.Model.DO_CalendarActivityTeacher>> GetActivityTeachers(int calendarId)
        {
            DBData.Primary.Model.DO_CalendarActivityTeacher[] result = Array.Empty<DBData.Primary.Model.DO_CalendarActivityTeacher>();

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                result = await db.DO_CalendarActivityTeachers
                    .Where(p => p.CalendarID.Equals(calendarId))
                    .ToArrayAsync();
            }

            return result;
        }

        /// <summary>
        /// Returns the calendar's activity teacher-to-room link rows unfiltered.
        /// </summary>
        public async Task<IEnumerable<DBData.Primary.Model.DO_CalendarActivityTeacherRoomLink>> GetActivityTeacherLinks(int calendarId)
        {
            DBData.Primary.Model.DO_CalendarActivityTeacherRoomLink[] result = Array.Empty<DBData.Primary.Model.DO_CalendarActivityTeacherRoomLink>();

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                result = await db.DO_CalendarActivityTeacherRoomLinks
                    .Where(p => p.CalendarID.Equals(calendarId))
                    .ToArrayAsync();
            }

            return result;
        }

        /// <summary>
        /// Returns the calendar's activity student rows unfiltered.
        /// </summary>
        public async Task<IEnumerable<DBData.Primary.Model.DO_CalendarActivityStudent>> GetActivityStudents(int calendarId)
        {
            DBData.Primary.Model.DO_CalendarActivityStudent[] result = Array.Empty<DBData.Primary.Model.DO_CalendarActivityStudent>();

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                result = await db.DO_CalendarActivityStudents
                    .Where(p => p.CalendarID.Equals(calendarId))
                    .ToArrayAsync();
            }

            return result;
        }

        /// <summary>
        /// Reads the calendar's DO_CalendarDayEdits rows.
        /// </summary>
        public async Task<IEnumerable<DBData.Primary.Model.DO_CalendarDayEdit>> GetCycleDates(int calendarId)
        {
            DBData.Primary.Model.DO_CalendarDayEdit[] result = Array.Empty<DBData.Primary.Model.DO_CalendarDayEdit>();

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                result = await db.DO_CalendarDayEdits
                    .Where(p => p.CalendarID.Equals(calendarId))
                    .ToArrayAsync();
            }

            return result;
        }

        /// <summary>
        /// Reads the calendar's DO_ReminderMessages rows.
        /// </summary>
        public async Task<IEnumerable<DBData.Primary.Model.DO_ReminderMessage>> GetNotices(int calendarId)
        {
            DBData.Primary.Model.DO_ReminderMessage[] result = Array.Empty<DBData.Primary.Model.DO_ReminderMessage>();

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                result = await db.DO_ReminderMessages
                    .Where(p => p.CalendarID.Equals(calendarId))
                    .ToArrayAsync();
            }
            return result;
        }

        /// <summary>
        /// Returns the calendar's emergency teachers, leaving out rows with a RecycledOn value and
        /// sorting by Order.
        /// </summary>
        public async Task<IEnumerable<DBData.Primary.Model.DO_EmergencyTeacher>> GetEmergencyTeachers(int calendarId)
        {
            DBData.Primary.Model.DO_EmergencyTeacher[] result = Array.Empty<DBData.Primary.Model.DO_EmergencyTeacher>();

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                result = await db.DO_EmergencyTeachers
                    .Where(p => p.CalendarID == calendarId && !p.RecycledOn.HasValue)
                    .OrderBy(p => p.Order)
                    .ToArrayAsync();

                // A key counts as missing when it is null or Guid.Empty, and such a row gets a new
                // Guid. SaveChangesAsync then stores the new keys, so the same rows keep them on
                // the next call.
                foreach (var tr in result)
                    if (!tr.EmergencyTeacherKey.HasValue || tr.EmergencyTeacherKey == Guid.Empty)
                        tr.EmergencyTeacherKey = Guid.NewGuid();

                await db.SaveChangesAsync();
            }

            return result;
        }

        /// <summary>
        /// Returns all teachers of the calendar sorted by Name, whatever their Status. This differs
        /// from GetEmergencyTeachersLookup, which keeps only active ones.
        /// </summary>
        public async Task<IEnumerable<Teacher>> GetTeachers(int calendarId)
        {
            Teacher[] result;
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                result = await db.Teachers
                       .Where(p => p.CalendarID == calendarId)
                       .OrderBy(p => p.Name)
                       .ToArrayAsync();
            }

            return result;
        }

        /// <summary>
        /// Keeps only teachers whose Status is true, sorted by Name, and maps each to a
        /// TDS_Teacher.
        /// </summary>
        public async Task<IEnumerable<TDS_Teacher>> GetEmergencyTeachersLookup(int calendarId)
        {
            Teacher[] result;
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                result= await db.Teachers
                       .Where(p => p.CalendarID == calendarId)
                       .Where(p => p.Status == true)
                       .OrderBy(p => p.Name)
                       .ToArrayAsync();
            }

            // The Select is deferred, so each enumeration of the returned sequence builds new
            // TDS_Teacher objects from the loaded array. Only the six listed fields are copied.
            return result
           .Select(p => new TDS_Teacher { IsYardDutyOnly = p.IsYardDutyOnly, TeacherID = p.TeacherID, Name = p.Name, ImportTeacherID = p.ImportTeacherID, Status = p.Status, IsEmergencyTeacher = p.IsEmergencyTeacher });
        }

        /// <summary>
        /// Returns the calendar's DO_DOSettings rows without picking a single row.
        /// </summary>
        public async Task<IEnumerable<DBData.Primary.Model.DO_DOSetting>> GetSettings(int calendarId)
        {
            DBData.Primary.Model.DO_DOSetting[] result = Array.Empty<DBData.Primary.Model.DO_DOSetting>();

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                result = await db.DO_DOSettings
                    .Where(p => p.CalendarID.Equals(calendarId))
                    .ToArrayAsync();
            }
            return result;
        }

        /// <summary>
        /// Returns the calendar's unsupervised-class rows unfiltered.
        /// </summary>
        public async Task<IEnumerable<DBData.Primary.Model.DO_UnsupervisedClass>> GetUnsupervisedClasses(int calendarId)
        {
            DBData.Primary.Model.DO_UnsupervisedClass[] result = Array.Empty<DBData.Primary.Model.DO_UnsupervisedClass>();

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                result = await db.DO_UnsupervisedClasses
                    .Where(p => p.CalendarID.Equals(calendarId))
                    .ToArrayAsync();
            }
            return result;
        }
    }
}
