/*
 * Applies caller-edited emergency teacher records to existing database rows, auditing the change
 * and stamping who edited them. The caller's IDs are access-checked first. The matching rows and
 * their teachers are then loaded, and each matched input is paired with its row. Only the Order
 * field is passed to the change log. The change set is logged before the context is saved, and the
 * refreshed records are re-read through GetCasual_List.
 */
using static SelteRia.Business.ImportExport;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Logging;
using SelteRia.Model.Daily;
using SelteRia.Model.Users;
using ZenvaFen;

namespace SelteRia.Business.DailyOrganiser
{
    public partial class EmergencyTeacherData
    {
        /// <summary>
        /// Update existing records in DB
        /// </summary>
        /// <param name="items"></param>
        /// <returns></returns>
        public static async Task<IEnumerable<EmergencyTeacher>> UpdateExisting(IEnumerable<EmergencyTeacher> items, int calendarId, int schoolId, int requestorId)
        {
            // An empty input skips all database work and returns an empty list.
            if (items.Any())
            {
                int[] ids = items.Select(a => a.ID).ToArray();
                // The access check runs before anything is read or written.
                await DataAccessSecurity.CheckEmergencyTeacherAccess(ids, requestorId);

                //ensure data is up to date
                using (TDSContext context = new TDSContext(TDSContext.ConnectionType.Primary))
                {
                    TypedLogChangeSetCollection<EmergencyTeacher> logChanges = new TypedLogChangeSetCollection<EmergencyTeacher>();

                    // The calendar's file ID tags the log entries and is null when no calendar
                    // matches calendarId.
                    int? fileId = (await context.DO_Calendars.FirstOrDefaultAsync(a => a.Id == calendarId))?.DOFID;

                    //get existing records
                    var results = await context.DO_EmergencyTeachers
                            .Join(context.Teachers, a => a.TeacherID, b => b.TeacherID, (a, b) => new { a, b })
                            .Where(a => ids.Contains(a.a.Id))
                            .Select(a => new { Details = a.a, Teacher = a.b })
                            .ToArrayAsync();

                    // The inner join silently drops inputs with no stored row or no matching
                    // teacher, so they are neither logged nor stamped.
                    foreach (var item in items.Join(results, a => a.ID, b => b.Details.Id, (a, b) => new { input = a, exist = b }))
                    {
                        //create edit audit log - this record has changed! Log it
                        var logChange = new TypedLogChangeSet<EmergencyTeacher>(item.input.ID, $"{item.input.FirstName} {item.input.LastName}", item.input.Code, item.input, FileType.DOF, fileId, schoolId);
                        logChanges.Add(logChange);
                        // Order is the only field named here, so no other input field is recorded
                        // as changed.
                        logChange.LoggedChange(item.exist.Details, item.input, nameof(item.exist.Details.Order));

                        item.exist.Details.EditedOn = DatesAndTimes.Now;
                        item.exist.Details.EditedBy = requestorId;
                    }

                    //Log all changes!
                    await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.EmergencyTeacher, FileType.DOF, fileId, logChanges, requestorId, context);

                    // This persists the edit stamps set in the loop.
                    await context.SaveChangesAsync();
                }
            }

            // The result holds the calendar's current list, filtered to the input IDs, rather than
            // the input objects themselves.
            return items.Any() ? (await GetCasual_List(calendarId, requestorId)).Where(a => items.Any(b => b.ID == a.ID)).ToList() : new List<EmergencyTeacher>();
        }
    }
}
