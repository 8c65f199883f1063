using System;
using System.Collections.Generic;
using System.Linq;
using SelteRia.DBData.Primary.Model;
using SelteRia.DBData.Primary;
using SelteRia.FileIO.ReaderWriters;
using SelteRia.Model;
using SelteRia.Model.IOMapping;
using ZenvaFen;

namespace SelteRia.DataManagers
{
    public partial class TDFFileManager : DataFileManager<TDF, TDFFileReaderWriter>
    {
        #region Import - CreateSubjects

        /// <summary>
        /// Compare incoming subject information with subject information for this file.
        /// Create a new subject if it doesn't exist. Update the record if it does exist.
        /// </summary>
        private void Import_CreateSubjects(TT_File file, IEnumerable<TDS_Subject> importData, TDSContext db)
        {
            var existingData = db.TT_Subjects.Where(a => a.TT_FileID == file.ID);
            var insert = new List<TT_Subject>();
            var update = new List<TT_Subject>();

            var orderNo = 1;
            // Incoming rows are grouped by Code so each code yields one subject, taking the Name
            // of its first row; the left join keeps codes with no existing record, leaving
            // ExistingData null so a new TT_Subject is built.
            foreach (var next in from b in importData.GroupBy(a => a.Code) select new { Code = b.Key, Name = b.First().Name } into a join c in existingData on a.Code equals c.Subject.Code into couple from b in couple.DefaultIfEmpty() select new { NewData = a, ExistingData = b })
            {
                var subject = next.ExistingData ?? new TT_Subject
                {
                    TT_FileID = file.ID,
                    Subject = new Subject { SchoolID = DataContainer.SchoolID, Key = Guid.NewGuid(), CreatedOn = DatesAndTimes.Now, CreatedBy = UserContext, EditedOn = DatesAndTimes.Now, EditedBy = UserContext },
                    CreatedOn = DatesAndTimes.Now,
                    CreatedBy = UserContext,
                    EditedOn = DatesAndTimes.Now,
                    EditedBy = UserContext
                };

                // OrderNo follows the order of the grouped import codes, starting at 1, and is
                // rewritten on existing subjects too; for codes A, B, C the numbers are 1, 2, 3.
                subject.Subject.OrderNo = orderNo++;

                subject.Subject.Code = next.NewData.Code;
                subject.Subject.Name = next.NewData.Name ?? "";
                // Description is filled from Name, so both fields hold the same text, with an
                // empty string when Name is null.
                subject.Subject.Description = next.NewData.Name ?? "";
                // A record with ID zero or below has not been saved yet, so it is queued for
                // insertion; the update list is only collected.
                if (subject.ID <= 0)
                    insert.Add(subject);
                else
                    update.Add(subject);
            }
            // Only new records are added; changes to existing records are picked up through the
            // tracked entities when the context saves.
            if (insert.Any()) db.TT_Subjects.AddRange(insert);
        }

        #endregion

        #region Import - FacultySubjects

        /// <summary>
        /// Use the import data (creating the Faculty and Subjects if required) to produce the relationships between the 2. Please bear in mind that this is essentially
        /// a security feature so that teachers can see three diferent classes from the same faculty e.g. especially for a non-academic environment.
        ///
        /// Note that you could NEVER just delete old subject faculty linkages and import as there might be other objects in the system that refer to the old one
        /// (such as TT_FacultyResult, but there is also the possibility that a teacher can look at an individual student's progress even if there is no longer a link
        /// to subject). Hence the Update/Insert/Delete semantic.
        /// </summary>
        private IEnumerable<TT_SubjectFaculty> Import_GetFacultySubjects(TT_File file, TDSContext db)
        {
            return db.TT_SubjectFaculties.Where(a =>
                a.TT_FileID == file.ID).ToArray();
        }

