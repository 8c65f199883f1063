/*
 * Imports course-related records of a timetable file into the database context. Each Create method
 * inner-joins the parsed import rows to entities already resolved by key, so an import row with no
 * match is dropped. It then left-joins the result against rows already stored for the same file,
 * reusing a stored row when one matches and otherwise creating one stamped with the file ID. New
 * rows are only added to the context with AddRange, and nothing here saves them.
 * Import_CreateCourses returns every course it handled, so a later course-teacher import can match
 * on course keys.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SelteRia.DBData.Primary.Model;
using SelteRia.FileIO.ReaderWriters;
using SelteRia.Model.IOMapping;

namespace SelteRia.DataManagers
{
    public partial class TDFFileManager : DataFileManager<SelteRia.Model.TDF, TDFFileReaderWriter>
    {
        #region Specific Importers

        #region MultiRollClassGroups
        /// <summary>
        /// The existing rows are matched on the pair (roll class group ID, multi-roll class group
        /// ID). Because GroupJoin with DefaultIfEmpty yields one result per matching stored row,
        /// two stored rows for the same pair both get updated.
        /// </summary>
        private void Import_CreateMultiRollClassGroupClassGroups(
            TT_File file,
            IEnumerable<Model.IOMapping.MRCGClassGroup> importData,
            IEnumerable<TT_RollClassGroup> importData2,
            IEnumerable<TT_MultiRollClassGroup> importData3,
            DBData.Primary.TDSContext db)
        {
            var existingData =
                db.TT_RollClassGroupMultiRollClassGroups
                .Where(a => a.TT_FileID == file.ID);


            var ImportList = new List<TT_RollClassGroupMultiRollClassGroup>();
            var importKept = new List<TT_RollClassGroupMultiRollClassGroup>();


            //perform import
            foreach (var import in importData
                .Join(importData2, a => a.ClassGroupID, b => b.Key, (a, b) => new { a = a, b = b })
                .Join(importData3, a => a.a.MRCGID, c => c.Key, (a, c) => new { a, c })
                .GroupJoin(existingData, z => new { key1 = z.a.b.ID, key2 = z.c.ID }, a => new { key1 = a.TT_RollClassGroupID, key2 = a.TT_MultiRollClassGroupID },
                (a, b) => new { NewData = a, ExistingData = b }).SelectMany(a => a.ExistingData.DefaultIfEmpty(), (a, b) => new { a = a.NewData, b = b }))
            {
                // A stored row is taken as it is, and a new row is stamped with the file ID. Both
                // then receive the resolved IDs, so a stored row is rewritten with the same IDs it
                // was matched on.
                var item = import.b ?? new TT_RollClassGroupMultiRollClassGroup() { TT_FileID = file.ID };
                item.TT_RollClassGroupID = import.a.a.b.ID;
                item.TT_MultiRollClassGroupID = import.a.c.ID;

                // A row that has not been saved still has an ID of 0 or less, so only those rows
                // go to AddRange. Stored rows are already known to the context.
                if (item.ID <= 0)
                    ImportList.Add(item);
                else
                    importKept.Add(item);
            }

            //and then bulk insert the new records
            db.TT_RollClassGroupMultiRollClassGroups.AddRange(ImportList);
        }

        #endregion

        #region Timetable Courses

        /// <summary>
        /// ToArray runs the query once, giving the caller a fixed snapshot of this file's courses.
        /// </summary>
        private IEnumerable<TT_Course> Import_GetCourses(TT_File file, DBData.Primary.TDSContext db)
        {
            return db.TT_Courses.Where(a => a.TT_FileID == file.ID).ToArray();
        }
        /// <summary>
        /// The import's ClassID is cast to Guid? so that it matches the type of the class Key. A
        /// stored course is matched by comparing the import CourseID with its Key.
        /// </summary>
        private IEnumerable<TT_Course> Import_CreateCourses(TT_File file, IEnumerable<Model.IOMapping.Course> importData, IEnumerable<TT_Class> importData2, IEnumerable<TT_RollClassGroup> importData3, DBData.Primary.TDSContext db)
        {
            var existingData =
                db.TT_Courses
                .Where(a => a.TT_FileID == file.ID);


            var ImportList = new List<TT_Course>();
            var importKept = new List<TT_Course>();
            var importAll = new List<TT_Course>();

            //perform import
            foreach (var import in importData
                .Join(importData2, a => (Guid?)a.ClassID, b => b.Key, (a, b) => new { a = a, b = b })
                .Join(importData3, a => a.a.ClassGroupID, c => c.Key, (a, c) => new { a, c })
                .GroupJoin(existingData, z => (Guid?)z.a.a.CourseID, a => a.Key,
                (a, b) => new { NewData = a, ExistingData = b }).SelectMany(a => a.ExistingData.DefaultIfEmpty(), (a, b) => new { a = a.NewData, b = b }))
            {
                // Key is set only on a new course. A stored course was matched on that same Key,
                // so its Key already agrees.
                var item = import.b ?? new TT_Course() { TT_FileID = file.ID, Key = import.a.a.a.CourseID };

                // Class, roll class group, row and sharing flags are overwritten on both new and
                // stored courses from the import row.
                item.TT_ClassID = import.a.a.b.ID;
                item.TT_RollClassGroupID = import.a.c.ID;
                item.Row = import.a.a.a.Row;
                item.ShareTeachers = import.a.a.a.TeacherShare;
                item.ShareRooms = import.a.a.a.RoomShare;

                if (item.ID <= 0)
                    ImportList.Add(item);
                else
                    importKept.Add(item);

                // Both new and stored courses are collected here. This gives callers the full set,
                // for example as importData3 of Import_CreateCourseTeachers.
                importAll.Add(item);
            }

            //and then bulk insert the new records
            db.TT_Courses.AddRange(ImportList);
            return importAll;
        }

        private IEnumerable<TT_CourseTeacher> Import_GetCourseTeachers(TT_File file, DBData.Primary.TDSContext db)
        {
            return db.TT_CourseTeachers.Where(a => a.TT_FileID == file.ID).ToArray();
        }
        /// <summary>
        /// Teachers are matched through b.Teacher.Key, and courses through the courses passed in.
        /// The stored link is looked up by the pair (course ID, teacher ID).
        /// </summary>
        private void Import_CreateCourseTeachers(TT_File file, IEnumerable<Model.IOMapping.Course> importData, IEnumerable<TT_Teacher> importData2, IEnumerable<TT_Course> importData3, DBData.Primary.TDSContext db)
        {
            var existingData =
                db.TT_CourseTeachers
                .Where(a => a.TT_FileID == file.ID);


            var ImportList = new List<TT_CourseTeacher>();
            var importKept = new List<TT_CourseTeacher>();

            //perform import
            foreach (var import in importData
                .Join(importData2, a => a.TeacherID, b => b.Teacher.Key, (a, b) => new { a = a, b = b })
                .Join(importData3, a => (Guid?)a.a.CourseID, c => c.Key, (a, c) => new { a, c })
                .GroupJoin(existingData, z => new { key1 = z.c.ID, key2 = z.a.b.ID }, a => new { key1 = a.TT_CourseID, key2 = a.TT_TeacherID },
                (a, b) => new { NewData = a, ExistingData = b }).SelectMany(a => a.ExistingData.DefaultIfEmpty(), (a, b) => new { a = a.NewData, b = b }))
            {
                // A new course's ID may still be 0 when it is assigned to TT_CourseID here.
                var item = import.b ?? new TT_CourseTeacher() { TT_FileID = file.ID };
                item.TT_CourseID = import.a.c.ID;
                item.TT_TeacherID = import.a.a.b.ID;


                if (item.ID <= 0)
                    ImportList.Add(item);
                else
                    importKept.Add(item);
            }

            //and then bulk insert the new records
            db.TT_CourseTeachers.AddRange(ImportList);
        }

        /// <summary>
        /// Loads this file's stored course rooms into an array, in the same way as the other Get
        /// methods.
        /// </summary>
        private IEnumerable<TT_CourseRoom> Import_GetCourseRooms(TT_File file, DBData.Primary.TDSContext db)
        {
            return db.TT_CourseRooms.Where(a => a.TT_FileID == file.ID).ToArray();
        }
        #endregion

        #endregion
    }
}
