/*
 * Imports student class enrolments into an archive, adding only the enrolments the archive lacks.
 * Import rows are deduplicated, matched to the archive's own class and student records, and
 * compared against the archive's existing lesson rows. Every new row is added to one context and
 * saved in a single call at the end.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using HtmlAgilityPack;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.FileIO.ReaderWriters;
using SelteRia.Model;
using SelteRia.Model.IOMapping;
using ZenvaFen;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.DataManagers
{
  public abstract partial class DataFileManager<T, U> : TypedFileManager<T>
    where U : DataFileReaderWriter
    where T : DataFile
  {
    protected async Task ProcessImportClassStudentsArchive(IEnumerable<StudentLesson> importArchiveClassStudents, int tdArchiveId)
    {
      // Rows sharing student, class code and roll class keep only the last occurrence, so later
      // import rows win.
      var importClassStudents = importArchiveClassStudents.GroupBy(a => new { a.StudentID, a.ClassCode, a.RollClassCode }).Select(b => b.Last()).ToList();
      // Empty input returns before any database context is opened.
      if (!importClassStudents.Any()) return;

      using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
      {
        db.Database.SetCommandTimeout(300);
        // Numbers each new row from 1 within this call, e.g. three new rows get 1, 2, 3.
        int order = 1;

        var archiveClasses = new List<Archive_Class>();
        // Codes are queried in subsets sized by 2000, always filtered to this archive.
        importClassStudents.Select(p => p.ClassCode).Distinct().ToList().CollectionPaging(2000, subSet =>
        {
          archiveClasses.AddRange(db.Archive_Classes.Where(p => subSet.Contains(p.Code) && p.Archive_TDID.Equals(tdArchiveId)));
        });

        var archiveStudent = new List<Archive_Student>();
        // The cast to Guid? makes the IDs match the type of StudentKey for Contains.
        importClassStudents.Select(p => (Guid?)p.StudentID).Distinct().ToList().CollectionPaging(2000, subSet =>
        {
          archiveStudent.AddRange(db.Archive_Students.Where(p => subSet.Contains(p.StudentKey) && p.Archive_TDID.Equals(tdArchiveId)));
        });

        var existingData = db.Archive_StudentLessons.Where(a => a.Archive_TDID == tdArchiveId).ToArray();

        // Inner joins drop import rows whose class or student is absent from the archive.
        var processData = importClassStudents.Join(archiveClasses, p => p.ClassCode, q => q.Code, (p, q) => new { p, q })
          .Join(archiveStudent, a => (Guid?)a.p.StudentID, r => r.StudentKey, (a, r) => new
          {
            ClassCode = a.q.Code,
            ClassID = a.q.ID,
            StudentID = r.ID,
            RollClassCode = a.p.RollClassCode,
            LessonType = a.p.LessonType
          }).Distinct();

        // This left join keeps only rows with no existing lesson on the same student, class ID and
        // roll class; the int? cast matches the key types.
        foreach(var classStudent in processData
          .GroupJoin(existingData, a => new { a.StudentID, ClassID = (int?)a.ClassID, a.RollClassCode }, b => new { b.StudentID, b.ClassID, b.RollClassCode }, (a, b2) => new { a, b2 }).SelectMany(a => a.b2.DefaultIfEmpty(), (a, b) => new { a, b })
          .Where(a => a.b == null)
          .Select(a => a.a.a))
        {
          var studentLessonArchive = new Archive_StudentLesson() { 
            Archive_TDID = tdArchiveId, 
            StudentID = classStudent.StudentID, 
            ClassID = classStudent.ClassID, 
            ClassCode = classStudent.ClassCode, 
            RollClassCode = classStudent.RollClassCode, 
            LessonType = classStudent.LessonType,
#pragma warning disable CS0612 // Type or member is obsolete
            Order = order++
#pragma warning restore CS0612 // Type or member is obsolete
          };

          db.Archive_StudentLessons.Add( studentLessonArchive );
        }

        await db.SaveChangesAsync();
      }
    }
  }
}
