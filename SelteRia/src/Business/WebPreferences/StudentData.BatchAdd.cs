/*
 * Adds a batch of students to a preferences file after checking the requestor's access to both the
 * students and the file. Students already in the file are skipped. A file row is created for each
 * remaining id that has a Student record, copying that student's grouping fields. The additions
 * are logged and saved, and then reloaded with their contact details.
 */
using static SelteRia.Business.ImportExport;
using SelteRia.Business.WebPreferences;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Logging;
using SelteRia.Model.WebPreferences;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.Business;
using WP_Student = SelteRia.Model.WebPreferences.WP_Student;

namespace SelteRia.Business.WebPreferences
{
    public partial class StudentData
    {
        public async static Task<IEnumerable<WP_Student>> BatchAddStudents(IEnumerable<int> studentIds, int fileId, int requestorId)
        {
            await DataAccessSecurity.CheckStudentAccess(studentIds, requestorId);
            await DataAccessSecurity.CheckWPFileAccess(fileId, requestorId);
            var context = new SelteRia.DBData.Primary.TDSContext(SelteRia.DBData.Primary.TDSContext.ConnectionType.Primary, false, true);

            try
            {
                var existing = await context.WP_Students
                    .Where(a => studentIds.Contains(a.StudentID) && a.WP_FileID == fileId)
                    .Select(a => a.StudentID)
                    .ToArrayAsync();

                // Except also removes duplicates. Example: for input [1, 2, 2, 3], where 2 is
                // already in the file, the ids 1 and 3 remain.
                studentIds = studentIds.Except(existing);
                // Ids with no Student row are silently dropped at this step. In the example above,
                // if 3 has no row, only 1 goes on to be added.
                var ids = (await context.Students.Where(a => studentIds.Contains(a.StudentID)).ToArrayAsync());
                var wpStudents = ids.Select(s => new SelteRia.DBData.Primary.Model.WP_Student() { StudentID = s.StudentID, WP_FileID = fileId, YearLevel = s.YearLevel, HomeGroup = s.HomeGroup, House = s.House, RollClass = s.RollClass, ConfirmationRequired = true, CreatedOn = ZenvaFen.DatesAndTimes.Now, CreatedBy = requestorId, EditedOn = ZenvaFen.DatesAndTimes.Now, EditedBy = requestorId });
                await context.WP_Students.AddRangeAsync(wpStudents);
                // The log call receives this context before the save, so it runs against the same
                // unit of work as the additions.
                await SelteRia.Logging.Log.MultiLog(SelteRia.Logging.Log.Operation.Add, SelteRia.Logging.Log.DataType.WPStudent, ImportExport.FileType.PreferencesManager, fileId, "StudentID", "Name", "Code", "Code", ids, requestorId, context);
                await context.SaveChangesAsync();
                var intIds = ids.Select(a => a.StudentID).ToArray();

                // Only the newly added rows are returned. Students that were already in the file
                // are not included.
                return (await context.WP_Students
                    .Include(a => a.Student.Person).ThenInclude(a => a.PersonEmailAddresses).ThenInclude(a => a.EmailAddress)
                    .Include(a => a.Student.Person).ThenInclude(a => a.PersonNumbers).ThenInclude(a => a.Number)
                    .Include(a => a.Student.Person).ThenInclude(a => a.Users)
                    .Where(a => intIds.Contains(a.StudentID) && a.WP_FileID == fileId).Select(WP_Student.LoadModel).ToArrayAsync());
            }
            finally
            {
                // The context is disposed even when an access check or save throws.
                context?.Dispose();
            }
        }
    }
}
