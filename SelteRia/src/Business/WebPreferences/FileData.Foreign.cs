/*
 * Builds downloadable files of a preference file's rows and finds a student's preference files.
 * Both exports first check the requestor's access to the file and read rows from a stored
 * procedure. Each row becomes a dictionary keyed by display column names, which GenerateDataTable
 * turns into a DataTable; that table is written as bytes, and then the user sub-action logging
 * procedure is called with the action name and file id. File_Export writes XLSX or CSV by the
 * requested format, while File_Spreadsheet builds two encodings and returns the shorter one.
 * FindStudentFiles checks an app function for the school and projects matching rows to the model
 * type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper.QueryableExtensions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Nito.AsyncEx.Synchronous;
using ZenvaFen;
using ZenvaFen.Dependency;
using ZenvaFen.Hashing;
using ZenvaFen.Security;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.DBData.Primary.SPModels;
using SelteRia.Model;
using SelteRia.Model.WebPreferences;
using WP_File = SelteRia.Model.WebPreferences.WP_File;
using WP_Student = SelteRia.Model.WebPreferences.WP_Student;
using User = SelteRia.Model.User;
using EmailAddress = SelteRia.Model.EmailAddress;

namespace SelteRia.Business.WebPreferences
{
    // Exports and a student-file search moved out of FileData.CopyUsersDigests: they are written against a
    // schema this product lacks (the WP_File_Export and WP_File_Import_Spreadsheet result columns
    // of optimisation data, Analytics.FileData, ExcelFileGenerator, CsvExportData, WP_File.CompanyID,
    // app-function checks). The preference file's export to a schedule file is BuildTIF (FileData.BuildTIF).
    public partial class FileData
    {
        public static async Task<byte[]> File_Export(int schoolId, int fileId, WP_ExportOptions options, int requestorId, Guid authenticationSession, ILogger logger )
        {
            await DataAccessSecurity.CheckWPFileAccess(fileId, requestorId);

            byte[] result;
            try
            {
                // SingleOrDefault gives null when no export row exists and throws when there are
                // several; the name is used only as the XLSX sheet name.
                File_Export_Output ffiles = Analytics.FileData.File_Exports_Get(fileId).SingleOrDefault();

                using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
                {
                    IList<SP_WP_File_Export_Result> file_export = await db.StoredProcedures.WP_File_Export(fileId);

                    // The columns match File_Spreadsheet's up to BigOptimization; this export adds
                    // Alternate Path Combined and Content Area Course where the spreadsheet has
                    // IntensityWeight.
                    DataTable zipped_datatable = GenerateDataTable(file_export.Select(rr => new Dictionary<string, object>()
                    {
                        { "Code", rr.Code },
                        { "Email", rr.Email },
                        { "First Name", rr.FirstName },
                        { "Last Name", rr.LastName },
                        { "Field 1", rr.Field1 },
                        { "Field 2", rr.Field2 },
                        { "Field 3", rr.Field3 },
                        { "Field 4", rr.Field4 },
                        { "Preference_Count_Requested", rr.Preference_Count_Requested },
                        { "Preference_Count_Earned", rr.Preference_Count_Earned },
                        { "Preference", rr.Preference },
                        { "Rank", rr.Rank },
                        { "Exclude From Optimization", rr.ExcludeFromOptimization },
                        { "BigOptimization", rr.BigOptimization },
                        { "Alternate Path Combined", rr.Alternate_Path_Combined },
                        { "Content Area Course", rr.ContentAreaCourse }
                    }).ToArray());

                    // Matching is case-sensitive and only "XLSX" gives a workbook: "xlsx", null or
                    // any other value falls through default into the CSV branch.
                    switch (options.Export_Format)
                    {
                        case "XLSX":
                            {
                                // The logo path is built from the application path, and the
                                // generator is disposed once FinishExcel has returned the bytes.
                                using (ExcelFileGenerator xlsx = new ExcelFileGenerator(WebsiteData.GetApplicationPath() + @"/Images/Logo_Small.png", 133, 150, 1))
                                {
                                    xlsx.AddSheet(ffiles.Name, zipped_datatable, "Courses");

                                    result = xlsx.FinishExcel();
                                }
                            }
                            break;
                        default:
                        case "CSV":
                            using (CsvExportData csv = new CsvExportData())
                            {
                                // Every CSV export carries this same file name, whichever file was
                                // exported.
                                csv.FileName = "WebPreferences.csv";
                                csv.AddSheet(zipped_datatable);
                                result = csv.FinishCsv();
                            }
                            break;
                    }
                    // The log call comes after the bytes are built and while the context is still
                    // open, so an export that throws earlier is not logged as a sub-action.
                    db.StoredProcedures.NORLAVEX_Log_UserSubAction(schoolId, requestorId, authenticationSession, "WP_File.File_Export", null, null, null, fileId).RunSynchronously();
                }
            }
            catch (Exception ex)
            {
                // Failures are written to the supplied logger before being thrown on to the
                // caller.
                logger.LogError(ex, ex.Message);

                throw ex;
            }

            return result;
        }

        public static async Task<IEnumerable<byte>> File_Spreadsheet(int schoolId, int fileId, int requestorId, Guid authenticationSession)
        {
            // Declared outside the using block so the table outlives the context that filled it.
            DataTable datatable = null;

            await DataAccessSecurity.CheckWPFileAccess(fileId, requestorId);

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                IList<PM_File_Import_Spreadsheet_Result> rawData = await db.StoredProcedures.WP_File_Import_Spreadsheet(fileId, null);

                datatable = GenerateDataTable(rawData.Select(rr => new Dictionary<string, object>()
                        {
                            { "Code", rr.Code },
                            { "Email", rr.Email },
                            { "First Name", rr.FirstName },
                            { "Last Name", rr.LastName },
                            { "Field 1", rr.Field1 },
                            { "Field 2", rr.Field2 },
                            { "Field 3", rr.Field3 },
                            { "Field 4", rr.Field4 },
                            { "Preference_Count_Requested", rr.Preference_Count_Requested },
                            { "Preference_Count_Earned", rr.Preference_Count_Earned },
                            { "Preference", rr.Preference },
                            { "Rank", rr.Rank },
                            { "Exclude From Optimization", rr.ExcludeFromOptimization },
                            { "BigOptimization", rr.BigOptimization },
                            { "IntensityWeight", rr.IntensityWeight },
                        }).ToArray());
                db.StoredProcedures.NORLAVEX_Log_UserSubAction(schoolId, requestorId, authenticationSession, "WP_File.File_Spreadsheet", null, null, null, fileId).RunSynchronously();
            }

            // The table is encoded twice, with the flag false and then true, and the shorter array
            // wins: 40,000 bytes against 12,000 returns the second, and a tie returns the first.
            byte[] normal_bytes = datatable.ToExcelOrCSV(false);
            byte[] zip_bytes = datatable.ToExcelOrCSV(true);

            if (normal_bytes.Length <= zip_bytes.Length)
            {
                return normal_bytes;
            }

            return zip_bytes;
        }

        public static async Task<IEnumerable<WP_File>> FindStudentFiles(int schoolId, string studentCode, int requestorId)
        {
            // The permission check is made for the school before the context is opened.
            await DataAccessSecurity.CheckAppSchoolFunction((int)Data.Enums.AppType.WebPreferences, schoolId, 1, 739);

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, true))
            {
                var query = db.WP_Files.Where(f => f.Code == studentCode && f.CompanyID == schoolId);
                // ToListAsync runs the query before the context is disposed; rows must match the
                // student code exactly and have CompanyID equal to schoolId.
                return await query.ProjectTo<WP_File>().ToListAsync();
            }
        }
    }
}
