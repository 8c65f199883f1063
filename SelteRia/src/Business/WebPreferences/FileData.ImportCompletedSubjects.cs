/*
 * Imports data from a stored spreadsheet file (SOF) into the web preferences data. File_Import
 * checks school and SOF access, then finds the course-manager file whose name matches the SOF file
 * name without its extension, or registers a new one in importing mode, and passes that file's id
 * on. File_Import_CompletedSubjects reads preference and completed-subject rows from the SOF's
 * reader-writer and records each matched row as a preference on the student's Completed receipt.
 * It marks matched subjects with Status false, saves the changes in bulk, and records which SOF
 * was the file's source.
 */
using static SelteRia.Business.ImportExport;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Internal;
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Xml.Linq;
using SelteRia.DataManagers;
using SelteRia.DBData;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.FileIO.ReaderWriters;
using SelteRia.Model.IOMapping;
using SelteRia.Model.WebPreferences;
using WP_File = SelteRia.Model.WebPreferences.WP_File;
using WP_Preference = SelteRia.Model.WebPreferences.WP_Preference;
using WP_Receipt = SelteRia.Model.WebPreferences.WP_Receipt;
using WP_Student = SelteRia.Model.WebPreferences.WP_Student;
using WP_Subject = SelteRia.Model.WebPreferences.WP_Subject;
using ZenvaFen;
using ZenvaFen.Dependency;
using ZenvaFen.IO;
using static System.Net.Mime.MediaTypeNames;

namespace SelteRia.Business.WebPreferences
{
    public partial class FileData
    {
        /// <summary>
        /// An existing file with a matching name is reused as is, so only a new name goes through
        /// the in-progress check below.
        /// </summary>
        public static async Task<IEnumerable<ISpreadsheetImportResult>> File_Import(int schoolId, int sofId, WP_ImportOptions options, int requestorId, Guid authenticationSession, Microsoft.Extensions.Logging.ILogger logger)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
            await DataAccessSecurity.CheckSOFAccess(sofId, requestorId);

            var sofData = SelteRia.DataManagers.FileManager.GetSOF(sofId, requestorId, logger, authenticationSession);
            var currentFiles = (await GetWP_File_List(schoolId, WP_File.FileMode.CourseManager, requestorId, authenticationSession));
            var useName = System.IO.Path.GetFileNameWithoutExtension(sofData.FileName);
            // Matching is by exact name, so "timetable.xlsx" gives "timetable". With no match, an
            // unsaved file is built, which the check below recognises by its ID of 0.
            var importFile = currentFiles.FirstOrDefault(a => a.Name == useName) ?? GetNewWP_File(useName, requestorId);
            if (importFile.ID == 0)
            {
                //see if an import is in progress
                var partialFiles = (await GetWP_File_List(schoolId, WP_File.FileMode.CourseManagerImporting, requestorId, authenticationSession));
                var partialImport = partialFiles.FirstOrDefault(a => a.Name == useName);
                // A file still in importing mode acts as a lock for two minutes from its
                // CreatedOn. For example, a partial import created 90 seconds ago makes this call
                // throw. One created 3 minutes ago is treated as abandoned and deleted before a
                // fresh file is added.
                if (partialImport != null && (DatesAndTimes.Now - partialImport.CreatedOn).TotalMinutes < 2) throw new Exception("This file is currently being imported, please wait for it to complete");
                if (partialImport != null) await SelteRia.Business.WebPreferences.FileData.DeleteWP_File(partialImport.ID, requestorId);
                //start the import process and save any time between adding the file and completing the process
                importFile.Code = Guid.NewGuid().ToString();
                importFile.Name = System.IO.Path.GetFileNameWithoutExtension(sofData.FileName);
                importFile.Mode = WP_File.FileMode.CourseManagerImporting;
                importFile = await SelteRia.Business.WebPreferences.FileData.AddWP_File(importFile, schoolId, null, null, requestorId);
            }
            return await File_Import(schoolId, importFile.ID, sofId, options, requestorId, authenticationSession, logger);
        }

