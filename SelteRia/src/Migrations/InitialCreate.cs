/*
 * Tears down the database schema when EF Core reverts past InitialCreate. Down only records
 * operations on the MigrationBuilder, and EF Core then runs them in the order they were added. The
 * method first removes three named foreign-key constraints from Person, then drops tables one at a
 * time, ending with School, User and Person. Order matters because a relational database refuses
 * to drop a table that another table's foreign key still references, so a table holding a
 * reference must be dropped before the table it points to. Drops that name schema "SIF" target
 * that schema; the others use the default schema.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

#pragma warning disable CS8981 // The type name only contains lower-cased ascii characters. Such names may become reserved for the language.
namespace SelteRia.Migrations
{
    /// <inheritdoc />
    public partial class InitialCreate : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // A constraint is removed by its exact name on table Person. If no constraint with
            // that name exists in the database, the generated statement fails and the revert
            // stops.
            migrationBuilder.DropForeignKey(
                name: "FK_Person_User",
                table: "Person");

            // Person is dropped last, after User. If this constraint, or either of the other two,
            // references User or any other table dropped before Person, that earlier drop would be
            // refused while the constraint remains. That is why all three are removed before any
            // table is dropped.
            migrationBuilder.DropForeignKey(
                name: "FK_Person_User1",
                table: "Person");

            // Outgoing foreign keys on other tables need no separate step, because dropping a
            // table also removes the constraints it defines. A constraint needs an explicit
            // DropForeignKey only when its own table outlives the table it references, as Person's
            // table does here.
            migrationBuilder.DropForeignKey(
                name: "FK_Person_User2",
                table: "Person");

            // Tables at the top of the list reference tables dropped further down. To add a drop,
            // place it before every table it references and after every table that references it;
            // otherwise the database rejects the statement.
            migrationBuilder.DropTable(
                name: "AdminSystemUser");

            migrationBuilder.DropTable(
                name: "AdminUser");

            // Archive_ tables are dropped in layers spread through the list. Archive_Allocations
            // comes near the start, Archive_Meetings in the middle, Archive_Classes later and
            // Archive_TD near the end, and ArchiveGroup follows all the other Archive_ tables. A
            // new Archive_ table must fit into this layering.
            migrationBuilder.DropTable(
                name: "Archive_Allocations");

            migrationBuilder.DropTable(
                name: "Archive_Courses");

            migrationBuilder.DropTable(
                name: "Archive_FacultyTeachers");

            migrationBuilder.DropTable(
                name: "Archive_GroupUnavailables");

            // Archive_MeetingAllocations, Archive_MeetingTeachers and Archive_MeetingUnavailables
            // are dropped well before Archive_Meetings. Any of them may therefore reference
            // Archive_Meetings without blocking its later drop.
            migrationBuilder.DropTable(
                name: "Archive_MeetingAllocations");

            migrationBuilder.DropTable(
                name: "Archive_MeetingTeachers");

            migrationBuilder.DropTable(
                name: "Archive_MeetingUnavailables");

            migrationBuilder.DropTable(
                name: "Archive_MRCGClassGroups");

            migrationBuilder.DropTable(
                name: "Archive_RoomUnavailables");

            migrationBuilder.DropTable(
                name: "Archive_StudentLessons");

            migrationBuilder.DropTable(
                name: "Archive_TeacherUnavailables");

            migrationBuilder.DropTable(
                name: "Archive_TeacherYardDutyUnavailables");

            migrationBuilder.DropTable(
                name: "Archive_Timeframes");

            migrationBuilder.DropTable(
                name: "Archive_TimetableEdits");

            migrationBuilder.DropTable(
                name: "Archive_UnscheduledDuties");

            migrationBuilder.DropTable(
                name: "Archive_YardDutyAreaUnavailables");

            migrationBuilder.DropTable(
                name: "Authentication_AccessLogs");

            migrationBuilder.DropTable(
                name: "Authentication_SchoolSecondFactor");

            // The authentication and second-factor tables are dropped long before User and School
            // near the end. If they reference either table, moving them after those drops would
            // make the revert fail.
            migrationBuilder.DropTable(
                name: "Authentication_UserSecondFactor");

            migrationBuilder.DropTable(
                name: "Blacklist");

            // ClientSystemVersion goes here, and ClientSystem waits until just before the archive,
            // folder and person tables. That gap is safe in either direction only as long as
            // ClientSystem references nothing dropped earlier.
            migrationBuilder.DropTable(
                name: "ClientSystemVersion");

            migrationBuilder.DropTable(
                name: "CM_ClassStudent");

            migrationBuilder.DropTable(
                name: "CM_Composite");

            migrationBuilder.DropTable(
                name: "CM_CourseChange");

            migrationBuilder.DropTable(
                name: "CM_FileWPFile");

            migrationBuilder.DropTable(
                name: "CM_Lesson");

            // ContactInfo is dropped here and SchoolContact further down, both before Contact.
            // Either may therefore hold a reference to Contact.
            migrationBuilder.DropTable(
                name: "ContactInfo");

            migrationBuilder.DropTable(
                name: "DigestSessions");

            migrationBuilder.DropTable(
                name: "DO_BulletinMessage");

            migrationBuilder.DropTable(
                name: "DO_CalendarActivityRollClasses");

            migrationBuilder.DropTable(
                name: "DO_CalendarActivityStudents");

            migrationBuilder.DropTable(
                name: "DO_CalendarDayEdits");

            migrationBuilder.DropTable(
                name: "DO_CalendarDays");

            migrationBuilder.DropTable(
                name: "DO_CalendarPublished");

            migrationBuilder.DropTable(
                name: "DO_DateDigest");

            migrationBuilder.DropTable(
                name: "DO_DOSettings");

            migrationBuilder.DropTable(
                name: "DO_EmergencyTeacherAvailability");

            migrationBuilder.DropTable(
                name: "DO_LessonDigestOverlay");

            migrationBuilder.DropTable(
                name: "DO_LoadAdjustments");

            migrationBuilder.DropTable(
                name: "DO_ReminderMessage");

            migrationBuilder.DropTable(
                name: "DO_RoomExtension");

            migrationBuilder.DropTable(
                name: "DO_RoomReplacements");

            migrationBuilder.DropTable(
                name: "DO_StudentAttendanceChange");

            migrationBuilder.DropTable(
                name: "DO_TeacherCache");

            migrationBuilder.DropTable(
                name: "DO_TeacherDetails");

            migrationBuilder.DropTable(
                name: "DO_TeacherReplacements");

            migrationBuilder.DropTable(
                name: "DO_TeacherUncounted");

            migrationBuilder.DropTable(
                name: "DO_UnsupervisedClasses");

            // EmailTemplateAttachment precedes EmailTemplate. Each DropTable also deletes every
            // row in the table, so running Down loses all data these tables hold, and it cannot be
            // undone by the migration itself.
            migrationBuilder.DropTable(
                name: "EmailTemplateAttachment");

            // The schema argument tells EF Core where the table lives. Without "SIF", the drop
            // would look for ErrorLog in the default schema and would either fail or remove a
            // different table with the same name.
            migrationBuilder.DropTable(
                name: "ErrorLog",
                schema: "SIF");

            // EXPORT_BundleFile is dropped before both EXPORT_Bundle and EXPORT_File. A table
            // linking two others must go before both of them.
            migrationBuilder.DropTable(
                name: "EXPORT_BundleFile");

            migrationBuilder.DropTable(
                name: "FileLocks");

            // LISSConsumptionsConfig precedes LISSConfig and LISSConsumptions, which are dropped
            // together in the middle of the list.
            migrationBuilder.DropTable(
                name: "LISSConsumptionsConfig");

            // LISSErrorLog and LISSResolutionRules are dropped from "SIF", while LISSConfig,
            // LISSConsumptions and LISSConsumptionsConfig use the default schema. The schema in
            // each drop must match where the table actually is, whatever its name prefix suggests.
            migrationBuilder.DropTable(
                name: "LISSErrorLog",
                schema: "SIF");

            migrationBuilder.DropTable(
                name: "LISSResolutionRules",
                schema: "SIF");

            migrationBuilder.DropTable(
                name: "MaintenanceMessages");

            migrationBuilder.DropTable(
                name: "MergeField");

            // The Messaging_ link tables go first. Messaging_Notification, Messaging_Attachment
            // and Messaging_Recipient follow later, and Messaging_Message waits until after all of
            // them.
            migrationBuilder.DropTable(
                name: "Messaging_Message_Attachment");

            migrationBuilder.DropTable(
                name: "Messaging_Message_Distribution");

            migrationBuilder.DropTable(
                name: "Messaging_Notification_Message");

            migrationBuilder.DropTable(
                name: "Messaging_Recipient_Attachment");

            migrationBuilder.DropTable(
                name: "Messaging_Recipient_Distribution");

            migrationBuilder.DropTable(
                name: "Messaging_Unsubscriptions");

            migrationBuilder.DropTable(
                name: "NVP");

            migrationBuilder.DropTable(
                name: "NVPAccessLevel");

            migrationBuilder.DropTable(
                name: "OrganisationPeople");

            migrationBuilder.DropTable(
                name: "PasswordHistory");

            migrationBuilder.DropTable(
                name: "PendingUserPasswords");

            // PersonAddress, PersonEmailAddress and PersonNumber come before Address, EmailAddress
            // and Number, and before Person at the very end. SchoolAddress, SchoolEmailAddress and
            // SchoolNumber follow the same pattern.
            migrationBuilder.DropTable(
                name: "PersonAddress");

            migrationBuilder.DropTable(
                name: "PersonEmailAddress");

            migrationBuilder.DropTable(
                name: "PersonNumber");

            migrationBuilder.DropTable(
                name: "ProductSubscription");

            // The Published*Source and Published*SourceFolder tables are dropped before SOFX,
            // TDFX, DOF and Folder, which are kept until close to the end.
            migrationBuilder.DropTable(
                name: "PublishedDOFSource");

            migrationBuilder.DropTable(
                name: "PublishedDOFSourceFolder");

            migrationBuilder.DropTable(
                name: "PublishedSOFXSource");

            migrationBuilder.DropTable(
                name: "PublishedSOFXSourceFolder");

            migrationBuilder.DropTable(
                name: "PublishedTDFXSource");

            migrationBuilder.DropTable(
                name: "PublishedTDFXSourceFolder");

            // The query tables unwind from the outside in: QueryFilterItems and QueryItems first,
            // QueryFilter and QueryGroupFields in the middle, then QueryField, and Query last of
            // the group.
            migrationBuilder.DropTable(
                name: "QueryFilterItems");

            migrationBuilder.DropTable(
                name: "QueryItems");

            migrationBuilder.DropTable(
                name: "RateLimiting");

            // The Recycled*SourceFolder tables, like the Published ones, must be gone before
            // Folder is dropped near the end.
            migrationBuilder.DropTable(
                name: "RecycledDOFSourceFolder");

            migrationBuilder.DropTable(
                name: "RecycledFolderSourceFolder");

            migrationBuilder.DropTable(
                name: "RecycledSOFXSourceFolder");

            migrationBuilder.DropTable(
                name: "RecycledTDFXSourceFolder");

            // RoomInfo belongs to "SIF" and is separate from the default-schema Room dropped
            // later. The two drops only stay distinct because each one names its schema.
            migrationBuilder.DropTable(
                name: "RoomInfo",
                schema: "SIF");

            migrationBuilder.DropTable(
                name: "SAMLIdentityProvider");

            migrationBuilder.DropTable(
                name: "ScheduledActivityMap",
                schema: "SIF");

            // SchoolAddress, SchoolContact, SchoolEmailAddress, SchoolNumber, SchoolPeople,
            // SchoolResource, SchoolStudents and SchoolTeachers all precede School, which is third
            // from last.
            migrationBuilder.DropTable(
                name: "SchoolAddress");

            migrationBuilder.DropTable(
                name: "SchoolContact");

            migrationBuilder.DropTable(
                name: "SchoolCourseInfo",
                schema: "SIF");

            migrationBuilder.DropTable(
                name: "SchoolEmailAddress");

            migrationBuilder.DropTable(
                name: "SchoolInfo",
                schema: "SIF");

            migrationBuilder.DropTable(
                name: "SchoolNumber");

            migrationBuilder.DropTable(
                name: "SchoolPeople");

            migrationBuilder.DropTable(
                name: "SchoolResource");

            migrationBuilder.DropTable(
                name: "SchoolStudents");

            migrationBuilder.DropTable(
                name: "SchoolTeachers");

            migrationBuilder.DropTable(
                name: "SendFromAddress");

            // The ST_ link tables go first. ST_Class, ST_ConstraintSplit and ST_Faculty come next,
            // then ST_Subject, ST_Constraint, ST_YearLevel and ST_Teacher, and ST_File is last of
            // the group.
            migrationBuilder.DropTable(
                name: "ST_ConstraintClass");

            migrationBuilder.DropTable(
                name: "ST_ConstraintConstraint");

            migrationBuilder.DropTable(
                name: "ST_SubjectFaculty");

            migrationBuilder.DropTable(
                name: "ST_TeacherClass");

            migrationBuilder.DropTable(
                name: "ST_TeacherFaculty");

            // StaffAssignment, StaffPersonal, StudentPersonal and StudentSchoolEnrollment sit in
            // "SIF". These drops are therefore independent of the default-schema Teacher and
            // Student tables dropped later.
            migrationBuilder.DropTable(
                name: "StaffAssignment",
                schema: "SIF");

            migrationBuilder.DropTable(
                name: "StaffPersonal",
                schema: "SIF");

            migrationBuilder.DropTable(
                name: "StudentPersonal",
                schema: "SIF");

            migrationBuilder.DropTable(
                name: "StudentSchoolEnrollment",
                schema: "SIF");

            migrationBuilder.DropTable(
                name: "Subscription");

            // The SystemLog_*Link tables come before SystemLog_Rooms, SystemLog_Students,
            // SystemLog_Subjects and SystemLog_Teachers. SystemLog itself is dropped between
            // SystemLog_Teachers and SystemLog_Users.
            migrationBuilder.DropTable(
                name: "SystemLog_RoomLink");

            migrationBuilder.DropTable(
                name: "SystemLog_StudentLink");

            migrationBuilder.DropTable(
                name: "SystemLog_SubjectLink");

            migrationBuilder.DropTable(
                name: "SystemLog_TeacherLink");

            migrationBuilder.DropTable(
                name: "SystemLog_UserLink");

            // Three "SIF" queue tables are dropped in stages: SystemQueueConnection here,
            // SystemQueueMessage later, and SystemQueue after both.
            migrationBuilder.DropTable(
                name: "SystemQueueConnection",
                schema: "SIF");

            // Each Tasks_ action, execution and occurrence table is dropped before Tasks_Task.
            migrationBuilder.DropTable(
                name: "Tasks_AlertAction");

            migrationBuilder.DropTable(
                name: "Tasks_EmailAction");

            migrationBuilder.DropTable(
                name: "Tasks_Execution");

            migrationBuilder.DropTable(
                name: "Tasks_Occurrence");

            migrationBuilder.DropTable(
                name: "Tasks_PublishAction");

            migrationBuilder.DropTable(
                name: "Tasks_ReportAction");

            migrationBuilder.DropTable(
                name: "Tasks_StatusAction");

            migrationBuilder.DropTable(
                name: "TDSRoom");

            migrationBuilder.DropTable(
                name: "TeachingGroup",
                schema: "SIF");

            migrationBuilder.DropTable(
                name: "TimetableCellInfo",
                schema: "SIF");

            migrationBuilder.DropTable(
                name: "TimetableInfo",
                schema: "SIF");

            migrationBuilder.DropTable(
                name: "TimeTableSubject",
                schema: "SIF");

            // The TT_ link tables come first. TT_Class, TT_RollClassGroup, TT_Subject,
            // TT_RollClass, TT_YearLevel and TT_File follow in later layers, so a TT_ table must
            // stay above anything it references.
            migrationBuilder.DropTable(
                name: "TT_ClassLine");

            migrationBuilder.DropTable(
                name: "TT_ClassStudent");

            migrationBuilder.DropTable(
                name: "TT_CourseInstance");

            migrationBuilder.DropTable(
                name: "TT_CourseRoom");

            migrationBuilder.DropTable(
                name: "TT_CourseTeacher");

            migrationBuilder.DropTable(
                name: "TT_FieldData");

            migrationBuilder.DropTable(
                name: "TT_MeetingInstance");

            migrationBuilder.DropTable(
                name: "TT_MeetingTeacher");

            migrationBuilder.DropTable(
                name: "TT_MeetingUnavailable");

            migrationBuilder.DropTable(
                name: "TT_RollClassGroupAllocation");

            migrationBuilder.DropTable(
                name: "TT_RollClassGroupMultiRollClassGroup");

            migrationBuilder.DropTable(
                name: "TT_RollClassGroupUnavailable");

            migrationBuilder.DropTable(
                name: "TT_RoomUnavailable");

            migrationBuilder.DropTable(
                name: "TT_Settings_Teacher");

            migrationBuilder.DropTable(
                name: "TT_SOLink");

            migrationBuilder.DropTable(
                name: "TT_SubjectFaculty");

            migrationBuilder.DropTable(
                name: "TT_TeacherFaculty");

            migrationBuilder.DropTable(
                name: "TT_TeacherUnavailable");

            migrationBuilder.DropTable(
                name: "TT_TeacherUnscheduledDuty");

            migrationBuilder.DropTable(
                name: "TT_YardDutySession");

            // The User* tables (activation, security keys, memberships, preferences, recovery and
            // sessions) are all removed before UserGroups, UserSessions, UserSet and finally User.
            migrationBuilder.DropTable(
                name: "UserActivation");

            migrationBuilder.DropTable(
                name: "UserFido2");

            migrationBuilder.DropTable(
                name: "UserGroupMemberships");

            migrationBuilder.DropTable(
                name: "UserPreference");

            migrationBuilder.DropTable(
                name: "UserRecovery");

            // UserRole_Apps, UserRole_Groups and UserRole_Memberships precede UserRoles.
            migrationBuilder.DropTable(
                name: "UserRole_Apps");

            migrationBuilder.DropTable(
                name: "UserRole_Groups");

            migrationBuilder.DropTable(
                name: "UserRole_Memberships");

            migrationBuilder.DropTable(
                name: "UserSessionApplications");

            migrationBuilder.DropTable(
                name: "UserSetMemberships");

            migrationBuilder.DropTable(
                name: "UserSystemAccess");

            // The WP_ tables unwind in layers too, with WP_Constraint, WP_Class and WP_Rule in the
            // middle, and WP_Student, WP_Subject and WP_File among the last.
            migrationBuilder.DropTable(
                name: "WP_ConstraintSubject");

            migrationBuilder.DropTable(
                name: "WP_FileUser");

            migrationBuilder.DropTable(
                name: "WP_ParentConfirmation");

            migrationBuilder.DropTable(
                name: "WP_Preference");

            migrationBuilder.DropTable(
                name: "WP_RestrictedClass");

            migrationBuilder.DropTable(
                name: "WP_RuleChild");

            migrationBuilder.DropTable(
                name: "WP_RuleGroup");

            migrationBuilder.DropTable(
                name: "WP_RuleParent");

            migrationBuilder.DropTable(
                name: "WP_StreamGroup");

            // This block starts the second layer, made of tables whose likely dependents have
            // already been dropped above. Archive_Students and Archive_ClassGroups join
            // Archive_Meetings and Archive_MRCGs here.
            migrationBuilder.DropTable(
                name: "Archive_Meetings");

            migrationBuilder.DropTable(
                name: "Archive_MRCGs");

            migrationBuilder.DropTable(
                name: "Archive_Students");

            migrationBuilder.DropTable(
                name: "Archive_ClassGroups");

            migrationBuilder.DropTable(
                name: "CM_Class");

            migrationBuilder.DropTable(
                name: "CM_Period");

            migrationBuilder.DropTable(
                name: "Contact");

            migrationBuilder.DropTable(
                name: "DO_CalendarActivityTeacherRoomLinks");

            migrationBuilder.DropTable(
                name: "DO_EmergencyTeachers");

            // Archive_LessonDigest goes after the DO_ digest and overlay tables above it, and
            // before the later Archive_ layers.
            migrationBuilder.DropTable(
                name: "Archive_LessonDigest");

            migrationBuilder.DropTable(
                name: "DO_LessonCancellations");

            migrationBuilder.DropTable(
                name: "DO_YardDutyCancellations");

            migrationBuilder.DropTable(
                name: "DO_RoomAvailability");

            // DO_LessonCancellations, DO_RoomAvailability and DO_TeacherAbsences are dropped here.
            // Their matching *Reasons tables wait until near the end.
            migrationBuilder.DropTable(
                name: "DO_TeacherAbsences");

            migrationBuilder.DropTable(
                name: "EmailTemplate");

            // SIFConsumptions is dropped from "SIF" well before ConsumerSession and
            // RegisteredApplication in the same schema.
            migrationBuilder.DropTable(
                name: "SIFConsumptions",
                schema: "SIF");

            migrationBuilder.DropTable(
                name: "EXPORT_Bundle");

            migrationBuilder.DropTable(
                name: "EXPORT_File");

            migrationBuilder.DropTable(
                name: "LISSConfig");

            migrationBuilder.DropTable(
                name: "LISSConsumptions");

            migrationBuilder.DropTable(
                name: "Messaging_Notification");

            migrationBuilder.DropTable(
                name: "Messaging_Attachment");

            migrationBuilder.DropTable(
                name: "Messaging_Recipient");

            migrationBuilder.DropTable(
                name: "OrganisationUnit");

            migrationBuilder.DropTable(
                name: "QueryFilter");

            migrationBuilder.DropTable(
                name: "QueryGroupFields");

            migrationBuilder.DropTable(
                name: "TT_YardDutyAreas");

            // Address, EmailAddress and Number can go now that the Person*, School* and Contact
            // tables that sit alongside them are gone.
            migrationBuilder.DropTable(
                name: "Address");

            migrationBuilder.DropTable(
                name: "EmailAddress");

            migrationBuilder.DropTable(
                name: "Number");

            migrationBuilder.DropTable(
                name: "EmailServer");

            migrationBuilder.DropTable(
                name: "ST_Class");

            migrationBuilder.DropTable(
                name: "ST_ConstraintSplit");

            migrationBuilder.DropTable(
                name: "ST_Faculty");

            migrationBuilder.DropTable(
                name: "SO_Student");

            migrationBuilder.DropTable(
                name: "SystemLog_Rooms");

            migrationBuilder.DropTable(
                name: "SystemLog_Students");

            migrationBuilder.DropTable(
                name: "SystemLog_Subjects");

            migrationBuilder.DropTable(
                name: "SystemLog_Teachers");

            // SystemLog is dropped after the SystemLog_ link and subject tables above it, and
            // immediately before SystemLog_Users.
            migrationBuilder.DropTable(
                name: "SystemLog");

            migrationBuilder.DropTable(
                name: "SystemLog_Users");

            migrationBuilder.DropTable(
                name: "SystemQueueMessage",
                schema: "SIF");

            // Tasks_Task is dropped here, after every other Tasks_ table.
            migrationBuilder.DropTable(
                name: "Tasks_Task");

            migrationBuilder.DropTable(
                name: "Archive_Timetables");

            migrationBuilder.DropTable(
                name: "Archive_YardDuties");

            migrationBuilder.DropTable(
                name: "SO_Subject");

            migrationBuilder.DropTable(
                name: "TT_Line");

            migrationBuilder.DropTable(
                name: "TT_Student");

            migrationBuilder.DropTable(
                name: "TT_Course");

            migrationBuilder.DropTable(
                name: "TT_Fields");

            migrationBuilder.DropTable(
                name: "TT_Meeting");

            migrationBuilder.DropTable(
                name: "TT_MultiRollClassGroup");

            migrationBuilder.DropTable(
                name: "TT_Room");

            // TT_Settings follows TT_Settings_Teacher, so a settings row per teacher may reference
            // it.
            migrationBuilder.DropTable(
                name: "TT_Settings");

            migrationBuilder.DropTable(
                name: "TT_Faculty");

            migrationBuilder.DropTable(
                name: "TT_Teacher");

            migrationBuilder.DropTable(
                name: "TT_Period");

            migrationBuilder.DropTable(
                name: "UserGroups");

            migrationBuilder.DropTable(
                name: "UserRoles");

            migrationBuilder.DropTable(
                name: "UserSessions");

            migrationBuilder.DropTable(
                name: "UserSet");

            migrationBuilder.DropTable(
                name: "WP_Constraint");

            migrationBuilder.DropTable(
                name: "WP_GroupSubject");

            migrationBuilder.DropTable(
                name: "WP_Receipt");

            migrationBuilder.DropTable(
                name: "WP_Class");

            migrationBuilder.DropTable(
                name: "WP_Rule");

            migrationBuilder.DropTable(
                name: "CM_Day");

            migrationBuilder.DropTable(
                name: "DO_CalendarActivityRooms");

            migrationBuilder.DropTable(
                name: "DO_CalendarActivityTeachers");

            migrationBuilder.DropTable(
                name: "DO_CalendarActivityTimeframes");

            migrationBuilder.DropTable(
                name: "Messaging_Message");

            migrationBuilder.DropTable(
                name: "QueryField");

            migrationBuilder.DropTable(
                name: "Query");

            // States is dropped long before Countries. A table that references Countries, such as
            // States, must stay above it.
            migrationBuilder.DropTable(
                name: "States");

            migrationBuilder.DropTable(
                name: "ST_Subject");

            migrationBuilder.DropTable(
                name: "ST_Constraint");

            // SystemQueue follows SystemQueueConnection and SystemQueueMessage.
            migrationBuilder.DropTable(
                name: "SystemQueue",
                schema: "SIF");

            migrationBuilder.DropTable(
                name: "Archive_Classes");

            migrationBuilder.DropTable(
                name: "Archive_RollClasses");

            migrationBuilder.DropTable(
                name: "Archive_Rooms");

            migrationBuilder.DropTable(
                name: "Archive_Teachers");

            migrationBuilder.DropTable(
                name: "Archive_YardDutyAreas");

            migrationBuilder.DropTable(
                name: "Archive_YardDutySessions");

            migrationBuilder.DropTable(
                name: "SO_File");

            migrationBuilder.DropTable(
                name: "TT_Class");

            migrationBuilder.DropTable(
                name: "TT_RollClassGroup");

            // Room and Faculty are dropped after the SchoolResource, TDSRoom and ST_/TT_ faculty
            // link tables above them.
            migrationBuilder.DropTable(
                name: "Room");

            migrationBuilder.DropTable(
                name: "Faculty");

            migrationBuilder.DropTable(
                name: "TT_Day");

            migrationBuilder.DropTable(
                name: "WP_Group");

            migrationBuilder.DropTable(
                name: "WP_Stream");

            migrationBuilder.DropTable(
                name: "WP_Student");

            migrationBuilder.DropTable(
                name: "WP_Line");

            migrationBuilder.DropTable(
                name: "CM_Room");

            migrationBuilder.DropTable(
                name: "WP_Subject");

            migrationBuilder.DropTable(
                name: "CM_Teacher");

            migrationBuilder.DropTable(
                name: "DO_CalendarActivityDays");

            // Countries is dropped here, after States.
            migrationBuilder.DropTable(
                name: "Countries");

            migrationBuilder.DropTable(
                name: "ST_YearLevel");

            migrationBuilder.DropTable(
                name: "ST_Teacher");

            // ConsumerSession comes after the other "SIF" tables except RegisteredApplication.
            migrationBuilder.DropTable(
                name: "ConsumerSession",
                schema: "SIF");

            migrationBuilder.DropTable(
                name: "Archive_Faculties");

            migrationBuilder.DropTable(
                name: "Archive_YearLevels");

            migrationBuilder.DropTable(
                name: "Archive_Periods");

            migrationBuilder.DropTable(
                name: "SOFX");

            migrationBuilder.DropTable(
                name: "TT_Subject");

            migrationBuilder.DropTable(
                name: "TT_RollClass");

            migrationBuilder.DropTable(
                name: "Student");

            migrationBuilder.DropTable(
                name: "WP_File");

            migrationBuilder.DropTable(
                name: "CM_File");

            // DO_CalendarActivities follows DO_CalendarActivityDays, DO_CalendarActivityRooms,
            // DO_CalendarActivityTeachers and DO_CalendarActivityTimeframes. DO_Calendars is kept
            // until later.
            migrationBuilder.DropTable(
                name: "DO_CalendarActivities");

            migrationBuilder.DropTable(
                name: "ST_File");

            migrationBuilder.DropTable(
                name: "Teacher");

            // RegisteredApplication is the last "SIF" table dropped. The schema itself is not
            // removed here.
            migrationBuilder.DropTable(
                name: "RegisteredApplication",
                schema: "SIF");

            migrationBuilder.DropTable(
                name: "Archive_FacultyGroups");

            migrationBuilder.DropTable(
                name: "Archive_Days");

            migrationBuilder.DropTable(
                name: "Subject");

            migrationBuilder.DropTable(
                name: "TT_YearLevel");

            // The three *Reasons tables come after the cancellation, room availability and absence
            // tables that may point to them.
            migrationBuilder.DropTable(
                name: "DO_CancellationReasons");

            migrationBuilder.DropTable(
                name: "DO_RoomAvailabilityReasons");

            migrationBuilder.DropTable(
                name: "DO_TeacherAbsenceReasons");

            migrationBuilder.DropTable(
                name: "ClientSystem");

            migrationBuilder.DropTable(
                name: "Archive_TD");

            migrationBuilder.DropTable(
                name: "TT_File");

            migrationBuilder.DropTable(
                name: "DO_Calendars");

            migrationBuilder.DropTable(
                name: "TDFX");

            // ArchiveGroup is dropped only after every Archive_ table in this list.
            migrationBuilder.DropTable(
                name: "ArchiveGroup");

            migrationBuilder.DropTable(
                name: "DOF");

            // Folder follows all the Published* and Recycled* tables, plus DOF, SOFX and TDFX.
            migrationBuilder.DropTable(
                name: "Folder");

            // School is dropped after every School* table and just before User.
            migrationBuilder.DropTable(
                name: "School");

            // User can be dropped ahead of Person because Person's three foreign keys were removed
            // at the start.
            migrationBuilder.DropTable(
                name: "User");

            // Person is dropped last and nothing runs after it, so any table that references
            // Person has to be dropped somewhere above this line.
            migrationBuilder.DropTable(
                name: "Person");
        }
    }
}
