/*
 * Writes a staffing file's current class-to-teacher allocations into an SOF file and gathers a
 * file's records into one bundle. File_ExportSO loads teachers and classes and builds a map from
 * class code to teacher code. It then sets or clears each SOF class's teacher, writes the classes
 * back and returns the file bytes. File_ResetGeneratedFlags marks the file's classes as generated
 * and gives its subjects the file's default code scheme. File_Bundle collects faculties, teachers,
 * subjects, classes and constraints into one ST_Bundle.
 */
using System;
using ZenvaFen;
using System.Threading.Tasks;
using System.Xml.Serialization;
using SelteRia.DBData.Primary;
using SelteRia.Model;
using System.Data.OleDb;
using System.Data;
using System.Data.Common;
using System.Text;
using SelteRia.DataManagers;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using SelteRia.Model.IOMapping;
using System.Reflection.Metadata;
using System.Data.SqlTypes;
using SelteRia.Model.Staffing;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using System.Runtime.CompilerServices;
using SelteRia.FileIO.ReaderWriters;
using SelteRia.FileIO;
using Microsoft.Extensions.Logging;
using System.Net.Mail;
using ITfoxtec.Identity.Saml2;
using System.Security.Cryptography;

namespace SelteRia.Business.Staffing
{
    public partial class FileData
    {
        public static async Task<IEnumerable<byte>> File_ExportSO(int fileId, int sofId, int requestorId, Guid authenticationSession, ILogger logger)
        {
            IEnumerable<ST_Teacher> teachers = await TeacherData.GetST_Teacher_List(fileId, true, requestorId);
            IEnumerable<ST_Class> classes = await ClassData.GetST_Class_List(fileId, true, requestorId);

            // The reader-writer comes from this SOF entry, and GetFileData on the same entry is
            // read only after WriteClasses and FlushAll have run.
            var sofData = DataManagers.FileManager.GetSOF(sofId, requestorId, logger, authenticationSession, null);
            SOFFileReaderWriter readerWriter = await sofData.GetReaderWriter();


            // Pairs each teacher with their current class links and joins them to classes by ID.
            // The pairs are grouped by class code, and the first teacher's code in each group is
            // kept. For example, if teachers A and B both currently hold class 7X, 7X maps to
            // whichever comes first. Grouping makes the dictionary keys distinct.
            var classAllocations = teachers.SelectMany(tea => tea.Classes.Where(c => c.Current), (tea, tcl) => new { tea, tcl })
                .Join(classes, a => a.tcl.ClassID, cla => cla.ID, (a, cla) => new { a, cla })
                .GroupBy(x => x.cla.Code, x => x.a.tea)
                .Select(g => new { ClassCode = g.Key, TeacherCode = g.FirstOrDefault().Code })
                .ToDictionary(x => x.ClassCode, x => x.TeacherCode);


            IEnumerable<SchoolClass> soClasses = readerWriter.ReadClasses();
            foreach (var soClass in soClasses)
            {
                // SOF classes with no current allocation get a null teacher code, so any teacher
                // code they held before is cleared.
                if (classAllocations.ContainsKey(soClass.ClassCode))
                {
                    soClass.TeacherCode = classAllocations[soClass.ClassCode];
                }
                else
                {
                    soClass.TeacherCode = null;
                }
            }

            readerWriter.WriteClasses(soClasses);
            readerWriter.FlushAll();
            // The stored bytes are decoded as UTF-8 and encoded again, so the caller receives
            // UTF-8 text bytes.
            return Encoding.UTF8.GetBytes(Encoding.UTF8.GetString(await sofData.GetFileData()));
        }

        /// <summary>
        /// The file is loaded first because its DefaultCodeScheme is copied onto each subject.
        /// Classes are saved before subjects.
        /// </summary>
        public static async Task File_ResetGeneratedFlags(int schoolId, int fileId, int requestorId)
        {
            ST_File file = await GetST_File(fileId, requestorId);

            IEnumerable<ST_Class> classes = await ClassData.GetST_Class_List(fileId, true, requestorId);
            foreach (var c in classes)
            {
                c.Generated = true;
            }
            await ClassData.UpdateST_Classes(classes, requestorId);

            IEnumerable<ST_Subject> subjects = await SubjectData.GetST_Subject_List(fileId, true, requestorId);
            foreach (var c in subjects)
            {
                c.CodeGenScheme = file.DefaultCodeScheme;
            }
            await SubjectData.UpdateST_Subjects(schoolId, subjects, requestorId, false);
        }

        /// <summary>
        /// Pairs a class with the split entry that applies to it.
        /// </summary>
        private class ClassSplit
        {
            public ST_Class Class { get; set; }
            public SplitEntry Split { get; set; }
        }

        /// <summary>
        /// Load is a decimal share tied to one class and split ID pair.
        /// </summary>
        private class SplitEntry
        {
            public int ClassID { get; set; }
            public int SplitID { get; set; }
            public decimal Load { get; set; }
        }


        /// <summary>
        /// Holds indexed target entries of type U together with indexed TDS_Teacher entries. The
        /// constraint ties U to entries wrapping T.
        /// </summary>
        private class Target<T,U> where U : TargetEntry<T>
        {
            public IEnumerable<U> Targets { get; set; }
            public IEnumerable<TargetEntry<TDS_Teacher>> Teachers { get; set; }
        }

        /// <summary>
        /// Index keeps an entry's position alongside its value.
        /// </summary>
        private class TargetEntry<T>
        {
            public int Index { get; set; }
            public T Entry { get; set; }
        }

        #region Data Objects

        /// <summary>
        /// The five lists are awaited one after another, each with the same file and requestor.
        /// </summary>
        public static async Task<ST_Bundle> File_Bundle(int fileId, int requestorId)
        {
            ST_Bundle result = new ST_Bundle();
            result.Faculties = await FacultyData.GetST_Faculty_List(fileId, true, requestorId);
            result.Teachers = await TeacherData.GetST_Teacher_List(fileId, true, requestorId);
            result.Subjects = await SubjectData.GetST_Subject_List(fileId, true, requestorId);
            result.Classes = await ClassData.GetST_Class_List(fileId, true, requestorId);
            result.Constraints = await ConstraintData.GetST_Constraint_List(fileId, true, requestorId);

            return result;
        }

        #endregion
    }
}