        /// <summary>
        /// Returns two result entries. StudentGroup is left at its initial values here, and the
        /// InsertCount of CompletedSubjects counts the preferences added.
        /// </summary>
        public static async Task<IEnumerable<ISpreadsheetImportResult>> File_Import_CompletedSubjects(int schoolId, int fileId, int sofId, int requestorId, Guid authenticationSession, Microsoft.Extensions.Logging.ILogger logger)
        {
            WP_ImportOptions options = new() { ImportCompletedSubjects = true };
            await DataAccessSecurity.CheckWPFileAccess(fileId, requestorId);
            await DataAccessSecurity.CheckSOFAccess(sofId, requestorId);
            List<ISpreadsheetImportResult> result = new();
            var sofData = SelteRia.DataManagers.FileManager.GetSOF(sofId, requestorId, logger, authenticationSession);
            var readerWriter = await sofData.GetReaderWriter();
            var file = await SelteRia.Business.WebPreferences.FileData.GetWP_File(fileId, requestorId);
            var fileMode = file.Mode;

            var subjects = await SelteRia.Business.SubjectData.GetSubjectList(schoolId, requestorId);
            var students = (await SelteRia.Business.WebPreferences.StudentData.GetWP_Student_List(fileId, true, requestorId)).ToList();

            var index = subjects.Max(a => a.OrderNo);

            var completedSubjectCounts = new ISpreadsheetImportResult() { Name = "CompletedSubjects" };
            result.Add(new ISpreadsheetImportResult() { Name = "StudentGroup" });
            result.Add(completedSubjectCounts);
            var subjectData = readerWriter.ReadSubjects().ToList();

            var wpSubjects = await SelteRia.Business.WebPreferences.SubjectData.GetSubjectList(fileId, requestorId);

            if (options != null && options.ImportCompletedSubjects)
            {
                List<WP_Subject> updSubjects = new();
                List<WP_Student> updStudents = new();
                var options2 = readerWriter.ReadOptions();

                // Rows from the preferences and completed-subjects readers are combined. Union
                // drops rows that are equal under the row type's equality, and only rows with a
                // ClassID are kept.
                var completed = readerWriter.ReadPreferences().Union(readerWriter.ReadCompletedSubjects()).Where(x => x.ClassID.HasValue);
                foreach (var item in completed)
                {
                    var student = students.FirstOrDefault(a => a.Code == item.StudentCode);
                    var option = options2.FirstOrDefault(a => a.OptionID == item.OptionID);
                    // The subject is resolved in two steps. The option's SubjectID is matched to a
                    // Key among the spreadsheet subjects, and that entry's Code is then matched to
                    // a web preferences subject. A missing option or key yields a null code.
                    var subject = wpSubjects.FirstOrDefault(a => a.Code == subjectData.FirstOrDefault(b => b.Key == option?.SubjectID)?.Code);
                    // Rows whose student, option or subject cannot be found are skipped and not
                    // reported.
                    if (student!=null &&  option!=null && subject!=null)
                    {
                        if (!student.Receipts.Any(a => a.Type == WP_Receipt.ReceiptTypes.Completed))
                        {
                            student.Receipts.Add(new WP_Receipt() { Type = WP_Receipt.ReceiptTypes.Completed });
                        }
                        // Single throws if the student already holds more than one Completed
                        // receipt. The block above guarantees at least one exists.
                        var receipt = student.Receipts.Single(a => a.Type == WP_Receipt.ReceiptTypes.Completed);
                        // Preferences are keyed by subject and subgrid, so a repeated pair adds
                        // nothing and is not counted. The same subject in another subgrid adds a
                        // second preference.
                        if (!(receipt.Preferences.Any(a=>a.SubjectID==subject.ID && a.Subgrid==option.SubgridNo)))
                        {
                            receipt.Preferences.Add(new WP_Preference
                            {
                                SubjectID = subject.ID,
                                Subgrid = option.SubgridNo,
                                Reserve = false,
                                YesNo = false,
                                CreatedBy = requestorId,
                                CreatedOn = DatesAndTimes.Now,
                                EditedBy = requestorId,
                                EditedOn = DatesAndTimes.Now,
                            });
                            completedSubjectCounts.InsertCount++;
                        }

                        // Every matched subject gets Status false, even when its preference
                        // already existed.
                        subject.Status = false;
                        // Contains keeps each student and subject in the lists only once, so each
                        // one is saved a single time.
                        if (!updStudents.Contains(student)) updStudents.Add(student);
                        if (!updSubjects.Contains(subject)) updSubjects.Add(subject);
                    }

                }
                // Students and subjects are saved only when at least one item matched.
                if (updStudents.Any()) await StudentData.UpdateWP_Students(updStudents, schoolId, requestorId, false);
                if (updSubjects.Any()) await SubjectData.UpdateSubjects(updSubjects, schoolId, requestorId);
            }
            // The setting is written even when nothing matched. For example, file 7 imported from
            // SOF 12 stores "12" under WP_Import_CompletedSubjects_Source_7.
            await SelteRia.Business.SettingsData.AddSetting(schoolId, $"WP_Import_CompletedSubjects_Source_{file.ID}", sofId.ToString(), requestorId);
            return result;
        }
    }
}
