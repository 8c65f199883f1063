/*
 * Loads, creates and edits the student rows tied to a web-preferences file, and records changes to
 * a student's attributes as adjustment rows. AddWP_Students matches incoming items to the school's
 * students by Code. It creates or refreshes Student and Person rows, links each one to the file
 * through a WP_Student row, and adds receipts, preferences and parent email contacts.
 * UpdateWP_Students accepts students from one file only and copies the edited attributes onto the
 * stored links. When asked, it first writes a change batch and adjustment rows, merging them with
 * adjustments already stored for those students. Both methods check file access before opening a
 * context, call Log.MultiLog on that same context just before SaveChangesAsync, and return the
 * saved links re-read through WP_Student.LoadModel.
 */
using Microsoft.EntityFrameworkCore;
using System.Diagnostics.CodeAnalysis;
using SelteRia.DBData.Primary;
using SelteRia.Logging;
using SelteRia.Model.WebPreferences;
using ZenvaFen;

namespace SelteRia.Business.WebPreferences
{

    public partial class StudentData
    {
        /// <summary>
        /// Imports a set of students into file fileId. It returns the stored form of every link the
        /// set touched, whether new or already present. When ignoreEmails is true, StudentContacts
        /// is not read, so no parent contacts are added or renamed.
        /// </summary>
        internal static async Task<IEnumerable<WP_Student>> AddWP_Students(IEnumerable<WP_Student> items, int fileId, int schoolId, int requestorId, bool ignoreEmails = false)
        {
            // An empty items sequence skips the access check and the database entirely, and the
            // method returns this empty array.
            WP_Student[] results = [];
            if (items.Any())
            {
                // The access check runs before any context is created, so a request that fails it
                // never touches the database.
                await DataAccessSecurity.CheckWPFileAccess(fileId, requestorId);

                using var ctx = new TDSContext(TDSContext.ConnectionType.Primary, false, true);
                // The school-wide include query and the single save at the end can run long on a
                // large import, so the command timeout is raised to ten minutes.
                ctx.Database.SetCommandTimeout(TimeSpan.FromMinutes(10));
                // Loads every student of the school together with their contacts and the contacts'
                // email addresses. Matching by Code and the check for duplicate contact emails
                // below then work in memory, without a query per item.
                var exitsingStudents = await ctx.SchoolStudents
                    .Include(a => a.Student)
                    .ThenInclude(a => a.Person)
                    .ThenInclude(a => a.Contacts)
                    .ThenInclude(a => a.Person)
                    .ThenInclude(a => a.PersonEmailAddresses)
                    .ThenInclude(a => a.EmailAddress)
                    .Where(a => a.SchoolID == schoolId)
                    .Select(a => a.Student)
                    .ToArrayAsync();
                // Links that already tie a student to this file. A student who has one reuses it
                // instead of getting a second link.
                var exitsingLinks = await ctx.WP_Students
                    .Where(a => a.WP_FileID == fileId)
                    .ToArrayAsync();

                // addItems holds Student rows that still need inserting. addSOItems holds links
                // created in this call, and existingSOItems holds links that were reused. The last
                // two together make up the returned set.
                var addItems = new List<DBData.Primary.Model.Student>();
                var addSOItems = new List<DBData.Primary.Model.WP_Student>();
                var existingSOItems = new List<DBData.Primary.Model.WP_Student>();

                var index = 0;
                try
                {
                    // Numbering for new students continues from the school's highest Number. If
                    // the query throws, for example because the school has no students, index
                    // stays 0 and the first new student gets 1. With a maximum of 57, the next two
                    // new students get 58 and 59.
                    index = await ctx.SchoolStudents
                        .Include(a => a.Student)
                        .Where(a => a.SchoolID == schoolId)
                        .MaxAsync(a => a.Student.Number);
                }
                catch (Exception) { }

                foreach (var item in items)
                {
                    // Matches on Code only, taking the first hit. New students are never added to
                    // exitsingStudents, so a code that is new and appears twice in items produces
                    // two new Student rows.
                    var working = exitsingStudents.FirstOrDefault(a => a.Code == item.Code);
                    if (working == null)
                        working = new DBData.Primary.Model.Student()
                        {
                            Key = item.Key,
                            Person = new DBData.Primary.Model.Person()
                            {
                                OtherNames = item.PreferredName,
                                FirstName = item.FirstName,
                                MiddleName = item.MiddleName,
                                LastName = item.LastName,
                                Gender = item.Gender.GenderToShort(),
                                SchoolPeople = new List<DBData.Primary.Model.SchoolPerson>(1) { new DBData.Primary.Model.SchoolPerson() { SchoolID = schoolId } },
                                CreatedOn = DateTime.UtcNow,
                                CreatedBy = requestorId,
                                EditedOn = DateTime.UtcNow,
                                EditedBy = requestorId,
                                PersonEmailAddresses =  new List<DBData.Primary.Model.PersonEmailAddress>(1) 
                                { 
                                    new DBData.Primary.Model.PersonEmailAddress()
                                    { 
                                        // A missing email is stored as an empty address rather
                                        // than null.
                                        EmailAddress = new DBData.Primary.Model.EmailAddress()
                                        { Address = item.Email ?? "", Primary = true, CreatedOn = DateTime.UtcNow, CreatedBy = requestorId, EditedOn = DateTime.UtcNow, EditedBy = requestorId }
                                    }
                                }
                            },
                            Number = ++index,
                            SchoolStudents = new List<DBData.Primary.Model.SchoolStudent>(1) { new DBData.Primary.Model.SchoolStudent() { SchoolID = schoolId } },
                            CreatedOn = DateTime.UtcNow,
                            CreatedBy = requestorId,
                            EditedOn = DateTime.UtcNow,
                            EditedBy = requestorId
                        };

                    // For each text field, a null item value keeps the stored value, and if both
                    // are null the field becomes an empty string. For example, House null on the
                    // item with "Blue" stored stays "Blue". Gender, UnitsToAssign and UnitCutoff
                    // are copied as given, without this fallback.
                    working.Code = item.Code;
                    working.BOSCode = (item.BOSCode ?? working.BOSCode ?? "");
                    working.Person.FirstName = (item.FirstName ?? working.Person.FirstName ?? "");
                    working.Person.MiddleName = (item.MiddleName ?? working.Person.MiddleName ?? "");
                    working.Person.LastName = (item.LastName ?? working.Person.LastName ?? "");
                    working.Person.OtherNames = (item.PreferredName ?? working.Person.OtherNames ?? "");
                    working.Person.Gender = item.Gender.GenderToShort();
                    working.YearLevel = (item.YearLevel ?? working.YearLevel ?? "");
                    working.House = (item.House ?? working.House ?? "");
                    working.HomeGroup = (item.HomeGroup ?? working.HomeGroup ?? "");
                    working.RollClass = (item.RollClass ?? working.RollClass ?? "");
                    working.UnitsToAssign = item.UnitsToAssign;
                    working.UnitCutoff = item.UnitCutoff;
                    working.SpareField1 = (item.SpareField1 ?? working.SpareField1 ?? "");
                    working.SpareField2 = (item.SpareField2 ?? working.SpareField2 ?? "");
                    working.SpareField3 = (item.SpareField3 ?? working.SpareField3 ?? "");
                    // New students were numbered when they were built, so this only fills in a
                    // Number for an existing student that has none.
                    if (working.Number == 0)
                        working.Number = ++index;
                    // Importing a student always brings them out of the archive.
                    working.IsArchived = false;

                    // A StudentID of zero or less means the row has not been saved yet, so it is
                    // queued for insertion.
                    if (working.StudentID <= 0)
                        addItems.Add(working);

                    // Only a saved student can already have a link in this file. A newly built
                    // student always gets a new link.
                    var workingLink = working.StudentID > 0 ? exitsingLinks.FirstOrDefault(a => a.StudentID == working.StudentID) : null;
                    if (workingLink == null)
                    {
                        // The link takes YearLevel, House, HomeGroup and RollClass straight from
                        // the item, so nulls stay null here, unlike the fallback used on the
                        // student above.
                        workingLink = new DBData.Primary.Model.WP_Student()
                        {
                            WP_FileID = fileId,
                            YearLevel = item.YearLevel,
                            House = item.House,
                            HomeGroup = item.HomeGroup,
                            RollClass = item.RollClass,
                            UnitCutoff = item.UnitsToAssign,
                            Student = working,
                            CreatedOn = DateTime.UtcNow,
                            CreatedBy = requestorId,
                            EditedOn = DateTime.UtcNow,
                            EditedBy = requestorId
                        };
                        // New links are queued for insertion. They reference working, so they can
                        // point at a Student that has not been inserted yet.
                        addSOItems.Add(workingLink);
                    }
                    else
                    {
                        // A reused link is not inserted again, but its ID is still part of the
                        // returned results.
                        existingSOItems.Add(workingLink);
                    }

                    // Receipts are appended to the link whether it is new or reused. Their file ID
                    // comes from item.FileID rather than the fileId argument.
                    if (item.Receipts != null)
                    {
                        foreach (var subItem in item.Receipts)
                        {
                            // Each receipt gets one WP_Preference row per incoming preference,
                            // stamped with the requestor and DatesAndTimes.Now. The student-level
                            // rows above use DateTime.UtcNow instead.
                            workingLink.WP_Receipts.Add(new DBData.Primary.Model.WP_Receipt()
                            {
                                WP_FileID = item.FileID,
                                WP_Student = workingLink,
                                WP_StreamID = subItem.StreamID,
                                Type = (int)subItem.Type,
                                IsManagerOverride = subItem.IsManagerOverride,
                                WP_Preferences = subItem.Preferences.Select(a => new DBData.Primary.Model.WP_Preference()
                                {
                                    WP_FileID = item.FileID,
                                    WP_SubjectID = a.SubjectID,
                                    WP_ClassID = a.ClassID,
                                    Breach = a.Breach,
                                    CreatedBy = requestorId,
                                    CreatedOn = DatesAndTimes.Now,
                                    EditedBy = requestorId,
                                    EditedOn = DatesAndTimes.Now,
                                    Order = a.Order,
                                    Reserve = a.Reserve,
                                    Response = a.Response,
                                    Subgrid = a.Subgrid,
                                    YesNo = a.YesNo,
                                    GroupOrder = a.GroupOrder,
                                    WP_GroupID = a.GroupID,
                                    WP_GroupSubjectID = a.GroupSubjectID
                                }).ToList(),
                                CreatedBy = requestorId,
                                CreatedOn = DatesAndTimes.Now,
                                EditedBy = requestorId,
                                EditedOn = DatesAndTimes.Now,
                            });
                        }
                    }
                    if(!ignoreEmails)
                    {
                        // Numbering restarts for each student and counts only contacts that have
                        // an email. Emails "a", "" and "b" become "Parent/Caregiver 1" and
                        // "Parent/Caregiver 2".
                        var parentIndex = 0;
                        foreach (var contact in item.StudentContacts)
                        {
                            if (!string.IsNullOrEmpty(contact.EmailAddress))
                            {
                                // A contact is treated as already present when any of its email
                                // addresses exactly equals the incoming one.
                                var existing = working.Person.Contacts.FirstOrDefault(a => a.Person.PersonEmailAddresses.Any(b => b.EmailAddress.Address == contact.EmailAddress));
                                if (existing == null)
                                {
                                    // A new contact gets a Person that carries only the numbered
                                    // label and one primary email address.
                                    working.Person.Contacts.Add(new DBData.Primary.Model.Contact()
                                    {
                                        Person = new DBData.Primary.Model.Person()
                                        {
                                            FirstName = $"Parent/Caregiver {++parentIndex}",
                                            PersonEmailAddresses = new List<DBData.Primary.Model.PersonEmailAddress>(1)
                                            {
                                                new DBData.Primary.Model.PersonEmailAddress()
                                                {
                                                    EmailAddress = new DBData.Primary.Model.EmailAddress()
                                                    {
                                                        Primary = true,
                                                        Address = contact.EmailAddress
                                                    }
                                                }
                                            }
                                        }
                                    });
                                }
                                else
                                {
                                    // An existing contact is not duplicated. Its first name is
                                    // replaced with the label for its position in this import.
                                    existing.Person.FirstName = $"Parent/Caregiver {++parentIndex}";
                                }
                            }
                        }
                    }
                }

                // New students are inserted explicitly. New links are added next, and their
                // Student references tie both inserts together in one save.
                if (addItems.Any())
                    await ctx.Students.AddRangeAsync(addItems);
                if (addSOItems.Any())
                    await ctx.WP_Students.AddRangeAsync(addSOItems);

                // The log entry is written on the same context before saving, so it is stored in
                // the same SaveChangesAsync call as the students.
                await Log.MultiLog(Log.Operation.Add, Log.DataType.WPStudent, null, null, "ID", null, "{FirstName} {LastName}", "Code", "ID", items.ToArray(), requestorId, schoolId, ctx);
            
                // One save writes the students, people, emails, contacts, links, receipts and
                // preferences together.
                await ctx.SaveChangesAsync();

                // The IDs are read after the save, so new links already carry their
                // database-generated IDs here.
                var allIds = existingSOItems.Union(addSOItems).Select(a => a.ID);
                // The links are re-read and projected through LoadModel, so callers see the stored
                // state rather than the incoming items.
                results = await ctx.WP_Students.Where(a => allIds.Contains(a.ID)).Select(WP_Student.LoadModel).ToArrayAsync();
            }

            return results;
        }

