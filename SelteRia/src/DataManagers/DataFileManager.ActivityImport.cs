/*
 * Brings the stored activities of one calendar in line with a set of imported calendar activities,
 * inside the DataFileManager partial class. The import is matched to the calendar's stored rows by
 * activity key. Matched rows are overwritten, unmatched imports are added, and stored rows left
 * without a counterpart are removed. All of these changes are saved together at the end.
 */
using EFCore.BulkExtensions;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;

using SelteRia.FileIO.ReaderWriters;

using SelteRia.Model.IOMapping;


using ZenvaFen;
using ZenvaFen.Extensions;

namespace SelteRia.DataManagers
{
    /// <summary>
    /// Base class for managing "data files".  These include imports and exports
    /// </summary>
    public abstract partial class DataFileManager<T, U> : TypedFileManager<T> where T : Model.DataFile where U : DataFileReaderWriter
    {

        /// <summary>
        /// The three lookups turn the import's Guid reason IDs into database integer IDs;
        /// calendarId limits both the rows read and the rows written.
        /// </summary>
        protected async Task ProcessImportActivities(IEnumerable<CalendarActivity> importData, Dictionary<Guid, int> absenceReasonIdLookup, Dictionary<Guid, int> cancelReasonIdLookup, Dictionary<Guid, int> availabilityReasonIdLookup, int calendarId)
        {
            // The import is copied to a list because it is enumerated several times below, by the
            // grouping, the join and the removal join.
            var itemList = new List<CalendarActivity>(importData);
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {

                // All of this calendar's rows are loaded into memory once, so every later join
                // runs in memory against these same instances.
                var existing = db.DO_CalendarActivities.Where(p => p.CalendarID.Equals(calendarId)).ToList();

                // This numbers activities 1, 2, 3 and so on within each ActivityType, keeping
                // import order. For example, imports A(type 1), B(type 2), C(type 1) get orders
                // A=1, B=1, C=2.
                var updatedImportActivities = itemList.GroupBy(l => l.ActivityType).SelectMany(g => g.Select((x, i) => new { ActivityType = x.ActivityType, CalendarActivityID = x.CalendarActivityID, Order = i + 1 })).ToList();

                // This is a left join: stored rows sharing a key are reduced to the first one, and
                // Existing is null when the import has no stored row, meaning it is new.
                var diffQuery = from p in itemList.Join(updatedImportActivities, p => p.CalendarActivityID, k => k.CalendarActivityID, (p, k) => new { p, k })

                                join q in existing.GroupBy(r => r.CalendarActivityKey ).Select(r => r.First() ) on new { CalendarActivityID = (Guid?)p.p.CalendarActivityID } equals new { CalendarActivityID = q.CalendarActivityKey } into q2
                                from q in q2.DefaultIfEmpty()
                                select new { Import = p.p, Existing = q, p.k.Order };



                // diffQuery is deferred and runs again for each use, but it yields the same
                // instances each time because existing is a materialised list.
                foreach (var item in diffQuery.Where(p => p.Existing != null))
                {
                    item.Existing.ActivityType = item.Import.ActivityType;
                    item.Existing.Available = item.Import.Available;
                    item.Existing.CancelComposites = item.Import.CancelComposites;
                    item.Existing.CancelLessons = item.Import.CancelLessons;

                    item.Existing.CancelMRCGs = item.Import.CancelMRCGs ?? null;
                    item.Existing.Code = item.Import.Code;

                    // The indexers throw KeyNotFoundException when a reason Guid is missing from
                    // its lookup, whereas the insert path below stores null in that case.
                    item.Existing.LessonCancellationReasonID = item.Import.LessonCancelReasonID.HasValue ? cancelReasonIdLookup[item.Import.LessonCancelReasonID.Value] : null;
                    item.Existing.RoomAvailabilityReasonID = item.Import.RoomAvailabilityReasonID.HasValue ? availabilityReasonIdLookup[item.Import.RoomAvailabilityReasonID.Value] : null;
                    item.Existing.TeacherAbsenceReasonID = item.Import.AbsenceReasonID.HasValue ? absenceReasonIdLookup[item.Import.AbsenceReasonID.Value] : null;
                    item.Existing.Name = item.Import.Name ?? "";

                    item.Existing.Note = item.Import.Note ?? "";

                    item.Existing.Order = item.Order;
                    // The room count becomes a flag: a value above zero gives true, while zero, a
                    // negative number or null gives false.
                    item.Existing.RoomsNeeded = item.Import.RoomsNeeded.HasValue ? (item.Import.RoomsNeeded.Value > 0) : false;
                    item.Existing.RoomsUnavailable = item.Import.RoomsUnavailable ?? false;
                    item.Existing.TeachersAbsent = item.Import.TeachersAbsent ?? false;
                    item.Existing.CalendarActivityKey = item.Import.CalendarActivityID;
                }
                // New rows get missing reasons as null. A room activity with no room availability
                // reason falls back to its AbsenceReasonID, looked up in the availability table.
                // Created and edited fields are stamped with the current time and UserContext.
                db.DO_CalendarActivities.AddRange(diffQuery.Where(p => p.Existing == null).Select(p => new DO_CalendarActivity() { ActivityType = p.Import.ActivityType, Available = p.Import.Available, CancelComposites = p.Import.CancelComposites, CancelLessons = p.Import.CancelLessons, CancelMRCGs = p.Import.CancelMRCGs != null ? !p.Import.CancelMRCGs : null, Code = p.Import.Code, LessonCancellationReasonID = p.Import.LessonCancelReasonID.HasValue && cancelReasonIdLookup.ContainsKey(p.Import.LessonCancelReasonID.Value) ? cancelReasonIdLookup[p.Import.LessonCancelReasonID.Value] : null, RoomAvailabilityReasonID = p.Import.RoomAvailabilityReasonID.HasValue && availabilityReasonIdLookup.ContainsKey(p.Import.RoomAvailabilityReasonID.Value) ? availabilityReasonIdLookup[p.Import.RoomAvailabilityReasonID.Value] : (p.Import.ActivityType == (int)Base.Utils.CalendarActvityType.RoomActivity ? (p.Import.AbsenceReasonID.HasValue && availabilityReasonIdLookup.ContainsKey(p.Import.AbsenceReasonID.Value) ? availabilityReasonIdLookup[p.Import.AbsenceReasonID.Value] : null) : null), TeacherAbsenceReasonID = p.Import.AbsenceReasonID.HasValue && absenceReasonIdLookup.ContainsKey(p.Import.AbsenceReasonID.Value) ? absenceReasonIdLookup[p.Import.AbsenceReasonID.Value] : null, Name = p.Import.Name ?? "", Note = p.Import.Note ?? "", Order = p.Order, RoomsNeeded = p.Import.RoomsNeeded.HasValue ? (p.Import.RoomsNeeded.Value > 0) : false, RoomsUnavailable = p.Import.RoomsUnavailable ?? false, TeachersAbsent = p.Import.TeachersAbsent ?? false, CalendarActivityKey = p.Import.CalendarActivityID, CalendarID = calendarId, CreatedOn = ZenvaFen.DatesAndTimes.Now, CreatedBy = UserContext, EditedOn = ZenvaFen.DatesAndTimes.Now, EditedBy = UserContext, }));
                // This deletes stored rows whose key is absent from the import, and also duplicate
                // rows sharing a key other than the first one, which was the only one matched and
                // updated.
                db.DO_CalendarActivities.RemoveRange(from p in existing
                                                     join r in itemList on p.CalendarActivityKey equals (Guid?)r.CalendarActivityID into q2
                                                     from q in q2.DefaultIfEmpty()
                                                     where q == null || !diffQuery.Where(r => r.Existing != null).Select(r => r.Existing).Contains(p)
                                                     select p);

                // Updates, inserts and deletes are saved together in one call; nothing reaches the
                // database before this point.
                await db.SaveChangesAsync();


            }
        }

    }
    
}
