/*
 * Reconciles a calendar's non-additional teacher assignments on activity days with an imported
 * list, all inside one database context. Existing rows are loaded into memory and matched to
 * import rows by activity day key and teacher code. Matches get their order updated, unmatched
 * import rows are added, and stored rows with no import counterpart are removed. A single save at
 * the end applies all changes together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using SelteRia.FileIO.ReaderWriters;
using SelteRia.Model;
using SelteRia.Model.IOMapping;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.DataManagers
{
    /// <summary>
    /// Class that handles data file management.
    /// </summary>
    public abstract partial class DataFileManager<T, U> : TypedFileManager<T>
        where T : DataFile
        where U : DataFileReaderWriter
    {
        /// <summary>
        /// importData is copied before use. userName is stamped as AddedBy on each new row.
        /// </summary>
        public virtual async Task SaveCalendarActivityTeacherAsync(int calendarId, List<CalendarActivityTeacher> importData, string userName)
        {
            var importList = new List<CalendarActivityTeacher>(importData);
            using (var context = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                // Teachers for the calendar come from either emergency-teacher or teacher-detail
                // links that are not recycled. Only import rows whose code matches one of these
                // teachers are added or updated.
                var diffQuery = (from p in context.Teachers
                                 join q in context.DO_EmergencyTeachers on p.TeacherID equals q.TeacherID
                                 where
                                 q.CalendarID == calendarId &&
                                 q.RecycledOn == null
                                 orderby p.Order
                                 select p).Union(
                                    (from p in context.Teachers
                                     join q in context.DO_TeacherDetails on p.TeacherID equals q.TeacherID
                                     where
                                     q.CalendarID == calendarId &&
                                     q.RecycledOn == null
                                     orderby p.Order
                                     select p)
                                 ).ToList();

                // Maps each activity day's key to its database Id for this calendar. It is used to
                // resolve foreign keys for new rows.
                var activityLookup = context.DO_CalendarActivityDays.Where(p => p.CalendarActivity.CalendarID == calendarId)
                                    .ToDictionary(a => a.CalendarActivityDayKey, b => b.Id);

                // These are the stored rows to reconcile. Rows flagged Additional are never
                // loaded, so they are neither updated nor removed.
                var dup = context.DO_CalendarActivityTeachers.Where(p => p.CalendarActivityDay.CalendarActivity.CalendarID == calendarId && p.Additional == false).ToList();

                // Import rows with blank codes are dropped, and duplicates per teacher and day
                // collapse to the first. For example, T1 on day A with orders 3 and 5 becomes one
                // row with order 3. Each result is left-joined to stored rows, so q is null when
                // there is no stored counterpart.
                var diffQuery2 =
                    (from p in (from a in importList join b in diffQuery on a.TeacherCode equals b.Code where a.TeacherCode != null && a.TeacherCode.Trim().Length > 0 select new { a, b })
                     group p.a by new { p.a.TeacherCode, p.a.CalendarActivityDayID } into g select new CalendarActivityTeacher { TeacherCode = g.Key.TeacherCode, CalendarActivityDayID = g.Key.CalendarActivityDayID, Order = g.First().Order, Additional = g.First().Additional })
                    .GroupJoin(dup, p => new { CalendarActivityDayID = (Guid?)p.CalendarActivityDayID, TeacherCode = p.TeacherCode }, q => new { CalendarActivityDayID = q.CalendarActivityDay.CalendarActivityDayKey, TeacherCode = q.TeacherCode }, (p, q2) => new { p, q2 })
                    .SelectMany(a => a.q2.DefaultIfEmpty(), (a, q) => new { a, q });

                // A stored row that matches takes the imported order.
                foreach (var existing in diffQuery2.Where(p => p.q != null))
                {
                    existing.q.Order = existing.a.p.Order;
                }

                // The activityLookup indexer throws if an import row's day key does not belong to
                // this calendar. Only a true Additional value is stored as true.
                context.DO_CalendarActivityTeachers.AddRange(
                    diffQuery2.Where(p => p.q == null).Select(p => new DO_CalendarActivityTeacher
                    {
                        TeacherCode = p.a.p.TeacherCode,
                        AddedBy = userName,
                        AddedOn = DateTime.Now,
                        CalendarActivityDayID = activityLookup[p.a.p.CalendarActivityDayID],
                        Additional = p.a.p.Additional == true,
                        Order = p.a.p.Order
                    })
                );

                // Removal matches against the full importList rather than the filtered rows. A
                // stored row therefore survives if any import row shares its day and code, even
                // one whose teacher code is unknown.
                context.DO_CalendarActivityTeachers.RemoveRange(
                    dup
                    .GroupJoin(importList, p => new { CalendarActivityDayID = p.CalendarActivityDay.CalendarActivityDayKey, TeacherCode = p.TeacherCode }, q => new { CalendarActivityDayID = (Guid?)q.CalendarActivityDayID, TeacherCode = q.TeacherCode },
                        (p, q2) => new { p, q2 })
                    .SelectMany(a => a.q2.DefaultIfEmpty(), (a, q) => new { a, q }).Where(a => a.q == null).Select(i => i.a.p));

                // The updates, inserts and deletes tracked above are applied together in this one
                // call.
                await context.SaveChangesAsync();
            }
        }
    }
}
