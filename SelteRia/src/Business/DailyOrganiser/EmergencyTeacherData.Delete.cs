/*
 * Deletes a batch of emergency-teacher records after an access check, blanking any replacement
 * slots those teachers filled on the same calendar. It saves the removals and the blanked codes
 * together, then releases the teacher cache and refreshes ordering for the first record's
 * calendar, and logs the deleted items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;
#nullable enable
namespace SelteRia.Business.DailyOrganiser {
    public partial class EmergencyTeacherData {
        public static async Task Delete(IEnumerable<int> itemIds, int requestorId) {
            // The access check runs before any record is read or changed.
            await DataAccessSecurity.CheckEmergencyTeacherAccess(itemIds, requestorId);
            int? calendarId = null;
            int? dofId = null;
            int numItemIds = itemIds.Count();
            // Model copies are taken before removal so the cache call and the log can still use
            // the deleted records' data.
            List<Model.Daily.EmergencyTeacher> items = new();
            using TDSContext context = new(TDSContext.ConnectionType.Primary);
            DBData.Primary.Model.DO_EmergencyTeacher[] dbItems
                = await context.DO_EmergencyTeachers.Where(p
                    => itemIds.Contains(p.Id)).ToArrayAsync();
            foreach (DBData.Primary.Model.DO_EmergencyTeacher item in dbItems) {
                items.Add(new Model.Daily.EmergencyTeacher(item));
                // Only the first calendar whose DOFID is non-null sets the DOF, and later items
                // reuse it, so the log records one DOF for the whole batch.
                dofId = dofId ?? (await context.DO_Calendars.Where(a => a.Id.Equals(item.CalendarID)).Select(a => a.DOFID).FirstOrDefaultAsync());
                // Keeps the first record's calendar; the cache release and order refresh below act
                // on that one calendar only.
                calendarId = calendarId ?? item.CalendarID;

                // Finds replacements on this record's calendar whose replacement teacher code
                // equals this record's teacher code.
                var replacements
                    = await context.DO_TeacherAbsences
                        .Join(context.DO_TeacherReplacements,
                            a => a.Id,
                            b => b.TeacherAbsenceID,
                            (a, b) => new { a, b })
                        .Where(a => a.a.CalendarID == item.CalendarID && a.b.ReplacementTeacherCode == item.Teacher.Code)
                        .Select(pair => pair.b)
                        .ToArrayAsync();
                foreach (DBData.Primary.Model.DO_TeacherReplacement replacement in replacements) {
                    // Replacements are kept but their teacher code is emptied, and this is saved
                    // in the same SaveChangesAsync as the deletions.
                    replacement.ReplacementTeacherCode = "";
                }
            }
            context.DO_EmergencyTeachers.RemoveRange(dbItems);
            await context.SaveChangesAsync();
            // calendarId is still null when no ids matched, so the cache release and the refresh
            // are skipped.
            if (calendarId.HasValue)
                _ = await context.StoredProcedures.DO_ReleaseTeacherCache(items.First().CalendarID);
            context.Dispose();
            if (calendarId.HasValue)
                await RefreshEmergencyTeacherOrder(calendarId.Value);

            await Logging.Log.MultiLog(Logging.Log.Operation.Delete, Logging.Log.DataType.EmergencyTeacher, ImportExport.FileType.DOF, dofId, "ID", "{FirstName} {LastName}", "Code", "Code", items.ToArray(), requestorId);
        }
    }
}