        private void Import_CreateFacultySubjects(TT_File file, IEnumerable<TDS_Subject> importData, IEnumerable<TT_Faculty> importData2, IEnumerable<TT_Subject> importData3, TDSContext db)
        {
            var existingData = db.TT_SubjectFaculties.Where(a => a.TT_FileID == file.ID);
            var insert = new List<TT_SubjectFaculty>();
            var update = new List<TT_SubjectFaculty>();

            // Subjects are matched to faculties through SubjectKey against the faculty Key, and to
            // saved subjects through Code; Distinct removes repeated faculty and subject pairs
            // before the left join against the links for this file.
            foreach (var next in from a in (from a in importData join b in importData2 on a.SubjectKey equals b.Faculty.Key join c in importData3 on a.Code equals c.Subject.Code select new { TT_FacultyID = b.ID, TT_SubjectID = c.ID }).Distinct() join c in existingData on new { a.TT_FacultyID, a.TT_SubjectID } equals new { c.TT_FacultyID, c.TT_SubjectID } into couple from b in couple.DefaultIfEmpty() select new { NewData = a, ExistingData = b })
            {
                var subjectFaculty = next.ExistingData ?? new TT_SubjectFaculty
                {
                    TT_FileID = file.ID,
                    CreatedOn = DatesAndTimes.Now,
                    CreatedBy = UserContext,
                    EditedOn = DatesAndTimes.Now,
                    EditedBy = UserContext
                };
                // Both IDs are set even on an existing link, where the join already guarantees
                // they are equal.
                subjectFaculty.TT_FacultyID = next.NewData.TT_FacultyID;
                subjectFaculty.TT_SubjectID = next.NewData.TT_SubjectID;
                if (subjectFaculty.ID <= 0)
                    insert.Add(subjectFaculty);
                else
                    update.Add(subjectFaculty);
            }
            if (insert.Any()) db.TT_SubjectFaculties.AddRange(insert);
        }

        #endregion


        #region Import - CreateClasses 

        private IEnumerable<TT_Class> Import_GetClasses(TT_File file, TDSContext db)
        {
            return db.TT_Classes.Where(a =>
                a.TT_FileID == file.ID).ToArray();
        }

        private void Import_CreateClasses(TT_File file, IEnumerable<SchoolClass> importData, IEnumerable<TT_Subject> importData2, TDSContext db)
        {
            var existingData = db.TT_Classes.Where(a => a.TT_FileID == file.ID);
            var insert = new List<TT_Class>();
            var update = new List<TT_Class>();

            // Classes are matched to existing ones by their Guid, then to a subject by OptionCode;
            // a class whose OptionCode has no subject keeps a null Subject.
            foreach (var next in from a in importData join c in existingData on (Guid?)a.MyGuid equals c.Key into couple from b in couple.DefaultIfEmpty() select new { NewData = a, ExistingData = b } into a join c in importData2 on a.NewData.OptionCode equals c.Subject.Code into couple from b in couple.DefaultIfEmpty() select new { a.NewData, a.ExistingData, Subject = b })
            { 
                var _class = next.ExistingData ?? new TT_Class
                {
                    TT_FileID = file.ID,
                    Key = next.NewData.MyGuid
                };
                // An existing class keeps its previous subject when no subject matches this time.
                if(next.Subject != null)
                {
                    _class.TT_Subject = next.Subject;
                }
                    
                _class.Code = next.NewData.ClassCode;

                _class.Name = next.NewData.ClassName ?? "";
                _class.BOSCode1 = next.NewData.BOSClassCode ?? "";
                _class.BOSCode2 = next.NewData.BOSCode2 ?? "";
                _class.BOSCode3 = next.NewData.BOSCode3 ?? "";
                if (_class.ID <= 0)
                    insert.Add(_class);
                else
                    update.Add(_class);
            }

            // Instances counts the classes created or matched in this import, so a subject with
            // 3 new classes and 2 existing ones gets 5.
            foreach(var subject in importData2)
                subject.Instances = insert.Concat(update).Count(a => a.TT_Subject == subject);

            if (insert.Any()) db.TT_Classes.AddRange(insert);
        }

        #endregion


        #region Import - ClassStudents 

        private IEnumerable<TT_ClassStudent> Import_GetClassStudents(TT_File file, TDSContext db)
        {
            return db.TT_ClassStudents.Where(a =>
                a.TT_FileID == file.ID).ToArray();
        }

        #endregion
    }
}
