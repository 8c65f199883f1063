using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.Model;
using SelteRia.FileIO.ReaderWriters;
using DO = SelteRia.Business.DailyOrganiser;
using TDSCtx = SelteRia.DBData.Primary.TDSContext;
using TDSMdl = SelteRia.DBData.Primary.Model;
using DBG = SelteRia.DBData.Primary;
using IOModel = SelteRia.Model.IOMapping;
using Nito.AsyncEx;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.DataManagers
{
    // Data imports
    public abstract partial class DataFileManager<T, U> : TypedFileManager<T>
        where T : DataFile
        where U : DataFileReaderWriter
    {
        /// <summary>
        /// For each TeacherID the last archive in input order is kept, so importTeacherArchives
        /// must arrive with the latest entry last.
        /// </summary>
        protected async Task ProcessImportDailyTeachers(IEnumerable<IOModel.TeacherDetail> importData, 
            IEnumerable<IOModel.Daily_TeacherArchive> importTeacherArchives, int calendarId)
        {
            // Get the latest archive for each teacher to get the teacher name and simplified name
            var importTeachers = importTeacherArchives.GroupBy(a => a.TeacherID)
                                         .Select(b => b.Last())
                                         .ToList();

            using (var db = new TDSCtx(TDSCtx.ConnectionType.Primary, false, false))
            {
                // Get the existing daily details for the specified date and remove them
                var existingDailyTeachers = await db.DO_TeacherDetails.Where(a => a.CalendarID == calendarId).ToArrayAsync();
                // Removals and additions are committed by the single save at the end, so a failure
                // leaves the day's existing details in place.
                if (existingDailyTeachers.Any()) db.DO_TeacherDetails.RemoveRange(existingDailyTeachers);

                // Add the imported daily details for the specified date
                var importDailyTeachers = IOModel.TeacherDetail.Map(importData.OrderBy(x => x.Code).ToList(), 
                                                    importTeachers, DataContainer.SchoolID, calendarId, UserContext);

                // If there are some imported teachers...
                if (importDailyTeachers.Any())
                {
                    // Add the new people
                    db.SchoolPeople.AddRange(importDailyTeachers.Where(p => p.Teacher.TeacherID == 0)
                                                .SelectMany(q => q.Teacher.Person.SchoolPeople));
                    // Add the daily details
                    db.DO_TeacherDetails.AddRange(importDailyTeachers.Where(a => a.Id == 0));
                }

                await db.SaveChangesAsync();
            }
        }

        // Update teacher uncounted summary separately due to long runtime
        protected async Task ProcessImportTeacherUncounted(int calendarId)
        {
            // Refresh the uncounted teacher data
            using (var db = new TDSCtx(TDSCtx.ConnectionType.Primary, false, false))
            {
                // The stored procedure can run for minutes, so the timeout is raised to 300
                // seconds for this context only; a negative result is treated as failure and stops
                // the import.
                db.Database.SetCommandTimeout(300);

                var result = await db.StoredProcedures.DO_UpdateTeacherUncounted(calendarId);                
                if (result < 0)
                    throw new Exception("There was a problem inserting teacher uncounted data");
            }
        }
        
        protected async Task ProcessImportUnsupervisedClasses(IEnumerable<IOModel.UnsupervisedClass> importData,
            int calendarId)
        {
            using (var db = new TDSCtx(TDSCtx.ConnectionType.Primary, false, false))
            {
                // Delete existing unsupervised classes
                var existing = await db.DO_UnsupervisedClasses.Where(a => a.CalendarID == calendarId).ToArrayAsync();
                if (existing.Any()) db.DO_UnsupervisedClasses.RemoveRange(existing);
                // The delete is saved before the new classes are added, because
                // AddUnsupervisedClasses works outside this context and must not see the old rows.
                await db.SaveChangesAsync();
                
                // Import
                var data = importData.Select(a => new Model.Daily.UnsupervisedClass()
                    { CalendarID = calendarId, ClassCode = a.ClassCode, RollClassCode = a.RollClassCode, Order = a.Order.GetValueOrDefault() }).ToArray();

                // A missing Order becomes 0 through GetValueOrDefault.
                await SelteRia.Business.DailyOrganiser.UnsupervisedClassData.AddUnsupervisedClasses(calendarId, data, DataContainer.SchoolID, null, null, UserContext, false);
            }
        }


        /// <summary>
        /// Replaces the room replacements on the imported dates. Each replacement hangs on a room
        /// availability of the calendar, so the replacements of availabilities on those dates are
        /// removed and the file's replacements, mapped onto the calendar's availabilities, added.
        /// The form on temp-table procedures is in DataFileManager.LessonChangeImport.Foreign.cs.
        /// </summary>
        protected async Task ProcessImportRoomReplacements(IEnumerable<IOModel.Daily_Date> importDates, int calendarId)
        {
            var dates = importDates.Select(a => DateTime.FromOADate(a.Date).Date).ToArray();
            using (var db = new TDSCtx(TDSCtx.ConnectionType.Primary, false, false))
            {
                var availabilities = await db.DO_RoomAvailabilities.Where(a => a.CalendarID == calendarId).ToListAsync();
                var availabilityIds = availabilities.Where(a => dates.Contains(a.Date.Date)).Select(a => a.Id).ToArray();
                db.DO_RoomReplacements.RemoveRange(db.DO_RoomReplacements.Where(a => availabilityIds.Contains(a.RoomAvailabilityID)));
                db.DO_RoomReplacements.AddRange(IOModel.RoomReplacement.Map(importDates, availabilities, calendarId, UserContext));
                await db.SaveChangesAsync();
            }
        }


        /// <summary>
        /// Existing changes for the calendar day are removed and new ones added in the same save,
        /// so the replacement is committed as one unit.
        /// </summary>
        protected async Task ProcessImportAttendanceChanges(IEnumerable<IOModel.Daily_Date> importDates, int calendarId) 
        {
            using (var db = new TDSCtx(TDSCtx.ConnectionType.Primary, false, false))
            {
                // Delete existing attendance changes

                // This is faster than doing the removal entirely separtely
                var existing = db.DO_StudentAttendanceChanges.Where(p => p.CalendarID.Equals(calendarId)).ToList();
                db.DO_StudentAttendanceChanges.RemoveRange(existing.Select(p => p));

                // Import new attendance changes
                db.DO_StudentAttendanceChanges.AddRange(IOModel.AttendanceChange.Map(importDates, calendarId, UserContext));

                await db.SaveChangesAsync();
            }
        }
        /// <summary>
        /// Replaces the calendar's lesson cancellations on the imported dates with the file's,
        /// cancellation reasons resolved through cancelReasonIdLookup; rows an activity made stay
        /// (the activity stages own them). The form on temp-table
        /// procedures is in DataFileManager.LessonChangeImport.Foreign.cs.
        /// </summary>
        protected async Task ProcessImportLessonCancellations(IEnumerable<IOModel.Daily_Date> importDates,
            IDictionary<Guid, int> cancelReasonIdLookup, int calendarId)
        {
            var dates = importDates.Select(a => DateTime.FromOADate(a.Date).Date).ToArray();
            var imported = await IOModel.LessonCancellation.Map(importDates, new Dictionary<Guid, int>(cancelReasonIdLookup), calendarId, UserContext);
            using (var db = new TDSCtx(TDSCtx.ConnectionType.Primary, false, false))
            {
                db.DO_LessonCancellations.RemoveRange(db.DO_LessonCancellations.Where(a => a.CalendarID == calendarId && dates.Contains(a.Date.Date) && a.CalendarActivityTimeframeID == null));
                db.DO_LessonCancellations.AddRange(imported);
                await db.SaveChangesAsync();
            }
        }
    }
}
