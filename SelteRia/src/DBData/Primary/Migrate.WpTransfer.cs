/*
 * Copies rows that belong to batches of user ids from a legacy database, read through a second
 * TDSContext, into the database named by dbName. A separate method inserts a single School row.
 * Wp_Transfer, One_Transfer and Two_Transfer share one shape. Each opens a target context and a
 * transaction, walks the int[] batches from Extensions.GetCombinations, and opens a fresh legacy
 * context per batch. It then runs weighted stages that call legacyGetQueryableToMigrate once per
 * table with a user-id filter, a field-by-field copy and a callback that adds the copy to the
 * target set, saving after every table. All saves in one method share a single transaction, which
 * is committed only after the last batch; any exception rolls it back and is rethrown. Some stages
 * first save a Subject, Student, Teacher or Faculty table, then use the saved ids to widen the
 * filter of the table that depends on it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design.Serialization;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using SelteRia.DBData.Primary.Model;
using System.Collections;

namespace SelteRia.DBData.Primary
{
    public partial class Migrate
    {
        /// <summary>
        /// Copies the WP tables for a set of user ids in five stages per batch. The stages are
        /// files; subjects, lines, classes and constraints; groups, rules and streams; students and
        /// restricted classes; then receipts, preferences and parent confirmations.
        /// </summary>
        public static async Task Wp_Transfer(
            string dbName,
            string primaryDatabase,
            int schoolId,
            IEnumerable<int> userIds = null
       )
        {
            // A null or empty list returns before any context or transaction is created, so
            // nothing is opened or written. Count() walks the sequence once just to make this
            // test.
            if (userIds == null || userIds.Count() == 0)
                return;

            // Holds the sum of the weights of the stages already run in the current batch; a stage
            // runs only while that sum is at or below its threshold.
            double stageProgress;

            using TDSContext newContext = new TDSContext(dbName);
            using IDbContextTransaction trans = newContext.Database.BeginTransaction();
            // Every save below goes through newContext and so into the transaction just begun. An
            // exception in a later batch therefore also discards the rows written for earlier
            // batches.
            try
            {
                // stageProgress is set back to 0 at the start of every user group, so each
                // threshold test sees only the stages already run for that group. One full pass
                // through the five stages adds 1 + 4 + 4 + 6 + 5 = 20.
                stageProgress = 0;
                // Each int[] yielded is one batch of user ids, and every filter in this loop tests
                // membership in that batch. The legacy context opened in the body is disposed at
                // the end of each iteration because of its using declaration.
                foreach (int[] userIdGroup in Extensions.GetCombinations(userIds))
                {
                    // Traced with the weights used below: 0 ≤ 15, then 1 ≤ 30, 5 ≤ 45, 9 ≤ 60 and
                    // 15 ≤ 75. So with these numbers every stage runs for every batch.
                    stageProgress = 0;
                    using TDSContext legacyContext = new TDSContext(primaryDatabase, true, false);

                    //WP_File & WP_FileUser
                    if (stageProgress <= 15.0)
                    {
                        // The first lambda keeps rows whose UserID is in the batch, the second
                        // builds a WP_File copy, and the third adds that copy to
                        // newContext.WP_Files. The three dates go through ToUniversalTime, which
                        // treats a Local or Unspecified Kind as local time (09:00 at UTC+10
                        // becomes 23:00 the day before) and returns a Utc value unchanged.
                        IEnumerable<WP_File> newRowsFile = await legacyGetQueryableToMigrate<WP_File, int>(legacyContext,
                                                        dataRow => userIdGroup.Contains(dataRow.UserID),
                                                        dataRow => new WP_File
                                                        {
                                                            File_ID = dataRow.File_ID,
                                                            FileName = dataRow.FileName,
                                                            OriginalFileName = dataRow.OriginalFileName,
                                                            ListId = dataRow.ListId,
                                                            FileSize = dataRow.FileSize,
                                                            ContentType = dataRow.ContentType,
                                                            Description = dataRow.Description,
                                                            Processed = dataRow.Processed,
                                                            AuditYear = dataRow.AuditYear,
                                                            IsStaging = dataRow.IsStaging,
                                                            DateTimeUploaded = dataRow.DateTimeUploaded.ToUniversalTime(),
                                                            UserID = dataRow.UserID,
                                                            SchoolID = dataRow.SchoolID,
                                                            ConfirmedByParent = dataRow.ConfirmedByParent,
                                                            ConfirmedDate = dataRow.ConfirmedDate.ToUniversalTime(),
                                                            ConfirmedByUserId = dataRow.ConfirmedByUserId,
                                                            OverriddenByParent = dataRow.OverriddenByParent,
                                                            OverriddenDate = dataRow.OverriddenDate.ToUniversalTime(),
                                                            OverriddenByUserId = dataRow.OverriddenByUserId,
                                                            LastUserId = dataRow.LastUserId,
                                                        },
                                                        dataRow => newContext.WP_Files.Add(dataRow));
                        // Writes the file rows inside the transaction before WP_FileUser rows,
                        // which carry a File_ID, are added.
                        await newContext.SaveChangesAsync();

                        // Same pattern for WP_FileUser; only the four id columns are copied, and
                        // no dates need converting.
                        IEnumerable<WP_FileUser> newRowsUser = await legacyGetQueryableToMigrate<WP_FileUser, int>(legacyContext,
                                                        dataRow => userIdGroup.Contains(dataRow.UserID),
                                                        dataRow => new WP_FileUser
                                                        {
                                                            File_UserID = dataRow.File_UserID,
                                                            File_ID = dataRow.File_ID,
                                                            UserID = dataRow.UserID,
                                                            SchoolID = dataRow.SchoolID,
                                                        },
                                                        dataRow => newContext.WP_FileUsers.Add(dataRow));
                        // Saving after each table means a row that fails to insert stops the
                        // method at this table, and the catch then rolls back everything written
                        // so far.
                        await newContext.SaveChangesAsync();

                        // Weight of the file stage; the batch total becomes 1, which passes the
                        // next test against 30.
                        stageProgress += 1.0;
                    }
                    // A parameterless GC.Collect forces an immediate, blocking collection of all
                    // generations. Objects still referenced, such as entities newContext is still
                    // tracking, are not freed by it.
                    GC.Collect();

                    //WP_Subject, WP_Line, WP_Class, WP_Constraint, WP_ConstraintSubject
                    if (stageProgress <= 30.0)
                    {
                        // Subject rows are copied here with all nine fields. One_Transfer and
                        // Two_Transfer, by contrast, build each new Subject from SubjectID alone.
                        // Note this entity's filter reads UserId rather than UserID.
                        IEnumerable<Subject> newRowsSubject = await legacyGetQueryableToMigrate<Subject, int>(legacyContext,
                                                        dataRow => userIdGroup.Contains(dataRow.UserId),
                                                        dataRow => new Subject
                                                        {
                                                            SubjectID = dataRow.SubjectID,
                                                            UserId = dataRow.UserId,
                                                            SubjectName = dataRow.SubjectName,
                                                            Description = dataRow.Description,
                                                            SubjectGroupId = dataRow.SubjectGroupId,
                                                            Shared = dataRow.Shared,
                                                            SortOrder = dataRow.SortOrder,
                                                            Active = dataRow.Active,
                                                            Linear = dataRow.Linear,
                                                        },
                                                        dataRow => newContext.Subjects.Add(dataRow));
                        // Subjects are written before WP_Subject rows, which carry a SubjectID.
                        await newContext.SaveChangesAsync();

                        // WP_Subject copies carry LINE_ID, while the WP_Line copies below carry
                        // WP_SubjectID, so these two tables hold each other's ids; WP_Subject is
                        // saved first in this stage.
                        IEnumerable<WP_Subject> newRowsWpSubject = await legacyGetQueryableToMigrate<WP_Subject, int>(legacyContext,
                                                        dataRow => userIdGroup.Contains(dataRow.UserID),
                                                        dataRow => new WP_Subject
                                                        {
                                                            WP_SubjectID = dataRow.WP_SubjectID,
                                                            SubjectID = dataRow.SubjectID,
                                                            UserID = dataRow.UserID,
                                                            SortOrder = dataRow.SortOrder,
                                                            LINE_ID = dataRow.LINE_ID,
                                                            Existing_SubjectID = dataRow.Existing_SubjectID,
                                                            Do_Not_Import = dataRow.Do_Not_Import,
                                                            New = dataRow.New,
                                                        },
                                                        dataRow => newContext.WP_Subjects.Add(dataRow));
                        // Writes the WP_Subject rows before the WP_Line rows that point back at
                        // them through WP_SubjectID are added.
                        await newContext.SaveChangesAsync();

                        // Copies each line's Seats, Periods, Leadtime and Locked values as they
                        // are, together with the two ids and the owning UserID.
                        IEnumerable<WP_Line> newRowsLine = await legacyGetQueryableToMigrate<WP_Line, int>(legacyContext,
                                                        dataRow => userIdGroup.Contains(dataRow.UserID),
                                                        dataRow => new WP_Line
                                                        {
                                                            LINE_ID = dataRow.LINE_ID,
                                                            WP_SubjectID = dataRow.WP_SubjectID,
                                                            Description = dataRow.Description,
                                                            Seats = dataRow.Seats,
                                                            Periods = dataRow.Periods,
                                                            Leadtime = dataRow.Leadtime,
                                                            Locked = dataRow.Locked,
                                                            UserID = dataRow.UserID,
                                                        },
                                                        dataRow => newContext.WP_Lines.Add(dataRow));
                        // Lines are saved before classes and constraints are read for the same
                        // batch.
                        await newContext.SaveChangesAsync();

                        // WP_Class copies keep ClassID and TeacherID as found in the legacy row;
                        // Constraint and RestrictedClass rows later in this method carry the
                        // WP_ClassID set here.
                        IEnumerable<WP_Class> newRowsClass = await legacyGetQueryableToMigrate<WP_Class, int>(legacyContext,
                                                        dataRow => userIdGroup.Contains(dataRow.UserID),
                                                        dataRow => new WP_Class
                                                        {
                                                            WP_ClassID = dataRow.WP_ClassID,
                                                            ClassID = dataRow.ClassID,
                                                            TeacherID = dataRow.TeacherID,
                                                            Locked = dataRow.Locked,
                                                            MoveTeacher = dataRow.MoveTeacher,
                                                            UserID = dataRow.UserID,
                                                        },
                                                        dataRow => newContext.WP_Classs.Add(dataRow));
                        // Classes are written before constraints, whose copies include a
                        // WP_ClassID.
                        await newContext.SaveChangesAsync();

                        // Constraint copies keep the IsClassSplit, MoveTeacher, Excluded and
                        // Locked flags unchanged.
                        IEnumerable<WP_Constraint> newRowsConstraint = await legacyGetQueryableToMigrate<WP_Constraint, int>(legacyContext,
                                                        dataRow => userIdGroup.Contains(dataRow.UserID),
                                                        dataRow => new WP_Constraint
                                                        {
                                                            Constraint_ID = dataRow.Constraint_ID,
                                                            WP_ClassID = dataRow.WP_ClassID,
                                                            IsClassSplit = dataRow.IsClassSplit,
                                                            MoveTeacher = dataRow.MoveTeacher,
                                                            Excluded = dataRow.Excluded,
                                                            Locked = dataRow.Locked,
                                                            UserID = dataRow.UserID,
                                                        },
                                                        dataRow => newContext.WP_Constraints.Add(dataRow));
                        // Constraints are saved ahead of WP_ConstraintSubject, whose rows carry a
                        // Constraint_ID.
                        await newContext.SaveChangesAsync();

                        // Link rows pairing a Subject_ID with a Constraint_ID; only the ids and
                        // owning UserID are copied.
                        IEnumerable<WP_ConstraintSubject> newRowsConstraintSubject = await legacyGetQueryableToMigrate<WP_ConstraintSubject, int>(legacyContext,
                                                        dataRow => userIdGroup.Contains(dataRow.UserID),
                                                        dataRow => new WP_ConstraintSubject
                                                        {
                                                            Constraint_SubjectID = dataRow.Constraint_SubjectID,
                                                            Subject_ID = dataRow.Subject_ID,
                                                            Constraint_ID = dataRow.Constraint_ID,
                                                            UserID = dataRow.UserID,
                                                        },
                                                        dataRow => newContext.WP_ConstraintSubjects.Add(dataRow));
                        // Last save of the second stage; the whole subject and class block for
                        // this batch is now written within the transaction.
                        await newContext.SaveChangesAsync();

                        // Adds 4; the batch total goes from 1 to 5, which is under the 45
                        // threshold of the group stage.
                        stageProgress += 4.0;
                    }
                    // Same forced full collection, run between the second and third stages.
                    GC.Collect();

                    //WP_Group, WP_Rule, WP_Stream
                    if (stageProgress <= 45.0)
                    {
                        // WP_Group rows come first in this stage because the WP_GroupSubject,
                        // WP_RuleGroup and WP_StreamGroup copies below all carry a WP_GroupID.
                        IEnumerable<WP_Group> newRowsGroup = await legacyGetQueryableToMigrate<WP_Group, int>(legacyContext,
                                                        dataRow => userIdGroup.Contains(dataRow.UserID),
                                                        dataRow => new WP_Group
                                                        {
                                                            WP_GroupID = dataRow.WP_GroupID,
                                                            GroupID = dataRow.GroupID,
                                                            UserID = dataRow.UserID,
                                                            Extracted = dataRow.Extracted,
                                                            Employee = dataRow.Employee,
                                                        },
                                                        dataRow => newContext.WP_Groups.Add(dataRow));
                        // Groups are written before the rows that name a WP_GroupID are added.
                        await newContext.SaveChangesAsync();

                        // Pairs a SubjectID with a WP_GroupID for each row in the batch.
                        IEnumerable<WP_GroupSubject> newRowsGroupSubject = await legacyGetQueryableToMigrate<WP_GroupSubject, int>(legacyContext,
                                                        dataRow => userIdGroup.Contains(dataRow.UserID),
                                                        dataRow => new WP_GroupSubject
                                                        {
                                                            Group_SubjectID = dataRow.Group_SubjectID,
                                                            SubjectID = dataRow.SubjectID,
                                                            WP_GroupID = dataRow.WP_GroupID,
                                                            UserID = dataRow.UserID,
                                                        },
                                                        dataRow => newContext.WP_GroupSubjects.Add(dataRow));
                        // Saves the group-subject links before the rule tables are read.
                        await newContext.SaveChangesAsync();

                        // WP_Rule copies hold only the rule flags and UserID; the links to classes
                        // and groups live in the three tables that follow.
                        IEnumerable<WP_Rule> newRowsRule = await legacyGetQueryableToMigrate<WP_Rule, int>(legacyContext,
                                                        dataRow => userIdGroup.Contains(dataRow.UserID),
                                                        dataRow => new WP_Rule
                                                        {
                                                            Rule_ID = dataRow.Rule_ID,
                                                            IsClassSplit = dataRow.IsClassSplit,
                                                            MoveTeacher = dataRow.MoveTeacher,
                                                            Excluded = dataRow.Excluded,
                                                            UserID = dataRow.UserID,
                                                        },
                                                        dataRow => newContext.WP_Rules.Add(dataRow));
                        // Rules are written before WP_RuleParent, WP_RuleChild and WP_RuleGroup,
                        // which each carry a Rule_ID.
                        await newContext.SaveChangesAsync();

                        // Parent links tie a Rule_ID to a WP_ClassID; the classes were saved in
                        // the previous stage of this batch.
                        IEnumerable<WP_RuleParent> newRowsRuleParent = await legacyGetQueryableToMigrate<WP_RuleParent, int>(legacyContext,
                                                        dataRow => userIdGroup.Contains(dataRow.UserID),
                                                        dataRow => new WP_RuleParent
                                                        {
                                                            Rule_ParentID = dataRow.Rule_ParentID,
                                                            WP_ClassID = dataRow.WP_ClassID,
                                                            Rule_ID = dataRow.Rule_ID,
                                                            UserID = dataRow.UserID,
                                                        },
                                                        dataRow => newContext.WP_RuleParents.Add(dataRow));
                        // Saves the parent links before the child links are read.
                        await newContext.SaveChangesAsync();

                        // Child links have the same shape as the parent links: a Rule_ID, a
                        // WP_ClassID and the owning UserID.
                        IEnumerable<WP_RuleChild> newRowsRuleChild = await legacyGetQueryableToMigrate<WP_RuleChild, int>(legacyContext,
                                                        dataRow => userIdGroup.Contains(dataRow.UserID),
                                                        dataRow => new WP_RuleChild
                                                        {
                                                            Rule_ChildID = dataRow.Rule_ChildID,
                                                            WP_ClassID = dataRow.WP_ClassID,
                                                            Rule_ID = dataRow.Rule_ID,
                                                            UserID = dataRow.UserID,
                                                        },
                                                        dataRow => newContext.WP_RuleChilds.Add(dataRow));
                        // Saves the child links within the transaction.
                        await newContext.SaveChangesAsync();

                        // Group links tie a Rule_ID to a WP_GroupID saved earlier in this stage.
                        IEnumerable<WP_RuleGroup> newRowsRuleGroup = await legacyGetQueryableToMigrate<WP_RuleGroup, int>(legacyContext,
                                                        dataRow => userIdGroup.Contains(dataRow.UserID),
                                                        dataRow => new WP_RuleGroup
                                                        {
                                                            Rule_GroupID = dataRow.Rule_GroupID,
                                                            WP_GroupID = dataRow.WP_GroupID,
                                                            Rule_ID = dataRow.Rule_ID,
                                                            UserID = dataRow.UserID,
                                                        },
                                                        dataRow => newContext.WP_RuleGroups.Add(dataRow));
                        // Saves the rule-group links before the stream tables are read.
                        await newContext.SaveChangesAsync();

                        // WP_Stream copies keep StreamID and UserID alongside their own key.
                        IEnumerable<WP_Stream> newRowsStream = await legacyGetQueryableToMigrate<WP_Stream, int>(legacyContext,
                                                        dataRow => userIdGroup.Contains(dataRow.UserID),
                                                        dataRow => new WP_Stream
                                                        {
                                                            WP_StreamID = dataRow.WP_StreamID,
                                                            StreamID = dataRow.StreamID,
                                                            UserID = dataRow.UserID,
                                                        },
                                                        dataRow => newContext.WP_Streams.Add(dataRow));
                        // Streams are written before WP_StreamGroup rows, which carry a Stream_ID.
                        await newContext.SaveChangesAsync();

                        // Pairs a Stream_ID with a WP_GroupID for each row in the batch.
                        IEnumerable<WP_StreamGroup> newRowsStreamGroup = await legacyGetQueryableToMigrate<WP_StreamGroup, int>(legacyContext,
                                                        dataRow => userIdGroup.Contains(dataRow.UserID),
                                                        dataRow => new WP_StreamGroup
                                                        {
                                                            Stream_GroupID = dataRow.Stream_GroupID,
                                                            Stream_ID = dataRow.Stream_ID,
                                                            WP_GroupID = dataRow.WP_GroupID,
                                                            UserID = dataRow.UserID,
                                                        },
                                                        dataRow => newContext.WP_StreamGroups.Add(dataRow));
                        // Last save of the group stage.
                        await newContext.SaveChangesAsync();

                        // Adds 4; the batch total becomes 1 + 4 + 4 = 9, which is under the 60
                        // threshold of the student stage.
                        stageProgress += 4.0;
                    }
                    // Forced full collection between the third and fourth stages.
                    GC.Collect();

                    //WP_Student, WP_RestrictedClass
                    if (stageProgress <= 60.0)
                    {
                        // Each new Student is built from Student_ID and UserID only; the returned
                        // collection supplies the ids used to widen the WP_Student filter below.
                        IEnumerable<Student> studentsToSave = await legacyGetQueryableToMigrate<Student, int>(legacyContext,
                                                        dataRow => userIdGroup.Contains(dataRow.UserID),
                                                        dataRow => new Student
                                                        {
                                                            Student_ID = dataRow.Student_ID,
                                                            UserID = dataRow.UserID,
                                                        },
                                                        dataRow => newContext.Students.Add(dataRow));
                        // The students must be written before their ids are used and before the
                        // context is detached below.
                        await newContext.SaveChangesAsync();
                        // Ids of the students just saved, intersected with every Student_ID in the
                        // legacy Students table. ToArrayAsync is awaited at once, but Intersect is
                        // deferred and yields distinct ids in the first list's order. For example,
                        // saved [5, 7, 7] against legacy [7, 9, 5] gives [5, 7].
                        var students = studentsToSave.Select(r => r.Student_ID).Intersect((await legacyContext.Students.Select(r => r.Student_ID).ToArrayAsync()));
                        // Runs only after the students have been saved, and before the dependent
                        // WP_Student rows are added to the same context.
                        newContext.DetachAllEntities();

                        // The filter is widened, so a row is taken if its UserID is in the batch
                        // or its Student_ID is in the set above. With batch [3, 4] and students
                        // [5, 7], a row with UserID 8 and Student_ID 7 is taken. A row with UserID
                        // 8 and Student_ID 6 is not.
                        IEnumerable<WP_Student> newRowsWPStudent = await legacyGetQueryableToMigrate<WP_Student, int>(legacyContext,
                                                        dataRow => userIdGroup.Contains(dataRow.UserID) || students.Contains(dataRow.Student_ID),
                                                        dataRow => new WP_Student
                                                        {
                                                            WP_StudentID = dataRow.WP_StudentID,
                                                            Student_ID = dataRow.Student_ID,
                                                            WP_ClassID = dataRow.WP_ClassID,
                                                            WP_GroupID = dataRow.WP_GroupID,
                                                            Locked = dataRow.Locked,
                                                            UserID = dataRow.UserID,
                                                        },
                                                        dataRow => newContext.WP_Students.Add(dataRow));
                        // Saves the WP_Student rows, which carry WP_ClassID and WP_GroupID values
                        // from the earlier stages.
                        await newContext.SaveChangesAsync();

                        // Restricted-class copies keep Day and PeriodID together with the class
                        // and group ids.
                        IEnumerable<WP_RestrictedClass> newRowsWPRestrictedClass = await legacyGetQueryableToMigrate<WP_RestrictedClass, int>(legacyContext,
                                                        dataRow => userIdGroup.Contains(dataRow.UserID),
                                                        dataRow => new WP_RestrictedClass
                                                        {
                                                            WP_RestrictedClassID = dataRow.WP_RestrictedClassID,
                                                            WP_ClassID = dataRow.WP_ClassID,
                                                            Day = dataRow.Day,
                                                            PeriodID = dataRow.PeriodID,
                                                            WP_GroupID = dataRow.WP_GroupID,
                                                            UserID = dataRow.UserID,
                                                        },
                                                        dataRow => newContext.WP_RestrictedClasss.Add(dataRow));
                        // Last save of the student stage.
                        await newContext.SaveChangesAsync();

                        // Adds 6; the batch total becomes 15, which is under the 75 threshold of
                        // the final stage.
                        stageProgress += 6.0;
                    }
                    // Forced full collection before the last stage.
                    GC.Collect();

                    //Misc tables
                    if (stageProgress <= 75.0)
                    {
                        // Receipt copies keep SchoolID, FileName, FileSize, Status and Undisplayed
                        // as found in the legacy row.
                        IEnumerable<WP_Receipt> newRowsReceipt = await legacyGetQueryableToMigrate<WP_Receipt, int>(legacyContext,
                                                        dataRow => userIdGroup.Contains(dataRow.UserID),
                                                        dataRow => new WP_Receipt
                                                        {
                                                            WP_ReceiptID = dataRow.WP_ReceiptID,
                                                            SchoolID = dataRow.SchoolID,
                                                            FileName = dataRow.FileName,
                                                            FileSize = dataRow.FileSize,
                                                            Status = dataRow.Status,
                                                            Undisplayed = dataRow.Undisplayed,
                                                            UserID = dataRow.UserID,
                                                        },
                                                        dataRow => newContext.WP_Receipts.Add(dataRow));
                        // Saves receipts before preferences are read.
                        await newContext.SaveChangesAsync();

                        // Preference copies carry Stream_ID, Student_ID and WP_ClassID, which
                        // point into tables saved in earlier stages of this batch.
                        IEnumerable<WP_Preference> newRowsPreference = await legacyGetQueryableToMigrate<WP_Preference, int>(legacyContext,
                                                        dataRow => userIdGroup.Contains(dataRow.UserID),
                                                        dataRow => new WP_Preference
                                                        {
                                                            WP_PreferenceID = dataRow.WP_PreferenceID,
                                                            Stream_ID = dataRow.Stream_ID,
                                                            UserID = dataRow.UserID,
                                                            Student_ID = dataRow.Student_ID,
                                                            WP_ClassID = dataRow.WP_ClassID,
                                                        },
                                                        dataRow => newContext.WP_Preferences.Add(dataRow));
                        // Saves preferences before parent confirmations.
                        await newContext.SaveChangesAsync();

                        // Three timestamps are converted with ToUniversalTime, just like the file
                        // dates in the first stage; the flags, StudentID and SessionId are copied
                        // unchanged.
                        IEnumerable<WP_ParentConfirmation> newRowsParentConfirmation = await legacyGetQueryableToMigrate<WP_ParentConfirmation, int>(legacyContext,
                                                        dataRow => userIdGroup.Contains(dataRow.UserID),
                                                        dataRow => new WP_ParentConfirmation
                                                        {
                                                            WP_SubjectConfirmismationID = dataRow.WP_SubjectConfirmismationID,
                                                            Confirmed = dataRow.Confirmed,
                                                            Library = dataRow.Library,
                                                            Social_Justice = dataRow.Social_Justice,
                                                            ConfirmationTimeStamp = dataRow.ConfirmationTimeStamp.ToUniversalTime(),
                                                            LibraryTimeStamp = dataRow.LibraryTimeStamp.ToUniversalTime(),
                                                            SocialJusticeTimeStamp = dataRow.SocialJusticeTimeStamp.ToUniversalTime(),
                                                            UserID = dataRow.UserID,
                                                            StudentID = dataRow.StudentID,
                                                            SessionId = dataRow.SessionId,
                                                        },
                                                        dataRow => newContext.WP_ParentConfirmations.Add(dataRow));
                        // Last save for the batch.
                        await newContext.SaveChangesAsync();

                        // Brings the batch total to 20; the next batch starts again from 0.
                        stageProgress += 5.0;
                    }
                    // Forced full collection after the final stage of each batch.
                    GC.Collect();
                }

                // Reached only when every batch has finished without an exception, so the rows of
                // all batches become durable together.
                await trans.CommitAsync();
            }
            catch (Exception ex)
            {
                // Undoes every insert made through newContext in this method, across all batches
                // processed so far.
                if (trans != null) { await trans.RollbackAsync(); }
                // A bare throw rethrows the same exception with its stack trace, so the caller
                // still sees the failure after the rollback.
                throw;
            }
        }

        /// <summary>
        /// Inserts one School row into the database named by dbName inside its own transaction.
        /// </summary>
        public static async Task General_Transfer(
            string dbName,
            SelteRia.DBData.Primary.Model.School school
       )
        {
            using TDSContext newContext = new TDSContext(dbName);
            using IDbContextTransaction trans = newContext.Database.BeginTransaction();
            // Add and SaveChangesAsync run inside the transaction, so a failed insert leaves
            // nothing behind after the rollback.
            try
            {
                // Add starts tracking the school as Added, along with any reachable related
                // entities that are not yet tracked.
                newContext.Schools.Add(school);
                // Sends the insert; the row is not yet durable until the commit below.
                await newContext.SaveChangesAsync();

                // Commits only after the save has succeeded.
                await trans.CommitAsync();
            }
            catch (Exception ex)
            {
                // Rolls back the insert when the save or the commit throws.
                if (trans != null) { await trans.RollbackAsync(); }
                // Rethrows the original exception after the rollback, keeping its stack trace.
                throw;
            }
            finally
            {
                // Runs after the commit and also after the rollback and rethrow. The connection is
                // closed here, before the using declarations dispose the transaction and the
                // context.
                await newContext.Database.CloseConnectionAsync();
            }
        }

        /// <summary>
        /// Copies the ST tables in three weighted stages per batch: files; then year levels,
        /// faculties, subjects and classes; then teachers, constraints and teacher-class links.
        /// Unlike Wp_Transfer it has no early return, so a null or empty userIds goes straight to
        /// GetCombinations.
        /// </summary>
        public static async Task One_Transfer(
            string dbName,
            string primaryDatabase,
            int schoolId,
            IEnumerable<int> userIds = null
       )
        {
            // The stage thresholds are 20, 40 and 50, and each is compared with the total added by
            // the earlier stages of the same group.
            double stageProgress;

            using TDSContext newContext = new TDSContext(dbName);
            using IDbContextTransaction trans = newContext.Database.BeginTransaction();
            // Every save below shares the transaction begun above; an exception in any batch rolls
            // back the rows of all batches.
            try
            {
                // The counter starts again at 0 for each user group. One full pass adds 1.5 + 2 +
                // 8 = 11.5.
                stageProgress = 0;
                // Each int[] from GetCombinations is one batch; all filters below test membership
                // in it.
                foreach (int[] userIdGroup in Extensions.GetCombinations(userIds))
                {
                    // With the weights below: 0 ≤ 20, then 1.5 ≤ 40, then 3.5 ≤ 50, so all three
                    // stages run for each batch.
                    stageProgress = 0;
                    using TDSContext legacyContext = new TDSContext(primaryDatabase, true, false);

                    //ST_File
                    if (stageProgress <= 20.0)
                    {
                        // ST_File copies add a StreamId but have none of the confirmation or
                        // override columns of WP_File; DateTimeUploaded is converted with
                        // ToUniversalTime.
                        IEnumerable<ST_File> newRowsFile = await legacyGetQueryableToMigrate<ST_File, int>(legacyContext,
                                                        dataRow => userIdGroup.Contains(dataRow.UserID),
                                                        dataRow => new ST_File
                                                        {
                                                            File_ID = dataRow.File_ID,
                                                            StreamId = dataRow.StreamId,
                                                            FileName = dataRow.FileName,
                                                            OriginalFileName = dataRow.OriginalFileName,
                                                            FileSize = dataRow.FileSize,
                                                            ContentType = dataRow.ContentType,
                                                            Description = dataRow.Description,
                                                            Processed = dataRow.Processed,
                                                            AuditYear = dataRow.AuditYear,
                                                            DateTimeUploaded = dataRow.DateTimeUploaded.ToUniversalTime(),
                                                            UserID = dataRow.UserID,
                                                            SchoolID = dataRow.SchoolID,
                                                        },
                                                        dataRow => newContext.ST_Files.Add(dataRow));
                        // Writes the files within the transaction before the second stage starts.
                        await newContext.SaveChangesAsync();


                        // Weight of the file stage; the batch total becomes 1.5.
                        stageProgress += 1.5;
                    }
                    // Forces a blocking collection of all generations; objects that newContext
                    // still references stay alive.
                    GC.Collect();

                    //ST_*
                    if (stageProgress <= 40.0)
                    {
                        // Year levels are copied with their name, StreamId and owner; this
                        // entity's filter reads UserId.
                        IEnumerable<ST_YearLevel> newRowsST_YearLevel = await legacyGetQueryableToMigrate<ST_YearLevel, int>(legacyContext,
                                                        dataRow => userIdGroup.Contains(dataRow.UserId),
                                                        dataRow => new ST_YearLevel
                                                        {
                                                            YearlevelId = dataRow.YearlevelId,
                                                            YearlevelName = dataRow.YearlevelName,
                                                            StreamId = dataRow.StreamId,
                                                            UserId = dataRow.UserId,
                                                        },
                                                        dataRow => newContext.ST_YearLevels.Add(dataRow));
                        // Saves the year levels before faculties are read.
                        await newContext.SaveChangesAsync();

                        // Faculty rows are copied with name and sort order; their ids then widen
                        // the ST_Faculty filter.
                        IEnumerable<Faculty> newRowsFaculty = await legacyGetQueryableToMigrate<Faculty, int>(legacyContext,
                                                        dataRow => userIdGroup.Contains(dataRow.UserId),
                                                        dataRow => new Faculty
                                                        {
                                                            FacultyID = dataRow.FacultyID,
                                                            UserId = dataRow.UserId,
                                                            Name = dataRow.Name,
                                                            SortOrder = dataRow.SortOrder,
                                                        },
                                                        dataRow => newContext.Faculties.Add(dataRow));
                        // Faculties must be written before their ids are collected and the context
                        // is detached.
                        await newContext.SaveChangesAsync();
                        // A deferred Select over the returned rows: nothing is evaluated here. It
                        // runs only when something enumerates it, such as the Contains in the
                        // ST_Faculty filter below.
                        var faculties = newRowsFaculty.Select(r => r.FacultyID);
                        // Runs after the faculties are saved, before ST_Faculty rows are added to
                        // the same context.
                        newContext.DetachAllEntities();

                        // A row is taken if its UserID is in the batch or its FacultyID matches a
                        // faculty saved just above. So a faculty row owned by another user can
                        // still be copied when its faculty was migrated here.
                        IEnumerable<ST_Faculty> newRowsST_Faculty = await legacyGetQueryableToMigrate<ST_Faculty, int>(legacyContext,
                                                        dataRow => userIdGroup.Contains(dataRow.UserID) || faculties.Contains(dataRow.FacultyID),
                                                        dataRow => new ST_Faculty
                                                        {
                                                            FacultyID = dataRow.FacultyID,
                                                            StreamId = dataRow.StreamId,
                                                            UserID = dataRow.UserID,
                                                        },
                                                        dataRow => newContext.ST_Faculties.Add(dataRow));
                        // Saves the ST_Faculty rows.
                        await newContext.SaveChangesAsync();

                        // Each new Subject is built from SubjectID alone, so any other Subject
                        // properties keep their defaults. Wp_Transfer copies the full row.
                        IEnumerable<Subject> subjectsToSave = await legacyGetQueryableToMigrate<Subject, int>(legacyContext, dataRow => userIdGroup.Contains(dataRow.UserId),
                                                        dataRow => new Subject { SubjectID = dataRow.SubjectID },
                                                        dataRow => newContext.Subjects.Add(dataRow));
                        // Writes the subjects before their ids are used to widen the ST_Subject
                        // filter.
                        await newContext.SaveChangesAsync();
                        // Deferred projection of the saved subject ids, evaluated when the
                        // ST_Subject filter enumerates it.
                        var subjectIds = subjectsToSave.Select(r => r.SubjectID);
                        // Runs once the subjects are saved and before ST_Subject rows are added.
                        newContext.DetachAllEntities();

                        // Takes rows owned by the batch or tied to a subject saved above. For
                        // example, with subjects [10, 12], a row with SubjectID 12 is taken
                        // whoever owns it.
                        IEnumerable<ST_Subject> newRowsST_Subject = await legacyGetQueryableToMigrate<ST_Subject, int>(legacyContext,
                                                        dataRow => userIdGroup.Contains(dataRow.UserID) || subjectIds.Contains(dataRow.SubjectID),
                                                        dataRow => new ST_Subject
                                                        {
                                                            SubjectID = dataRow.SubjectID,
                                                            StreamId = dataRow.StreamId,
                                                            UserID = dataRow.UserID,
                                                            WP_SubjectID = dataRow.WP_SubjectID,
                                                        },
                                                        dataRow => newContext.ST_Subjects.Add(dataRow));
                        // Saves the ST_Subject rows before the subject-faculty links.
                        await newContext.SaveChangesAsync();

                        // Links pair a SubjectID with a FacultyID under a StreamId; only rows
                        // owned by the batch are taken, with no widened filter.
                        IEnumerable<ST_SubjectFaculty> newRowsST_SubjectFaculty = await legacyGetQueryableToMigrate<ST_SubjectFaculty, int>(legacyContext,
                                                        dataRow => userIdGroup.Contains(dataRow.UserID),
                                                        dataRow => new ST_SubjectFaculty
                                                        {
                                                            Subject_FacultyID = dataRow.Subject_FacultyID,
                                                            SubjectID = dataRow.SubjectID,
                                                            StreamId = dataRow.StreamId,
                                                            FacultyID = dataRow.FacultyID,
                                                            UserID = dataRow.UserID,
                                                        },
                                                        dataRow => newContext.ST_SubjectFaculties.Add(dataRow));
                        // Saves the subject-faculty links.
                        await newContext.SaveChangesAsync();

                        // ST_Class copies carry nineteen fields, including the class size limits
                        // and the fixed day and period ids.
                        IEnumerable<ST_Class> newRowsST_Class = await legacyGetQueryableToMigrate<ST_Class, int>(legacyContext,
                                                        dataRow => userIdGroup.Contains(dataRow.UserID),
                                                        dataRow => new ST_Class
                                                        {
                                                            StreamId = dataRow.StreamId,
                                                            ClassID = dataRow.ClassID,
                                                            WP_ClassID = dataRow.WP_ClassID,
                                                            CampusID = dataRow.CampusID,
                                                            PlanningPeriodID = dataRow.PlanningPeriodID,
                                                            YearlevelID = dataRow.YearlevelID,
                                                            SubjectID = dataRow.SubjectID,
                                                            ClassCode = dataRow.ClassCode,
                                                            ClassName = dataRow.ClassName,
                                                            ClassSize = dataRow.ClassSize,
                                                            NameNo = dataRow.NameNo,
                                                            LevelNo = dataRow.LevelNo,
                                                            MinClassSize = dataRow.MinClassSize,
                                                            MaxClassSize = dataRow.MaxClassSize,
                                                            SortOrder = dataRow.SortOrder,
                                                            Seats = dataRow.Seats,
                                                            FixedDayId = dataRow.FixedDayId,
                                                            FixedPeriodId = dataRow.FixedPeriodId,
                                                            UserID = dataRow.UserID,
                                                        },
                                                        dataRow => newContext.ST_Classes.Add(dataRow));
                        // Last save of the second stage.
                        await newContext.SaveChangesAsync();

                        // Adds 2; the batch total becomes 3.5, which is under the 50 threshold of
                        // the teacher stage.
                        stageProgress += 2.0;
                    }
                    // Forced full collection between the second and third stages.
                    GC.Collect();

                    //ST_Teacher, ST_Constraint
                    if (stageProgress <= 50.0)
                    {
                        // Each new Teacher holds only TeacherID and UserId; the returned rows
                        // supply the ids for the ST_Teacher filter.
                        IEnumerable<Teacher> teachersToSave = await legacyGetQueryableToMigrate<Teacher, int>(legacyContext,
                                                        dataRow => userIdGroup.Contains(dataRow.UserId),
                                                        dataRow => new Teacher
                                                        {
                                                            TeacherID = dataRow.TeacherID,
                                                            UserId = dataRow.UserId,
                                                        },
                                                        dataRow => newContext.Teachers.Add(dataRow));
                        // Teachers are written before their ids are collected and the context is
                        // detached.
                        await newContext.SaveChangesAsync();
                        // Deferred projection of the saved teacher ids, enumerated by the
                        // ST_Teacher filter.
                        var teachers = teachersToSave.Select(r => r.TeacherID);
                        // Runs after the teachers are saved, before dependent rows are added to
                        // the same context.
                        newContext.DetachAllEntities();

                        // A row is taken if its UserID is in the batch or its TeacherID is among
                        // the teachers saved above.
                        IEnumerable<ST_Teacher> newRowsST_Teacher = await legacyGetQueryableToMigrate<ST_Teacher, int>(legacyContext,
                                                        dataRow => userIdGroup.Contains(dataRow.UserID) || teachers.Contains(dataRow.TeacherID),
                                                        dataRow => new ST_Teacher
                                                        {
                                                            TeacherID = dataRow.TeacherID,
                                                            StreamId = dataRow.StreamId,
                                                            UserID = dataRow.UserID,
                                                            PlanningPeriodId = dataRow.PlanningPeriodId,
                                                        },
                                                        dataRow => newContext.ST_Teachers.Add(dataRow));
                        // Saves the ST_Teacher rows.
                        await newContext.SaveChangesAsync();

                        // Teacher-faculty links pair a TeacherID with a FacultyID under a
                        // StreamId.
                        IEnumerable<ST_TeacherFaculty> newRowsST_TeacherFaculty = await legacyGetQueryableToMigrate<ST_TeacherFaculty, int>(legacyContext,
                                                        dataRow => userIdGroup.Contains(dataRow.UserID),
                                                        dataRow => new ST_TeacherFaculty
                                                        {
                                                            Teacher_FacultyID = dataRow.Teacher_FacultyID,
                                                            TeacherID = dataRow.TeacherID,
                                                            StreamId = dataRow.StreamId,
                                                            FacultyID = dataRow.FacultyID,
                                                            UserID = dataRow.UserID,
                                                        },
                                                        dataRow => newContext.ST_TeacherFaculties.Add(dataRow));
                        // Saves the teacher-faculty links before the constraint tables are read.
                        await newContext.SaveChangesAsync();

                        // Constraint copies keep IsClassSplit, MoveTeacher and Excluded together
                        // with the WP_ClassID and StreamId.
                        IEnumerable<ST_Constraint> newRowsST_Constraint = await legacyGetQueryableToMigrate<ST_Constraint, int>(legacyContext,
                                                        dataRow => userIdGroup.Contains(dataRow.UserID),
                                                        dataRow => new ST_Constraint
                                                        {
                                                            Constraint_ID = dataRow.Constraint_ID,
                                                            StreamId = dataRow.StreamId,
                                                            WP_ClassID = dataRow.WP_ClassID,
                                                            IsClassSplit = dataRow.IsClassSplit,
                                                            MoveTeacher = dataRow.MoveTeacher,
                                                            Excluded = dataRow.Excluded,
                                                            UserID = dataRow.UserID,
                                                        },
                                                        dataRow => newContext.ST_Constraints.Add(dataRow));
                        // Constraints are written before split rows, which carry a Constraint_ID.
                        await newContext.SaveChangesAsync();

                        // Split copies keep Percentage, Split and the Locked and MoveTeacher flags
                        // as found.
                        IEnumerable<ST_ConstraintSplit> newRowsST_ConstraintSplit = await legacyGetQueryableToMigrate<ST_ConstraintSplit, int>(legacyContext,
                                                        dataRow => userIdGroup.Contains(dataRow.UserID),
                                                        dataRow => new ST_ConstraintSplit
                                                        {
                                                            Constraint_SplitID = dataRow.Constraint_SplitID,
                                                            StreamId = dataRow.StreamId,
                                                            WP_ClassID = dataRow.WP_ClassID,
                                                            Constraint_ID = dataRow.Constraint_ID,
                                                            Percentage = dataRow.Percentage,
                                                            MoveTeacher = dataRow.MoveTeacher,
                                                            Locked = dataRow.Locked,
                                                            Split = dataRow.Split,
                                                            UserID = dataRow.UserID,
                                                        },
                                                        dataRow => newContext.ST_ConstraintSplits.Add(dataRow));
                        // Splits are written before constraint-class rows, which carry a
                        // Constraint_SplitID.
                        await newContext.SaveChangesAsync();

                        // Each row ties a ClassID and WP_ClassID to a Constraint_SplitID saved
                        // just above.
                        IEnumerable<ST_ConstraintClass> newRowsST_ConstraintClass = await legacyGetQueryableToMigrate<ST_ConstraintClass, int>(legacyContext,
                                                        dataRow => userIdGroup.Contains(dataRow.UserID),
                                                        dataRow => new ST_ConstraintClass
                                                        {
                                                            Constraint_ClassID = dataRow.Constraint_ClassID,
                                                            StreamId = dataRow.StreamId,
                                                            ClassID = dataRow.ClassID,
                                                            WP_ClassID = dataRow.WP_ClassID,
                                                            Constraint_SplitID = dataRow.Constraint_SplitID,
                                                            UserID = dataRow.UserID,
                                                        },
                                                        dataRow => newContext.ST_ConstraintClasses.Add(dataRow));
                        // Saves the constraint-class rows.
                        await newContext.SaveChangesAsync();

                        // Pairs a Subject_ID with a Constraint_ID under a StreamId.
                        IEnumerable<ST_ConstraintConstraint> newRowsST_ConstraintConstraint = await legacyGetQueryableToMigrate<ST_ConstraintConstraint, int>(legacyContext,
                                                        dataRow => userIdGroup.Contains(dataRow.UserID),
                                                        dataRow => new ST_ConstraintConstraint
                                                        {
                                                            Constraint_ConstraintID = dataRow.Constraint_ConstraintID,
                                                            StreamId = dataRow.StreamId,
                                                            Subject_ID = dataRow.Subject_ID,
                                                            Constraint_ID = dataRow.Constraint_ID,
                                                            UserID = dataRow.UserID,
                                                        },
                                                        dataRow => newContext.ST_ConstraintConstraints.Add(dataRow));
                        // Saves these rows before the teacher-class links.
                        await newContext.SaveChangesAsync();

                        // Teacher-class links tie a TeacherID to both a ClassID and a WP_ClassID.
                        IEnumerable<ST_TeacherClass> newRowsST_TeacherClass = await legacyGetQueryableToMigrate<ST_TeacherClass, int>(legacyContext,
                                                        dataRow => userIdGroup.Contains(dataRow.UserID),
                                                        dataRow => new ST_TeacherClass
                                                        {
                                                            Teacher_ClassID = dataRow.Teacher_ClassID,
                                                            StreamId = dataRow.StreamId,
                                                            ClassID = dataRow.ClassID,
                                                            WP_ClassID = dataRow.WP_ClassID,
                                                            TeacherID = dataRow.TeacherID,
                                                            UserID = dataRow.UserID,
                                                        },
                                                        dataRow => newContext.ST_TeacherClasses.Add(dataRow));
                        // Last save for the batch.
                        await newContext.SaveChangesAsync();

                        // Adds 8; the batch total becomes 11.5, and the next batch starts again
                        // from 0.
                        stageProgress += 8.0;
                    }
                    // Forced full collection at the end of each batch.
                    GC.Collect();
                }

                // Reached only when every batch succeeds; all inserts of the method are committed
                // at once.
                await trans.CommitAsync();
            }
            catch (Exception ex)
            {
                // Rolls back every insert made through newContext in this method.
                if (trans != null) { await trans.RollbackAsync(); }
                // Rethrows the original exception after the rollback.
                throw;
            }
        }

        /// <summary>
        /// Copies the SO tables in two weighted stages per batch: files, then subjects and
        /// students. It has no early return for a null or empty userIds.
        /// </summary>
        public static async Task Two_Transfer(
            string dbName,
            string primaryDatabase,
            int schoolId,
            IEnumerable<int> userIds = null
       )
        {
            // The stage thresholds are 20 and 40, and each is compared with the running total
            // within the group.
            double stageProgress;

            using TDSContext newContext = new TDSContext(dbName);
            using IDbContextTransaction trans = newContext.Database.BeginTransaction();
            // All saves below share one transaction; a failure in any batch undoes the rows of
            // earlier batches too.
            try
            {
                // The counter starts again at 0 for each user group. One full pass adds 1.5 + 6 =
                // 7.5.
                stageProgress = 0;
                // One iteration per int[] batch; every filter tests membership in it.
                foreach (int[] userIdGroup in Extensions.GetCombinations(userIds))
                {
                    // With the weights below: 0 ≤ 20, then 1.5 ≤ 40, so both stages run for each
                    // batch.
                    stageProgress = 0;
                    using TDSContext legacyContext = new TDSContext(primaryDatabase, true, false);

                    //SO_File
                    if (stageProgress <= 20.0)
                    {
                        // SO_File copies have the same fields as ST_File, including StreamId;
                        // DateTimeUploaded is converted with ToUniversalTime.
                        IEnumerable<SO_File> newRowsFile = await legacyGetQueryableToMigrate<SO_File, int>(legacyContext,
                                                        dataRow => userIdGroup.Contains(dataRow.UserID),
                                                        dataRow => new SO_File
                                                        {
                                                            File_ID = dataRow.File_ID,
                                                            StreamId = dataRow.StreamId,
                                                            FileName = dataRow.FileName,
                                                            OriginalFileName = dataRow.OriginalFileName,
                                                            FileSize = dataRow.FileSize,
                                                            ContentType = dataRow.ContentType,
                                                            Description = dataRow.Description,
                                                            Processed = dataRow.Processed,
                                                            AuditYear = dataRow.AuditYear,
                                                            DateTimeUploaded = dataRow.DateTimeUploaded.ToUniversalTime(),
                                                            UserID = dataRow.UserID,
                                                            SchoolID = dataRow.SchoolID,
                                                        },
                                                        dataRow => newContext.SO_Files.Add(dataRow));
                        // Writes the files inside the transaction.
                        await newContext.SaveChangesAsync();


                        // Weight of the file stage; the batch total becomes 1.5.
                        stageProgress += 1.5;
                    }
                    // Forces a blocking collection of all generations between the two stages.
                    GC.Collect();

                    //SO_*
                    if (stageProgress <= 40.0)
                    {
                        // Builds each new Subject from SubjectID only, as in One_Transfer.
                        IEnumerable<Subject> subjectsToSave = await legacyGetQueryableToMigrate<Subject, int>(legacyContext, dataRow => userIdGroup.Contains(dataRow.UserId),
                                                        dataRow => new Subject { SubjectID = dataRow.SubjectID },
                                                        dataRow => newContext.Subjects.Add(dataRow));
                        // Subjects are saved before their ids widen the SO_Subject filter.
                        await newContext.SaveChangesAsync();
                        // Deferred projection of the saved subject ids; it is enumerated by the
                        // SO_Subject filter.
                        var subjectIds = subjectsToSave.Select(r => r.SubjectID);
                        // Runs after the subjects are saved, before SO_Subject rows are added.
                        newContext.DetachAllEntities();

                        // Takes rows owned by the batch or whose SubjectID matches a subject saved
                        // above, and copies the Required flag.
                        IEnumerable<SO_Subject> newRowsSO_Subject = await legacyGetQueryableToMigrate<SO_Subject, int>(legacyContext,
                                                        dataRow => userIdGroup.Contains(dataRow.UserID) || subjectIds.Contains(dataRow.SubjectID),
                                                        dataRow => new SO_Subject
                                                        {
                                                            SubjectID = dataRow.SubjectID,
                                                            StreamId = dataRow.StreamId,
                                                            UserID = dataRow.UserID,
                                                            Required = dataRow.Required,
                                                        },
                                                        dataRow => newContext.SO_Subjects.Add(dataRow));
                        // Saves the SO_Subject rows.
                        await newContext.SaveChangesAsync();

                        // Loads every Student_ID in the legacy Students table, not only the
                        // batch's, into an array; it is awaited here, before the students are
                        // copied.
                        var students = await legacyContext.Students.Select(r => r.Student_ID).ToArrayAsync();

                        // Each new Student is built from Student_ID and UserID only.
                        IEnumerable<Student> studentsToSave = await legacyGetQueryableToMigrate<Student, int>(legacyContext,
                                                        dataRow => userIdGroup.Contains(dataRow.UserID),
                                                        dataRow => new Student
                                                        {
                                                            Student_ID = dataRow.Student_ID,
                                                            UserID = dataRow.UserID,
                                                        },
                                                        dataRow => newContext.Students.Add(dataRow));
                        // Students must be written before their ids are intersected and the
                        // context is detached.
                        await newContext.SaveChangesAsync();
                        // Deferred Intersect of the saved ids with the full legacy id array; it
                        // yields distinct ids in the order of the saved list. For example, saved
                        // [4, 4, 9] against [9, 4, 2] gives [4, 9].
                        var studentsNeeded = studentsToSave.Select(r => r.Student_ID).Intersect(students);
                        // Runs once the students are saved, before SO_Student rows are added.
                        newContext.DetachAllEntities();

                        // A row is taken if its UserID is in the batch or its Student_ID is among
                        // studentsNeeded, so another user's SO_Student row comes along when its
                        // student was saved here.
                        IEnumerable<SO_Student> newRowsSO_Student = await legacyGetQueryableToMigrate<SO_Student, int>(legacyContext,
                                                        dataRow => userIdGroup.Contains(dataRow.UserID) || studentsNeeded.Contains(dataRow.Student_ID),
                                                        dataRow => new SO_Student
                                                        {
                                                            Student_ID = dataRow.Student_ID,
                                                            Locked = dataRow.Locked,
                                                            StreamId = dataRow.StreamId,
                                                            UserID = dataRow.UserID,
                                                        },
                                                        dataRow => newContext.SO_Students.Add(dataRow));
                        // Last save for the batch.
                        await newContext.SaveChangesAsync();

                        // Adds 6; the batch total becomes 7.5, and the next batch starts again
                        // from 0.
                        stageProgress += 6.0;
                    }
                    // Forced full collection at the end of each batch.
                    GC.Collect();
                }

                // Commits the inserts of every batch together, after the loop has finished without
                // an exception.
                await trans.CommitAsync();
            }
            catch (Exception ex)
            {
                // Rolls back every insert made in this method through newContext.
                if (trans != null) { await trans.RollbackAsync(); }
                // Rethrows the original exception once the rollback has finished.
                throw;
            }
        }
    }
}