        /// <summary>
        /// Wraps a single item in the batch update. It returns null if nothing comes back, for
        /// example when FileID resolves to no results.
        /// </summary>
        public static async Task<WP_Student?> UpdateWP_Student(WP_Student item, int schoolId, int requestorId)
        {
            return (await UpdateWP_Students(new[] { item }, schoolId, requestorId)).FirstOrDefault();
        }
        /// <summary>
        /// Applies edited attributes to existing links of a single file. With newChangeBatch set,
        /// it also records each changed attribute as an adjustment in a new change batch.
        /// </summary>
        public static async Task<IEnumerable<WP_Student>> UpdateWP_Students(IEnumerable<WP_Student> students, int schoolId, int requestorId, bool newChangeBatch = false)
        {
            WP_Student[] results = [];
            
            // All students must share one FileID, so more than one distinct value throws. An empty
            // input returns an empty result before the access check runs.
            var fileIds = students.Select(a => a.FileID).Distinct().ToArray();
            if(fileIds.Length > 1)
                throw new Exception("Cannot update Students from multiple files");
            if(fileIds.Length == 0)
                return [];
            var fileId = fileIds[0];

            await DataAccessSecurity.CheckWPFileAccess(fileId, requestorId);

            using var ctx = new TDSContext();
            ctx.Database.SetCommandTimeout(TimeSpan.FromMinutes(10));

            var existingAdjustments = new List<DBData.Primary.Model.WP_Adjustment>();
            // Loads every link of the file with receipts, preferences, streams and allocations, so
            // each student in the input can be found by ID in memory.
            var existingStudents = await ctx.WP_Students
                .Include(a => a.WP_Receipts).ThenInclude(a => a.WP_Preferences)
                .Include(a => a.WP_Receipts).ThenInclude(a => a.LocalPreferences)
                .Include(a => a.WP_Receipts).ThenInclude(a => a.WP_Stream)
                .Include(a => a.WP_Allocations)
                .Where(a => a.WP_FileID == fileId)
                .ToArrayAsync();

            // Starts with the new adjustments built in this call. Some are later merged into
            // stored rows and dropped from this list.
            var adjustments = new List<DBData.Primary.Model.WP_Adjustment>();

            // Without newChangeBatch no batch or adjustment rows are written, and only the
            // attribute copy below runs.
            if (newChangeBatch)
            {
                var batch = ctx.PreferenceChangeBatches.Add(new DBData.Primary.Model.PreferenceChangeBatch()
                {
                    WP_FileID = fileId,
                    Stage = (int)Model.WebPreferences.PreferenceChangeBatch.eStage.UnitAllocationAdjustment,
                    SubStage = null,
                    Type = (int)Model.WebPreferences.PreferenceChangeBatch.eType.BatchUploadStudents,
                    EditedBy = requestorId,
                    EditedOn = DateTime.UtcNow,
                    CreatedBy = requestorId,
                    CreatedOn = DateTime.UtcNow,
                }).Entity;
                // The batch is saved here so that batch.ID is generated before the adjustments
                // below copy it into PreferenceChangeBatchID. This save happens before the
                // students are validated, so the batch row stays saved even if a later student ID
                // is not found.
                await ctx.SaveChangesAsync();

                foreach (var updateItem in students)
                {
                    // A student whose ID is not among this file's links stops the whole call.
                    var existingStudent = existingStudents.FirstOrDefault(a => a.ID == updateItem.ID);
                    if (existingStudent == null)
                        throw new Exception("Element does not exist");

                    // Each changed attribute below gets its own adjustment object, built from the
                    // same base values for this student, and adds it to the list.
                    Func<DBData.Primary.Model.WP_Adjustment> newAdjustment = () => new DBData.Primary.Model.WP_Adjustment()
                    {
                        IsUndone = false,
                        PreferenceChangeBatchID = batch.ID,
                        AdjustedType = (int)WP_Adjustment.eAdjustmentType.Student,
                        InOriginalCsvBatch = false,
                        WP_FileID = fileId,
                        WP_StudentID = updateItem.ID,
                        StageNumber = batch.Stage,
                        SubStageNumber = batch.SubStage,
                        CreatedBy = requestorId,
                        CreatedOn = DateTime.UtcNow,
                        EditedBy = requestorId,
                        EditedOn = DateTime.UtcNow,
                    };

                    // Text attributes are compared with string inequality, which is
                    // case-sensitive. A YearLevel change from "10" to "11" adds one adjustment
                    // with from "10" and to "11".
                    if(existingStudent.YearLevel != updateItem.YearLevel)
                    {
                        var adjustment = newAdjustment();
                        adjustment.AdjustedFrom = (int)WP_Adjustment.eStudentAttribute.YearLevel;
                        adjustment.AdjustedFromString = existingStudent.YearLevel;
                        adjustment.AdjustedToString = updateItem.YearLevel;
                        adjustments.Add(adjustment);
                    }
                    if (existingStudent.House != updateItem.House)
                    {
                        var adjustment = newAdjustment();
                        adjustment.AdjustedFrom = (int)WP_Adjustment.eStudentAttribute.House;
                        adjustment.AdjustedFromString = existingStudent.House;
                        adjustment.AdjustedToString = updateItem.House;
                        adjustments.Add(adjustment);
                    }
                    if (existingStudent.HomeGroup != updateItem.HomeGroup)
                    {
                        var adjustment = newAdjustment();
                        adjustment.AdjustedFrom = (int)WP_Adjustment.eStudentAttribute.Homegroup;
                        adjustment.AdjustedFromString = existingStudent.HomeGroup;
                        adjustment.AdjustedToString = updateItem.HomeGroup;
                        adjustments.Add(adjustment);
                    }
                    if (existingStudent.RollClass != updateItem.RollClass)
                    {
                        var adjustment = newAdjustment();
                        adjustment.AdjustedFrom = (int)WP_Adjustment.eStudentAttribute.RollClass;
                        adjustment.AdjustedFromString = existingStudent.RollClass;
                        adjustment.AdjustedToString = updateItem.RollClass;
                        adjustments.Add(adjustment);
                    }
                    // UnitCutoff changes are recorded in the int from/to fields rather than the
                    // string ones.
                    if (existingStudent.UnitCutoff != updateItem.UnitCutoff)
                    {
                        var adjustment = newAdjustment();
                        adjustment.AdjustedFrom = (int)WP_Adjustment.eStudentAttribute.UnitCutoff;
                        adjustment.AdjustedFromInt = existingStudent.UnitCutoff;
                        adjustment.AdjustedToInt = updateItem.UnitCutoff;
                        adjustments.Add(adjustment);
                    }  
                    // Exempt changes are recorded in the bool from/to fields.
                    if (existingStudent.Exempt != updateItem.Exempt)
                    {
                        var adjustment = newAdjustment();
                        adjustment.AdjustedFrom = (int)WP_Adjustment.eStudentAttribute.Exempt;
                        adjustment.AdjustedFromBool = existingStudent.Exempt;
                        adjustment.AdjustedToBool = updateItem.Exempt;
                        adjustments.Add(adjustment);
                    }
                }

                // Finds stored adjustments in this file that belong to any student with a new
                // adjustment, either through WP_StudentID or through
                // WPStudentID_TieOrderLowestScore. A null tie value is compared as 0.
                existingAdjustments = await ctx.WP_Adjustments.Where(a => a.WP_FileID == fileId && (adjustments.Select(b => b.WP_StudentID).Contains(a.WP_StudentID) || adjustments.Select(b => b.WP_StudentID).Contains(a.WPStudentID_TieOrderLowestScore ?? 0))).ToListAsync();
                foreach (var matchingAdjustment in existingAdjustments)
                {
                    // Pairs a stored row with the first new adjustment for the same student and
                    // the same AdjustedFrom attribute code. Stored rows with no such partner are
                    // left as they are.
                    var adjustmentItem = adjustments.FirstOrDefault(a=> a.WP_StudentID == matchingAdjustment.WP_StudentID && a.AdjustedFrom == matchingAdjustment.AdjustedFrom);
                    if(adjustmentItem != null)
                    {
                        // When the stored AdjustedFrom equals the numeric value of
                        // eStepType.StudentAttribute, every from and to field of the new
                        // adjustment is copied over the stored row.
                        if (matchingAdjustment.AdjustedFrom == (int)WP_Adjustment.eStepType.StudentAttribute)
                        {
                            matchingAdjustment.AdjustedFrom = adjustmentItem.AdjustedFrom;
                            matchingAdjustment.AdjustedFromBool = adjustmentItem.AdjustedFromBool;
                            matchingAdjustment.AdjustedFromDate = adjustmentItem.AdjustedFromDate;
                            matchingAdjustment.AdjustedFromInt = adjustmentItem.AdjustedFromInt;
                            matchingAdjustment.AdjustedFromString = adjustmentItem.AdjustedFromString;
                            matchingAdjustment.AdjustedTo = adjustmentItem.AdjustedTo;
                            matchingAdjustment.AdjustedToBool = adjustmentItem.AdjustedToBool;
                            matchingAdjustment.AdjustedToDate = adjustmentItem.AdjustedToDate;
                            matchingAdjustment.AdjustedToInt = adjustmentItem.AdjustedToInt;
                            matchingAdjustment.AdjustedToString = adjustmentItem.AdjustedToString;
                        }
                        else
                        {
                            // Otherwise the rows are compared per attribute. When the stored "to"
                            // value equals the new "from" value, the new change continues the
                            // earlier one, and the new target value is carried forward. When they
                            // differ, the stored row's AdjustmentType is set to Delete.
                            if (matchingAdjustment.AdjustedFrom == (int)WP_Adjustment.eStudentAttribute.YearLevel)
                            {
                                // Example: stored "10"→"11" plus new "11"→"12" turns the stored
                                // row into "10"→"12", and the new row is dropped. Stored "10"→"11"
                                // plus new "9"→"12" marks the stored row Delete, and the new row
                                // is still inserted.
                                if (matchingAdjustment.AdjustedToString == adjustmentItem.AdjustedFromString)
                                { matchingAdjustment.AdjustedTo = adjustmentItem.AdjustedTo; matchingAdjustment.AdjustedToString = adjustmentItem.AdjustedToString; }
                                else
                                    matchingAdjustment.AdjustmentType = (int)WP_Adjustment.eAdjustmentType.Delete;
                            }
                            else if (matchingAdjustment.AdjustedFrom == (int)WP_Adjustment.eStudentAttribute.House)
                            {
                                if (matchingAdjustment.AdjustedToString == adjustmentItem.AdjustedFromString)
                                { matchingAdjustment.AdjustedTo = adjustmentItem.AdjustedTo; matchingAdjustment.AdjustedToString = adjustmentItem.AdjustedToString; }
                                else
                                    matchingAdjustment.AdjustmentType = (int)WP_Adjustment.eAdjustmentType.Delete;
                            }
                            else if (matchingAdjustment.AdjustedFrom == (int)WP_Adjustment.eStudentAttribute.Homegroup)
                            {
                                if (matchingAdjustment.AdjustedToString == adjustmentItem.AdjustedFromString)
                                { matchingAdjustment.AdjustedTo = adjustmentItem.AdjustedTo; matchingAdjustment.AdjustedToString = adjustmentItem.AdjustedToString; }
                                else
                                    matchingAdjustment.AdjustmentType = (int)WP_Adjustment.eAdjustmentType.Delete;
                            }
                            else if (matchingAdjustment.AdjustedFrom == (int)WP_Adjustment.eStudentAttribute.RollClass)
                            {

                                if (matchingAdjustment.AdjustedToString == adjustmentItem.AdjustedFromString)
                                { matchingAdjustment.AdjustedTo = adjustmentItem.AdjustedTo; matchingAdjustment.AdjustedToString = adjustmentItem.AdjustedToString; }
                                else
                                    matchingAdjustment.AdjustmentType = (int)WP_Adjustment.eAdjustmentType.Delete;
                            }
                            else if (matchingAdjustment.AdjustedFrom == (int)WP_Adjustment.eStudentAttribute.UnitCutoff)
                            {

                                // The same chaining applies to integers. Stored 4→6 plus new 6→5
                                // becomes 4→5.
                                if (matchingAdjustment.AdjustedToInt == adjustmentItem.AdjustedFromInt)
                                {
                                    matchingAdjustment.AdjustedTo = adjustmentItem.AdjustedTo;
                                    matchingAdjustment.AdjustedToInt = adjustmentItem.AdjustedToInt;
                                }
                                else
                                    matchingAdjustment.AdjustmentType = (int)WP_Adjustment.eAdjustmentType.Delete;
                            }
                            else if (matchingAdjustment.AdjustedFrom == (int)WP_Adjustment.eStudentAttribute.Exempt)
                            {

                                // For Exempt, stored false→true plus new true→false becomes
                                // false→false in one row, because the to-value is carried forward.
                                if (matchingAdjustment.AdjustedToBool == adjustmentItem.AdjustedFromBool)
                                { matchingAdjustment.AdjustedTo = adjustmentItem.AdjustedTo; matchingAdjustment.AdjustedToBool = adjustmentItem.AdjustedToBool; }
                                else
                                    matchingAdjustment.AdjustmentType = (int)WP_Adjustment.eAdjustmentType.Delete;
                            }
                        }

                        // A merged adjustment is taken out of the list, so the AddRange below
                        // inserts only adjustments that were not merged.
                        if (matchingAdjustment.AdjustmentType != (int)WP_Adjustment.eAdjustmentType.Delete)
                            adjustments.Remove(adjustmentItem);
                    }
                }
                
                // Inserts only the adjustments that were not merged into a stored row. Nothing is
                // written until the save at the end.
                await ctx.WP_Adjustments.AddRangeAsync(adjustments);
            }
            
            // This loop runs whether or not adjustments were recorded. A missing ID throws before
            // the final save, so no attribute edit or adjustment is stored. A batch saved earlier
            // remains.
            foreach (var updateItem in students)
            {
                var existingStudent = existingStudents.FirstOrDefault(a => a.ID == updateItem.ID);
                if(existingStudent == null) 
                    throw new Exception("Element does not exist");

                // Every listed attribute is overwritten, including with null, since there is no
                // fallback here.
                existingStudent.YearLevel = updateItem.YearLevel;
                existingStudent.House = updateItem.House;
                existingStudent.HomeGroup = updateItem.HomeGroup;
                existingStudent.RollClass = updateItem.RollClass;
                existingStudent.Exempt = updateItem.Exempt;
                existingStudent.UnitCutoff = updateItem.UnitCutoff;
            }

            // Logs the edit on the same context so it is stored by the save that follows.
            await Log.MultiLog(Log.Operation.Edit, Log.DataType.WPStudent, null, null, "ID", null, null, "Code", "ID", students.ToArray(), requestorId, schoolId, ctx);
            // One save writes the attribute edits, the new adjustments and any changes to merged
            // or deleted stored adjustments.
            await ctx.SaveChangesAsync();

            var ids = students.Select(a => a.ID).ToArray();
            // Returns the saved links for the requested IDs, projected through LoadModel.
            results = await ctx.WP_Students.Where(a => ids.Contains(a.ID)).Select(WP_Student.LoadModel).ToArrayAsync();

            return results;
        }
    }
}
