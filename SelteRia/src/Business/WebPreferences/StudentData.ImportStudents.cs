/*
 * Lists and imports the students attached to a web-preferences file. The lookup checks school
 * access, loads the file's non-recycled students with a derived submission status, and narrows
 * them by optional filters. The import fetches the file, skips student IDs already on it, and
 * builds, fills and saves a new record for each of the rest in turn. Each saved record is also
 * returned.
 */
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using ZenvaFen.Filters;

namespace SelteRia.Business.WebPreferences
{
    public partial class StudentData
    {
        public async Task<IEnumerable<long>> GetStudentIdsBySchoolWpFileIdAsync(int schoolId, int wpFileId, int requestorId,
            Filters? filters = null)
        {
            // Access is checked before any data is read, so a failed check stops the method before
            // a context is opened.
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            using var context = new NORLAVEXContext(NORLAVEXContext.ConnectionType.Primary, trace: true);
            // Filters are matched by Id; if several share an Id, only the first is used, and a
            // null filter collection leaves all students in.
            var hgF = filters?.FirstOrDefault(f => f.Id == "HomeGroup");
            var hF = filters?.FirstOrDefault(f => f.Id == "House");
            var rcF = filters?.FirstOrDefault(f => f.Id == "RollClass");
            var ylF = filters?.FirstOrDefault(f => f.Id == "YearLevel");
            var fnF = filters?.FirstOrDefault(f => f.Id == "FirstName");
            var mnF = filters?.FirstOrDefault(f => f.Id == "MiddleName");
            var lnF = filters?.FirstOrDefault(f => f.Id == "LastName");
            var sF = filters?.FirstOrDefault(f => f.Id == "Submission");

            var studentsGroup = context.WP_Students
                .Include(a => a.Student).ThenInclude(a => a.Person)
                .Include(a => a.WP_File)
                .Include(a => a.WP_Receipts).ThenInclude(a => a.WP_ParentConfirmations)
                .Where(a => a.WP_File.ID == wpFileId && a.WP_File.SchoolID == schoolId && !a.RecycledOn.HasValue);
            // Submission is "YETSUBMIT" when there is no non-recycled collection receipt.
            // Otherwise only the newest such receipt counts: it gives "PENDING" if it has a parent
            // confirmation not yet Submitted, lacks admin confirmation, and ConfirmationRequired
            // is not false. In any other case it gives "SUBMIT".
            var students = studentsGroup.Select(a => new
            {
                a.StudentID, a.HomeGroup, a.House, a.RollClass, a.YearLevel, a.Student.Person.FirstName, a.Student.Person.MiddleName, a.Student.Person.LastName,
                Submission = a.WP_Receipts.Any(r => r.Type == (int)WP_ReceiptType.Collection && !r.RecycledOn.HasValue)
                    ? (a.WP_Receipts.Where(r => r.Type == (int)WP_ReceiptType.Collection && !r.RecycledOn.HasValue).OrderByDescending(r => r.CreatedOn).Take(1).Any(
                            r => r.WP_ParentConfirmations.Any(pc => pc.Approval != (int)WP_ParentConfirmationApproval.Submitted) && !r.AdminConfirmed && a.ConfirmationRequired != false)
                        ? "PENDING"
                        : "SUBMIT")
                    : "YETSUBMIT"
            });
            // From here on the filters run in memory on the fetched rows, so string matches are
            // exact and case-sensitive C# comparisons.
            var filteredStudents = students.AsEnumerable();
            if (hgF != null) filteredStudents = filteredStudents.Where(a => a.HomeGroup == hgF.IdValueFilterModel.Value);
            if (hF != null) filteredStudents = filteredStudents.Where(a => a.House == hF.IdValueFilterModel.Value);
            if (rcF != null) filteredStudents = filteredStudents.Where(a => a.RollClass == rcF.IdValueFilterModel.Value);
            if (ylF != null) filteredStudents = filteredStudents.Where(a => a.YearLevel == ylF.IdValueFilterModel.Value);
            if (fnF != null) filteredStudents = filteredStudents.Where(a => a.FirstName == fnF.TextFilterModel.Value);
            if (mnF != null) filteredStudents = filteredStudents.Where(a => a.MiddleName == mnF.TextFilterModel.Value);
            if (lnF != null) filteredStudents = filteredStudents.Where(a => a.LastName == lnF.TextFilterModel.Value);
            if (sF != null) filteredStudents = filteredStudents.Where(a => a.Submission == sF.TextFilterModel.Value);
            // Each StudentID is widened to long for the returned array.
            return filteredStudents.Select(a => (long)a.StudentID).ToArray();
        }

        public static async Task<IEnumerable<Model.WebPreferences.WP_Student>> ImportStudents(IEnumerable<int> studentIds, int fileId, int requestorId)
        {
            // The file's existing Students are read once here and are what the skip check below
            // compares against.
            var file = await FileData.GetWP_File(fileId, requestorId);

            var newStudents = new List<Model.WebPreferences.WP_Student>();

            foreach (var studentId in studentIds)
            {
                // if studentID exists, skip 
                if (file.Students.Any(a => a.StudentID == studentId))
                    continue;

                var student = new Model.WebPreferences.WP_Student
                {
                    FileID = fileId,
                    StudentID = studentId,
                    // default code should always be unique (timestamp)
                    Code = string.Format("{0:yyyyMMddHHmmssff}", DateTime.Now),
                    Title = "",
                    FirstName = "",
                    LastName = "",
                    UnitCutoff = 0,
                    Status = true,
                    ConfirmationRequired = true,
                    AllowPrerequisiteBreaches = true
                };

                // Details are filled in before saving so the saved record carries them.
                student.UpdateStudentDetails(updateModel: true, updatePersonAddress: true, updateSubjectWaiver: true, updateSubjectLimits: true);
                // Records are saved one at a time, so records saved before a failing save stay
                // stored.
                await student.Save(requestorId);
                newStudents.Add(student);

            }

            return newStudents;

        }
    }
}
