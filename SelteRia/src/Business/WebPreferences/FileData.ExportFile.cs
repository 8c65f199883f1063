/*
 * Builds a spreadsheet export of one school's web-preference setup or of its student preferences,
 * and returns it as bytes. A single entry method checks the option flags in a fixed order: file
 * settings, stream settings, receipts, master option constraints, sub option constraints, subgrid
 * constraints, line joins, line restrictions, SOS files, and otherwise student preferences. Only
 * the first branch whose flag is set runs. Each branch queries the database into an anonymous
 * projection and passes the rows to ExportDataTool, usually with a header dictionary, then returns
 * one table as bytes. Where a branch filters by file, a fileId of 0 widens it to every file of the
 * school.
 */
using System.Data;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.DataManagers;
using SelteRia.FileIO;
using SelteRia.FileIO.ReaderWriters;
using SelteRia.Model;
using SelteRia.Model.CourseManager;
using SelteRia.Model.IOMapping;
using SelteRia.Model.StudentOptions;
using SelteRia.Model.WebPreferences;
using ZenvaFen.Extensions;
using static SelteRia.Model.WebPreferences.WP_File;


namespace SelteRia.Business.WebPreferences
{
    public partial class FileData
    {
        /// <summary>
        /// Only one branch of the if/else chain runs, so setting both FileSettings and Receipts
        /// exports the file settings alone. schoolId scopes every query, and fileId selects one
        /// file or, when 0, all of them in the branches that apply it. requestorId is checked only
        /// in the final student-preferences branch, where 0 yields an empty array instead of a
        /// table.
        /// </summary>
        public async Task<byte[]> ExportFile(int schoolId, int fileId, WP_ExportOptions options, int requestorId, Guid authenticationSession, ILogger logger)
        {
            // export data
            TDS_School school;
            // One context serves every branch and is disposed when the chosen branch returns; the
            // student-preferences branch opens a second context for part of its joins.
            using (TDSContext db = new())
            {
                // The school row is read before any branch runs; its Name fills the School column
                // of the file settings, and its ID filters the line join and line restriction
                // queries.
                school = await db.TDS_School.FirstOrDefaultAsync(x => x.ID == schoolId);

                // max number of characters allowed in eport columns with potentitally long strings
                int maxEportStringLength = 380;

                // file settings
                if (options.FileSettings == true)
                {
                    // Keeps the school's files, or only file fileId when it is non-zero; for
                    // example fileId 0 exports every file of the school, while fileId 7 exports
                    // only file 7. Each boolean flag becomes the text "Yes" or "No", and each
                    // instruction text goes through ShortString with the 380 limit above. Rows are
                    // read without change tracking.
                    var files = await db.WP_File
                        .Where(x => x.SchoolID == schoolId && (x.ID == fileId || fileId == 0))
                        .Select(a => new
                        {
                            SchoolName = school.Name,
                            a.Name,
                            a.SubgridName,
                            a.MinUnitCutoff,
                            a.MaxUnitCutoff,
                            a.MaxSubmissions,
                            Status = a.Status ? "Yes" : "No",
                            CalculateUnitTotal = a.CalculateUnitTotal ? "Yes" : "No",
                            UseSubjectValues = a.UseSubjectValues ? "Yes" : "No",
                            AllowUnitCtBreach = a.AllowUnitCtBreach ? "Yes" : "No",
                            DisplayDescription = a.DisplayDescription ? "Yes" : "No",
                            AllowPrereqBreach = a.AllowPrereqBreach ? "Yes" : "No",
                            ViewInstructions = a.ViewInstructions ? "Yes" : "No",
                            MaintainOrder = a.MaintainOrder ? "Yes" : "No",
                            DisplayCompleted = a.DisplayCompleted ? "Yes" : "No",
                            ManagerOverride = a.ManagerOverride ? "Yes" : "No",
                            AdditionalInstructions = a.AdditionalInstructions.ShortString(maxEportStringLength),
                            SelectionInstructions = a.SelectionInstructions.ShortString(maxEportStringLength),
                            ReceiptInstructions = a.ReceiptInstructions.ShortString(maxEportStringLength),
                            OfflineInstructions = a.OfflineInstructions.ShortString(maxEportStringLength)
                        })
                        .AsNoTracking()
                        .ToListAsync();

                    // SubjectPreferences chooses between two header sets over the same rows. With
                    // it, a School column comes first, and the columns are labelled "File Name",
                    // "Maximum Submissions" and "Maintain Order". Without it there is no School
                    // header, and those columns read "Name", "Maximum Subject Preferences" and
                    // "Maintain Subject Order". Each key is a property name of the projection
                    // above, and each value is its header text.
                    EPPlusTableData preferencesFileTable = options.SubjectPreferences ?
                    ExportDataTool.CreateEPPlusTableData(new Dictionary<string, string>() {
                        { "SchoolName", "School" },
                        { "Name", "File Name" },
                        { "SubgridName", "Sub-Grid Name" },
                        { "MinUnitCutoff", "Minimum Unit Cutoff" },
                        { "MaxUnitCutoff", "Maximum Unit Cutoff" },
                        { "MaxSubmissions", "Maximum Submissions" },
                        { "Status", "Status" },
                        { "CalculateUnitTotal", "Calculate Unit Total" },
                        { "UseSubjectValues", "Use Subject Values" },
                        { "AllowUnitCtBreach", "Allow Breach on Unit Count" },
                        { "DisplayDescription", "Display Description" },
                        { "AllowPrereqBreach", "Allow Breach on Pre-Requirement" },
                        { "ViewInstructions", "Instructions Link" },
                        { "MaintainOrder", "Maintain Order" },
                        { "DisplayCompleted", "Display Completed" },
                        { "ManagerOverride", "Latest Receipt as Manager's Override" },
                        { "AdditionalInstructions", "Additional Instructions" },
                        { "SelectionInstructions", "Selection Instructions" },
                        { "ReceiptInstructions", "Receipt Instructions" },
                        { "OfflineInstructions", "Offline Instructions" }
                    }, files)
                    :
                    ExportDataTool.CreateEPPlusTableData(new Dictionary<string, string>() {
                        { "Name", "Name" },
                        { "SubgridName", "Sub-Grid Name" },
                        { "MinUnitCutoff", "Minimum Unit Cutoff" },
                        { "MaxUnitCutoff", "Maximum Unit Cutoff" },
                        { "MaxSubmissions", "Maximum Subject Preferences" },
                        { "Status", "Status" },
                        { "CalculateUnitTotal", "Calculate Unit Total" },
                        { "UseSubjectValues", "Use Subject Values" },
                        { "AllowUnitCtBreach", "Allow Breach on Unit Count" },
                        { "DisplayDescription", "Display Description" },
                        { "AllowPrereqBreach", "Allow Breach on Pre-Requirement" },
                        { "ViewInstructions", "Instructions Link" },
                        { "MaintainOrder", "Maintain Subject Order" },
                        { "DisplayCompleted", "Display Completed" },
                        { "ManagerOverride", "Latest Receipt as Manager's Override" },
                        { "AdditionalInstructions", "Additional Instructions" },
                        { "SelectionInstructions", "Selection Instructions" },
                        { "ReceiptInstructions", "Receipt Instructions" },
                        { "OfflineInstructions", "Offline Instructions" }
                    }, files);

                    preferencesFileTable.TableTitle = "Prefences - File Setup";

                    // The export holds only this table, and returning here means no later option
                    // flag is looked at.
                    return ExportDataTool.TabulatedDataToBytes(new List<EPPlusTableData>() { preferencesFileTable });
                }

                // student stream group settings
                else if (options.StudentSettings)
                {
                    // Streams are filtered by school only, so fileId has no effect in this branch;
                    // each stream's instructions are shortened with the same 380 limit.
                    var streams = await db.WP_Stream
                        .Where(x => x.SchoolID == schoolId)
                        .Select(a => new
                        {
                            a.Name,
                            a.MinUnitValue,
                            a.MaxUnitValue,
                            Instructions = a.Instructions.ShortString(maxEportStringLength),
                        })
                        .AsNoTracking()
                        .ToListAsync();

                    // The stream name appears under the "Study Stream" header, and this branch
                    // sets no table title.
                    var preferencesStudentTable = ExportDataTool.CreateEPPlusTableData(new Dictionary<string, string>() {
                        { "Name", "Study Stream" },
                        { "MinUnitValue", "Minimum Unit Value" },
                        { "MaxUnitValue", "Maximum Unit Value" },
                        { "Instructions", "Instructions" },
                    }, streams);

                    return ExportDataTool.TabulatedDataToBytes(new List<EPPlusTableData>() { preferencesStudentTable });
                }

                // receipt settings
                else if (options.Receipts == true)
                {
                    // Receipts are scoped to the school and, when fileId is non-zero, to that
                    // WP_FileID. The school and file names come through navigation properties in
                    // the projection, the three access flags become "Yes" or "No", and OpenTime
                    // and CloseTime pass through unchanged.
                    var receiptData = await db.WP_Receipt
                        .Include(x => x.Manager)
                        .Include(x => x.WP_File)
                        .Where(x => x.SchoolID == schoolId && (x.WP_FileID == fileId || fileId == 0))
                        .Select(a => new
                        {
                            a.ID,
                            SchoolName = a.School.Name,
                            Name = a.WP_File.Name,
                            Status = a.Status ? "Yes" : "No",
                            ManagerAccess = a.ManagerAccess ? "Yes" : "No",
                            StudentAccess = a.StudentAccess ? "Yes" : "No",
                            a.OpenTime,
                            a.CloseTime,
                            a.Administrator,
                            a.Organization,
                        })
                        .AsNoTracking()
                        .ToListAsync();

                    var headerDict = new Dictionary<string, string>() {
                        { "ID", "ID" },
                        { "SchoolName", "School" },
                        { "Name", "File Name" },
                        { "Status", "Status" },
                        { "ManagerAccess", "Manager Access" },
                        { "StudentAccess", "Student Access" },
                        { "OpenTime", "Window Open" },
                        { "CloseTime", "Window Close" },
                        { "Administrator", "Administrator Name" },
                        { "Organization", "Administrator Organization" }
                    };
                    var receiptsTable = ExportDataTool.CreateEPPlusTableData(headerDict, receiptData);

                    // The receipt table gets a title only when SubjectPreferences is also set;
                    // otherwise the title is an empty string.
                    receiptsTable.TableTitle = options.SubjectPreferences ? "Preferences - Receipt Setup" : "";

                    return ExportDataTool.TabulatedDataToBytes(new List<EPPlusTableData>() { receiptsTable });
                }

                // options constraints
                else if (options.OptionConstraintsMaster == true)
                {

                    // Only top-level options, those with no WP_ParentID, are exported here. fileId
                    // is not applied, so every master option of the school appears. Subjects is a
                    // correlated subquery that collects the names of the options whose IDs appear
                    // in this option's Items and joins them with commas; Items holding two IDs
                    // yields those two names separated by a comma.
                    var constraints = await db.WP_Option
                        .Where(x => x.SchoolID == schoolId && x.WP_ParentID == null)
                        .Select(a => new
                        {
                            a.ID,
                            SchoolName = a.School.Name,
                            a.Name,
                            a.Code,
                            Subjects = string.Join(",", db.WP_Option.Where(x => a.Items.Contains(x.ID)).Select(x => x.Name)),
                        })
                        .AsNoTracking()
                        .ToListAsync();

                    var headerDict = new Dictionary<string, string>()
                    {
                        { "ID", "ID" },
                        { "SchoolName", "School" },
                        { "Name", "Name" },
                        { "Code", "Code" },
                        { "Subjects", "Subjects" }
                    };

                    var constraintsTable = ExportDataTool.CreateEPPlusTableData(headerDict, constraints);

                    // The target-typed new() builds the one-element table list the byte conversion
                    // takes.
                    return ExportDataTool.TabulatedDataToBytes(new() { constraintsTable });

                }

                else if (options.OptionConstraintsSub == true)
                {

                    // This is the counterpart of the master branch for child options, those with
                    // WP_ParentID set, again for the whole school regardless of fileId. It builds
                    // the same comma-joined Subjects column and adds a Constraint column with the
                    // Code of the option's WP_PrimaryConstraint.
                    var constraints = await db.WP_Option
                        .Where(x => x.SchoolID == schoolId && x.WP_ParentID != null)
                        .Select(a => new
                        {
                            a.ID,
                            SchoolName = a.School.Name,
                            a.Name,
                            a.Code,
                            Subjects = string.Join(",", db.WP_Option.Where(x => a.Items.Contains(x.ID)).Select(x => x.Name)),
                            Constraint = a.WP_PrimaryConstraint.Code
                        })
                        .AsNoTracking()
                        .ToListAsync();

                    var headerDict = new Dictionary<string, string>()
                    {
                        { "ID", "ID" },
                        { "SchoolName", "School" },
                        { "Name", "Name" },
                        { "Code", "Code" },
                        { "Subjects", "Subjects" },
                        { "Constraint", "Configured in Constraint" }
                    };

                    var constraintsTable = ExportDataTool.CreateEPPlusTableData(headerDict, constraints);

                    return ExportDataTool.TabulatedDataToBytes(new() { constraintsTable });

                }

                // subgrid constraints
                else if (options.SubGridConstraints == true)
                {

                    // GroupJoin pairs each subgrid constraint with the options whose
                    // WP_PrimaryConstraintID is its ID, and it keeps constraints that have none.
                    // ConstraintOption names the first option in the same file whose parent is the
                    // constraint's WP_Option_ParentID. OneSubject gathers the restriction IDs of
                    // the grouped options and keeps those that are IDs of subgrid constraints on
                    // the constraint's own option. It then removes the constraint's own
                    // restriction IDs and says "Yes" if any remain. For example, restrictions
                    // {1,2,3}, option constraints {2,3,5} and own {3} leave {2}, so the answer is
                    // "Yes".
                    var constraints = db.WP_SubgridConstraint
                        .GroupJoin(db.WP_Option,
                        wp_subgrid => wp_subgrid.ID,
                        wp_option => wp_option.WP_PrimaryConstraintID,
                        (WP_SubgridConstraint, WP_Option) => new { WP_Option, WP_SubgridConstraint })
                        .Where(x => x.WP_SubgridConstraint.SchoolID == schoolId && (x.WP_SubgridConstraint.WP_FileID == fileId || fileId == 0))
                        .Select(a => new
                        {
                            ID = a.WP_SubgridConstraint.ID,
                            SchoolName = a.WP_SubgridConstraint.School.Name,
                            FileName = a.WP_SubgridConstraint.WP_File.Name,
                            SubgridConstraint = a.WP_SubgridConstraint.Name,
                            StudyStream = a.WP_SubgridConstraint.WP_Stream.Name,
                            LineNumber = a.WP_SubgridConstraint.LineNumber,
                            LineName = "Line " + a.WP_SubgridConstraint.LineNumber,
                            MaxLineItems = a.WP_SubgridConstraint.MaxLineItems,
                            Rule = a.WP_SubgridConstraint.Rule,
                            ConstraintOption = db.WP_Option
                                .Where(x => x.WP_File.ID == a.WP_SubgridConstraint.WP_File.ID && x.WP_ParentID == a.WP_SubgridConstraint.WP_Option_ParentID && a.WP_SubgridConstraint.WP_Option.WP_SubgridConstraints.Any(x => x.WP_OptionID == a.WP_SubgridConstraint.WP_Option_ParentID))
                                .Select(x => x.Name)
                                .First(),
                            JoinLine = a.WP_SubgridConstraint.WP_SubgridConstraintJoin_Line.LineNumber,
                            Join = a.WP_SubgridConstraint.WP_SubgridConstraintJoin_Line.Join,
                            SelectionDepth = a.WP_SubgridConstraint.SelectionDepth,
                            OneSubject = (a.WP_Option.SelectMany(o => o.WP_OptionSubgridConstraintRestrictions).Select(x => x.SubgridConstraintRestrictionID).Intersect(a.WP_SubgridConstraint.WP_Option.WP_SubgridConstraints.Select(x => x.ID)).Except(a.WP_SubgridConstraint.WP_OptionSubgridConstraintRestrictions.Select(x => x.SubgridConstraintRestrictionID)).Any()) ? "Yes" : "No"
                        })
                        .AsNoTracking()
                        .ToListAsync()
                        .Result;

                    var reformConstraints = constraints
                        .Select(a => new
                        {
                            a.ID,
                            a.SchoolName,
                            a.FileName,
                            a.SubgridConstraint,
                            a.StudyStream,
                            a.LineNumber,
                            a.LineName,
                            a.MaxLineItems,
                            a.Rule,
                            a.ConstraintOption,
                            Join = $"{string.Join(", ", constraints.Where(b => b.LineNumber == a.JoinLine && b.LineNumber != a.LineNumber).Select(c => "L" + c.LineNumber).DefaultIfEmpty("None"))} " + (a.Join == true ? "- inclusively" : "- exclusively"),
                            a.SelectionDepth,
                            a.OneSubject
                        });

                    var headerDict = new Dictionary<string, string>()
                    {
                        { "ID", "ID" },
                        { "SchoolName", "School" },
                        { "FileName", "File Name" },
                        { "SubgridConstraint", "Constraint Name" },
                        { "StudyStream", "Study Stream" },
                        { "LineNumber", "Line Number" },
                        { "LineName", "Line Name" },
                        { "MaxLineItems", "Max Line Items" },
                        { "Rule", "Rule" },
                        { "ConstraintOption", "Constraint Option" },
                        { "Join", "Join" },
                        { "SelectionDepth", "Selection Depth" },
                        { "OneSubject", "Select One Subject" }
                    };

                    var constraintsTable = ExportDataTool.CreateEPPlusTableData(headerDict, reformConstraints);

                    return ExportDataTool.TabulatedDataToBytes(new() { constraintsTable });
                }

                // line joins
                else if (options.LineJoins == true)
                {

                    // Line joins are limited to files of the school read at the start, compared
                    // through WP_File.SchoolID, and to one file when fileId is non-zero.
                    // HasGroupID and HasRestrictionID hold the line number's raw WP_GroupID and
                    // WP_RestrictionID values rather than Yes/No text. Join holds the stored
                    // Inclusive value, and JoinLine is the number of the joined line.
                    var joins = await db.WP_Line_Join
                        .Where(x => x.WP_File.SchoolID == school.ID && (x.WP_FileID == fileId || fileId == 0))
                        .Select(a => new
                        {
                            a.ID,
                            SchoolName = a.School.Name,
                            FileName = a.WP_File.Name,
                            StudyStream = a.WP_Stream.Name,
                            LineNumber = a.WP_LineNumber.LineNumber,
                            LineName = "Line " + a.WP_LineNumber.LineNumber,
                            HasGroupID = a.WP_LineNumber.WP_GroupID,
                            HasRestrictionID = a.WP_LineNumber.WP_RestrictionID,
                            JoinLine = a.WP_LineNumberJoin.LineNumber,
                            Join = a.Inclusive,
                        })
                        .AsNoTracking()
                        .ToListAsync();

                    var headerDict = new Dictionary<string, string>()
                    {
                        { "ID", "ID" },
                        { "SchoolName", "School" },
                        { "FileName", "File Name" },
                        { "StudyStream", "Study Stream" },
                        { "LineNumber", "Line Number" },
                        { "LineName", "Line Name" },
                        { "HasGroupID", "Has Group ID" },
                        { "HasRestrictionID", "Has Restriction ID" },
                        { "JoinLine", "Join Line" },
                        { "Join", "Join" },

                    };

                    var constraintsTable = ExportDataTool.CreateEPPlusTableData(headerDict, joins);

                    return ExportDataTool.TabulatedDataToBytes(new() { constraintsTable });
                }

                // line restrictions
                else if (options.LineRestrictions == true)
                {

                    // Line restrictions are filtered the same way as line joins. ConstraintOption
                    // repeats the subgrid lookup, starting from the restriction's line number: it
                    // takes the first option in that line's file whose parent is the line's
                    // WP_Option_ParentID. LinesConnected joins with commas the WP_LineNumberID of
                    // every line restriction that shares this row's restriction, this row
                    // included. Two rows under one restriction, on line-number IDs 11 and 12, both
                    // show those two IDs, in an order the query does not fix.
                    var restrictions = await db.WP_Line_Restriction
                        .Where(x => x.WP_File.SchoolID == school.ID && (x.WP_FileID == fileId || fileId == 0))
                        .Select(a => new
                        {
                            a.ID,
                            SchoolName = a.School.Name,
                            FileName = a.WP_File.Name,
                            RestrictionName = a.Name,
                            StudyStream = a.WP_Stream.Name,
                            LineNumber = a.WP_LineNumber.LineNumber,
                            LineName = "Line " + a.WP_LineNumber.LineNumber,
                            LineConstraintMax = a.MaxLineItems,
                            Rule = a.Rule,
                            ConstraintOption = db.WP_Option
                                .Where(x => x.WP_File.ID == a.WP_LineNumber.WP_File.ID && x.WP_ParentID == a.WP_LineNumber.WP_Option_ParentID && a.WP_LineNumber.WP_Option.WP_LineNumbers.Any(x => x.WP_OptionID == a.WP_LineNumber.WP_Option_ParentID))
                                .Select(x => x.Name)
                                .First(),
                            LinesConnected = string.Join("", string.Join(',', db.WP_Line_Restriction.Where(x => x.WP_RestrictionID == a.WP_Restriction.ID).Select(x => x.WP_LineNumberID)))
                        })
                        .AsNoTracking()
                        .ToListAsync();


                    var headerDict = new Dictionary<string, string>()
                    {
                        { "ID", "ID" },
                        { "SchoolName", "School" },
                        { "FileName", "File Name" },
                        { "RestrictionName", "Restriction Name" },
                        { "StudyStream", "Study Stream" },
                        { "LineNumber", "Line Number" },
                        { "LineName", "Line Name" },
                        { "LineConstraintMax", "Line Constraint Max" },
                        { "Rule", "Rule" },
                        { "ConstraintOption", "Constraint Option" },
                        { "LinesConnected", "Lines Connected" }
                    };

                    var constraintsTable = ExportDataTool.CreateEPPlusTableData(headerDict, restrictions);

                    return ExportDataTool.TabulatedDataToBytes(new() { constraintsTable });
                }

                // SOS
                else if (options.SOSTabs == true)
                {

                    // SOS files are filtered by TDS_SchoolID only. Their boolean settings and
                    // Instructions are projected as stored, without the Yes/No conversion or the
                    // 380-character shortening used by the web-preference branches.
                    var sosFiles = await db.SO_File
                        .Where(x => x.TDS_SchoolID == schoolId)
                        .Select(a => new
                        {
                            a.ID,
                            a.Name,
                            a.Status,
                            Constraints = string.Join(",", db.SO_CompositeCategory.Where(x => x.WP_File.TDS_SchoolID == schoolId && x.WP_File.Status == true).Select(x => x.Name)),
                            HasCompositeCategories = a.HasCompositeCategories,
                            HasMultipleCombinations = a.HasMultipleCombinations,
                            HasAlwaysWarningPrompt = a.HasAlwaysWarningPrompt,
                            HasMultipleWarningPrompt = a.HasMultipleWarningPrompt,
                            Instructions = a.Instructions,
                        })
                        .AsNoTracking()
                        .ToListAsync();

                    var headerDict = new Dictionary<string, string>()
                    {
                        { "ID", "ID" },
                        { "Name", "Name" },
                        { "HasWarnings", "Has Warning" },
                        { "Status", "Status" },
                        { "Instructions", "Instructions" },
                        { "HasMulitpleCombinations", "Multiple Combo" },
                        { "HasCompositeCategories", "Composite Categories" },
                        { "Constraints", "Constraints" }
                    };


                    var sosFilesTable = ExportDataTool.CreateEPPlusTableData(headerDict, sosFiles);

                    return ExportDataTool.TabulatedDataToBytes(new() { sosFilesTable });
                }

                //student preferences
                else
                {
                    // This fallback runs when no earlier flag is set, and a requestorId of 0 ends
                    // it at once with an empty byte array.
                    if (requestorId == 0)
                        return new byte[] { };

                    // receipt data that will be used to iterate over and include in export
                    var receipts = await db.WP_Receipt
                        .Where(x => x.SchoolID == schoolId && (x.WP_FileID == fileId || fileId == 0))
                        .OrderBy(x => x.ID)
                        .ToListAsync();

                    // dbSub supplies preferences, subjects and streams, while students and people
                    // come from db. The first source is the in-memory receipts list, so the query
                    // runs as LINQ to Objects: each joined table is read in full under its own
                    // Where filter and matched in memory. Receipts join students on file, and
                    // students join people. Preferences match on receipt ID and student code, and
                    // subjects on code and file. Streams are a left join, so a student without a
                    // stream keeps the row. The inner joins drop a student with no matching
                    // preference or subject.
                    await using (TDSContext dbSub = new())
                    {
                        // define query and populate
                        var dataQuery = (from receipt in receipts
                                         join student in db.Student.Where(x => x.SchoolID == schoolId)
                                         on receipt.WP_FileID equals student.WP_FileID
                                         join person in db.Person.Where(x => x.SchoolID == schoolId)
                                         on student.PersonID equals person.ID
                                         join preference in dbSub.WP_Preference
                                         on new { receipt.ID, student.Code } equals new { ID = preference.WP_ReceiptID, preference.Code }
                                         join subject in dbSub.Subject
                                         on new { Code = preference.Subject_Code, receipt.WP_FileID } equals new { subject.Code, WP_FileID = (int?)subject.WP_FileID }
                                         join stream in dbSub.WP_Stream
                                         on student.WP_StreamID equals stream.ID into streamSubGroup
                                         from stream in streamSubGroup.DefaultIfEmpty()
                                         orderby receipt.ID, person.LastName, person.FirstName, preference.Subject_Code
                                         select new
                                         {
                                             // Each row keeps whole entities for the projection
                                             // below. Rows are ordered by receipt ID, then last
                                             // name, first name and subject code, and the
                                             // ExistsStream filter that follows runs in memory and
                                             // keeps that order.
                                             Student = student,
                                             Person = person,
                                             Receipt = receipt,
                                             StudyStream = stream,
                                             Preference = preference,
                                             Subject = subject
                                         })
                                         .Where(x => x.Subject.ExistsStream == true) // exclude subjects that are not in the stream WP file
                                         .ToList();

                        // one row per student preference with the submission number of its receipt
                        var resultSet = dataQuery
                            .Select(a => new
                            {
                                Student = a.Student.Code,
                                StudentFirstName = a.Person.FirstName,
                                StudentOtherNames = a.Person.OtherNames,
                                StudentMiddleName = a.Person.MiddleName,
                                StudentLastName = a.Person.LastName,
                                Subject_Name = a.Subject.Name,
                                Subject_Code = a.Subject.Code,
                                Preference = a.Preference.Order + 1,
                                Reserve = a.Preference.Reserve ? "Yes" : "No",
                                Override = a.Receipt.IsManagerOverride,
                                WP_GroupID = a.Preference.WP_GroupID,
                                Subgrid = a.Preference.Subgrid,
                                Streamname = a.StudyStream?.Name ?? "",
                                SubmissionNo = receipts.IndexOf(receipts.First(b => b.ID == a.Receipt.ID)) + 1
                            })
                            .ToList();

                        // In the rows passed here, Preference is Order + 1, so a stored order of 0
                        // shows as 1, and Streamname is an empty string when there is no stream.
                        // SubmissionNo is the 1-based position of the row's receipt in the
                        // ID-ordered receipts list; with receipt IDs 4, 9 and 15, every preference
                        // of receipt 9 gets submission 2. Unlike the other branches, no header
                        // dictionary is passed.
                        var tableData = ExportDataTool.PipeLineJoinToolTable(resultSet);

                        // Both contexts are disposed as this return leaves their using blocks.
                        return ExportDataTool.TabulatedDataToBytes(new() { tableData });
                    }
                }
            }
        }
    }
}
