/*
 * Maps one row of the User table for Entity Framework Core. The scalar properties hold the
 * account's username, password and salt strings, its failure count, timeout values, lock flag and
 * audit stamps. Every other property is a navigation that EF Core fills from rows in other tables
 * whose keys point at this user. Most related types get a set of collections, one per role:
 * creator, editor, recycler, and publisher for a few. Each collection is paired by InverseProperty
 * with one named navigation on the other type. The constructor gives most collections an empty
 * HashSet, so code can add related rows before saving. The class also points to itself through
 * CreatedBy, EditedBy and RecycledBy, so users record other users in those roles.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.DBData.Primary.Model
{
    /// <summary>
    /// IX_User is an ordinary index on Username. A lookup by username can seek instead of scan, but
    /// the index is not marked IsUnique, so the database accepts two User rows with the same
    /// Username.
    /// </summary>
    [Index(nameof(Username), Name = "IX_User")]
    [Index(nameof(PersonID), Name = "IX_User_PersonID")]
    [Index(nameof(RecycledBy), Name = "IX_User_RecycledBy")]
    [Index(nameof(UserID), nameof(PersonID), Name = "IX_User_UserPerson")]
    [Table("User")]
    public class User
    {
        /// <summary>
        /// EF Core calls this parameterless constructor when it builds a User from a row, as well
        /// as when code writes new User(). Loaded users therefore also start with these empty sets
        /// before EF Core adds any related rows to them.
        /// </summary>
        public User()
        {
            // Three separate Address sets, one for each Address navigation that this class pairs
            // with User. Each starts empty, so a new user lists no addresses in any role until
            // rows are added or loaded.
            AddressCreatedByNavigations = new HashSet<Address>();
            // Every property gets its own new HashSet. If two properties shared one instance, a
            // row added as edited would also appear as created, since both properties would read
            // the same set.
            AddressEditedByNavigations = new HashSet<Address>();
            AddressRecycledByNavigations = new HashSet<Address>();
            ArchiveGroupCreatedByNavigations = new HashSet<ArchiveGroup>();
            ArchiveGroupEditedByNavigations = new HashSet<ArchiveGroup>();
            ArchiveGroupRecycledByNavigations = new HashSet<ArchiveGroup>();
            // Only one set is made for Authentication_AccessLog, because this class pairs a single
            // navigation on that type with User.
            Authentication_AccessLogs = new HashSet<Authentication_AccessLog>();
            Authentication_UserSecondFactors = new HashSet<Authentication_UserSecondFactor>();
            CM_ClassCreatedByNavigations = new HashSet<CM_Class>();
            CM_ClassEditedByNavigations = new HashSet<CM_Class>();
            CM_ClassRecycledByNavigations = new HashSet<CM_Class>();
            CM_CourseChanges = new HashSet<CM_CourseChange>();
            CM_DayCreatedByNavigations = new HashSet<CM_Day>();
            CM_DayEditedByNavigations = new HashSet<CM_Day>();
            CM_DayRecycledByNavigations = new HashSet<CM_Day>();
            CM_FileCreatedByNavigations = new HashSet<CM_File>();
            CM_FileEditedByNavigations = new HashSet<CM_File>();
            CM_FileRecycledByNavigations = new HashSet<CM_File>();
            CM_LessonCreatedByNavigations = new HashSet<CM_Lesson>();
            CM_LessonEditedByNavigations = new HashSet<CM_Lesson>();
            CM_LessonRecycledByNavigations = new HashSet<CM_Lesson>();
            CM_PeriodCreatedByNavigations = new HashSet<CM_Period>();
            CM_PeriodEditedByNavigations = new HashSet<CM_Period>();
            CM_PeriodRecycledByNavigations = new HashSet<CM_Period>();
            CM_RoomCreatedByNavigations = new HashSet<CM_Room>();
            CM_RoomEditedByNavigations = new HashSet<CM_Room>();
            CM_RoomRecycledByNavigations = new HashSet<CM_Room>();
            CM_TeacherCreatedByNavigations = new HashSet<CM_Teacher>();
            CM_TeacherEditedByNavigations = new HashSet<CM_Teacher>();
            CM_TeacherRecycledByNavigations = new HashSet<CM_Teacher>();
            ClientSystemCreatedByNavigations = new HashSet<ClientSystem>();
            ClientSystemEditedByNavigations = new HashSet<ClientSystem>();
            ClientSystemRecycledByNavigations = new HashSet<ClientSystem>();
            ClientSystemVersionCreatedByNavigations = new HashSet<ClientSystemVersion>();
            ClientSystemVersionEditedByNavigations = new HashSet<ClientSystemVersion>();
            ClientSystemVersionRecycledByNavigations = new HashSet<ClientSystemVersion>();
            Contacts = new HashSet<Contact>();
            DOFCreatedByNavigations = new HashSet<DOF>();
            DOFEditedByNavigations = new HashSet<DOF>();
            // DOF gets a fourth set for its PublishedByNavigation role, so a new User holds four
            // empty DOF sets rather than the usual three.
            DOFPublishedByNavigations = new HashSet<DOF>();
            DOFRecycledByNavigations = new HashSet<DOF>();
            DO_BulletinMessageCreatedByNavigations = new HashSet<DO_BulletinMessage>();
            DO_BulletinMessageEditedByNavigations = new HashSet<DO_BulletinMessage>();
            DO_BulletinMessageRecycledByNavigations = new HashSet<DO_BulletinMessage>();
            DO_CalendarActivityCreatedByNavigations = new HashSet<DO_CalendarActivity>();
            DO_CalendarActivityDayCreatedByNavigations = new HashSet<DO_CalendarActivityDay>();
            DO_CalendarActivityDayEditedByNavigations = new HashSet<DO_CalendarActivityDay>();
            DO_CalendarActivityDayRecycledByNavigations = new HashSet<DO_CalendarActivityDay>();
            DO_CalendarActivityEditedByNavigations = new HashSet<DO_CalendarActivity>();
            DO_CalendarActivityRecycledByNavigations = new HashSet<DO_CalendarActivity>();
            DO_CalendarActivityRollClassCreatedByNavigations = new HashSet<DO_CalendarActivityRollClass>();
            DO_CalendarActivityRollClassEditedByNavigations = new HashSet<DO_CalendarActivityRollClass>();
            DO_CalendarActivityRollClassRecycledByNavigations = new HashSet<DO_CalendarActivityRollClass>();
            DO_CalendarActivityRoomCreatedByNavigations = new HashSet<DO_CalendarActivityRoom>();
            DO_CalendarActivityRoomEditedByNavigations = new HashSet<DO_CalendarActivityRoom>();
            DO_CalendarActivityRoomRecycledByNavigations = new HashSet<DO_CalendarActivityRoom>();
            DO_CalendarActivityStudentCreatedByNavigations = new HashSet<DO_CalendarActivityStudent>();
            DO_CalendarActivityStudentEditedByNavigations = new HashSet<DO_CalendarActivityStudent>();
            DO_CalendarActivityStudentRecycledByNavigations = new HashSet<DO_CalendarActivityStudent>();
            DO_CalendarActivityTeacherCreatedByNavigations = new HashSet<DO_CalendarActivityTeacher>();
            DO_CalendarActivityTeacherEditedByNavigations = new HashSet<DO_CalendarActivityTeacher>();
            DO_CalendarActivityTeacherRecycledByNavigations = new HashSet<DO_CalendarActivityTeacher>();
            DO_CalendarActivityTeacherRoomLinkCreatedByNavigations = new HashSet<DO_CalendarActivityTeacherRoomLink>();
            DO_CalendarActivityTeacherRoomLinkEditedByNavigations = new HashSet<DO_CalendarActivityTeacherRoomLink>();
            DO_CalendarActivityTeacherRoomLinkRecycledByNavigations = new HashSet<DO_CalendarActivityTeacherRoomLink>();
            DO_CalendarActivityTimeframeCreatedByNavigations = new HashSet<DO_CalendarActivityTimeframe>();
            DO_CalendarActivityTimeframeEditedByNavigations = new HashSet<DO_CalendarActivityTimeframe>();
            DO_CalendarActivityTimeframeRecycledByNavigations = new HashSet<DO_CalendarActivityTimeframe>();
            DO_CalendarCreatedByNavigations = new HashSet<DO_Calendar>();
            DO_CalendarDayEditCreatedByNavigations = new HashSet<DO_CalendarDayEdit>();
            DO_CalendarDayEditEditedByNavigations = new HashSet<DO_CalendarDayEdit>();
            DO_CalendarDayEditRecycledByNavigations = new HashSet<DO_CalendarDayEdit>();
            DO_CalendarEditedByNavigations = new HashSet<DO_Calendar>();
            DO_CalendarRecycledByNavigations = new HashSet<DO_Calendar>();
            DO_CancellationReasonCreatedByNavigations = new HashSet<DO_CancellationReason>();
            DO_CancellationReasonEditedByNavigations = new HashSet<DO_CancellationReason>();
            DO_CancellationReasonRecycledByNavigations = new HashSet<DO_CancellationReason>();
            DO_DOSettingCreatedByNavigations = new HashSet<DO_DOSetting>();
            DO_DOSettingEditedByNavigations = new HashSet<DO_DOSetting>();
            DO_DOSettingRecycledByNavigations = new HashSet<DO_DOSetting>();
            DO_EmergencyTeacherAvailabilityCreatedByNavigations = new HashSet<DO_EmergencyTeacherAvailability>();
            DO_EmergencyTeacherAvailabilityEditedByNavigations = new HashSet<DO_EmergencyTeacherAvailability>();
            DO_EmergencyTeacherAvailabilityRecycledByNavigations = new HashSet<DO_EmergencyTeacherAvailability>();
            DO_EmergencyTeacherCreatedByNavigations = new HashSet<DO_EmergencyTeacher>();
            DO_EmergencyTeacherEditedByNavigations = new HashSet<DO_EmergencyTeacher>();
            DO_EmergencyTeacherRecycledByNavigations = new HashSet<DO_EmergencyTeacher>();
            DO_LessonCancellationCreatedByNavigations = new HashSet<DO_LessonCancellation>();
            DO_LessonCancellationEditedByNavigations = new HashSet<DO_LessonCancellation>();
            DO_LessonCancellationRecycledByNavigations = new HashSet<DO_LessonCancellation>();
            DO_LoadAdjustmentCreatedByNavigations = new HashSet<DO_LoadAdjustment>();
            DO_LoadAdjustmentEditedByNavigations = new HashSet<DO_LoadAdjustment>();
            DO_LoadAdjustmentRecycledByNavigations = new HashSet<DO_LoadAdjustment>();
            DO_ReminderMessageCreatedByNavigations = new HashSet<DO_ReminderMessage>();
            DO_ReminderMessageEditedByNavigations = new HashSet<DO_ReminderMessage>();
            DO_ReminderMessageRecycledByNavigations = new HashSet<DO_ReminderMessage>();
            DO_RoomAvailabilityCreatedByNavigations = new HashSet<DO_RoomAvailability>();
            DO_RoomAvailabilityEditedByNavigations = new HashSet<DO_RoomAvailability>();
            DO_RoomAvailabilityReasonCreatedByNavigations = new HashSet<DO_RoomAvailabilityReason>();
            DO_RoomAvailabilityReasonEditedByNavigations = new HashSet<DO_RoomAvailabilityReason>();
            DO_RoomAvailabilityReasonRecycledByNavigations = new HashSet<DO_RoomAvailabilityReason>();
            DO_RoomAvailabilityRecycledByNavigations = new HashSet<DO_RoomAvailability>();
            DO_RoomExtensionCreatedByNavigations = new HashSet<DO_RoomExtension>();
            DO_RoomExtensionEditedByNavigations = new HashSet<DO_RoomExtension>();
            DO_RoomExtensionRecycledByNavigations = new HashSet<DO_RoomExtension>();
            DO_RoomReplacementCreatedByNavigations = new HashSet<DO_RoomReplacement>();
            DO_RoomReplacementEditedByNavigations = new HashSet<DO_RoomReplacement>();
            DO_RoomReplacementRecycledByNavigations = new HashSet<DO_RoomReplacement>();
            DO_StudentAttendanceChangeCreatedByNavigations = new HashSet<DO_StudentAttendanceChange>();
            DO_StudentAttendanceChangeEditedByNavigations = new HashSet<DO_StudentAttendanceChange>();
            DO_StudentAttendanceChangeRecycledByNavigations = new HashSet<DO_StudentAttendanceChange>();
            DO_TeacherAbsenceCreatedByNavigations = new HashSet<DO_TeacherAbsence>();
            DO_TeacherAbsenceEditedByNavigations = new HashSet<DO_TeacherAbsence>();
            DO_TeacherAbsenceReasonCreatedByNavigations = new HashSet<DO_TeacherAbsenceReason>();
            DO_TeacherAbsenceReasonEditedByNavigations = new HashSet<DO_TeacherAbsenceReason>();
            DO_TeacherAbsenceReasonRecycledByNavigations = new HashSet<DO_TeacherAbsenceReason>();
            DO_TeacherAbsenceRecycledByNavigations = new HashSet<DO_TeacherAbsence>();
            DO_TeacherDetailCreatedByNavigations = new HashSet<DO_TeacherDetail>();
            DO_TeacherDetailEditedByNavigations = new HashSet<DO_TeacherDetail>();
            DO_TeacherDetailRecycledByNavigations = new HashSet<DO_TeacherDetail>();
            DO_TeacherReplacementCreatedByNavigations = new HashSet<DO_TeacherReplacement>();
            DO_TeacherReplacementEditedByNavigations = new HashSet<DO_TeacherReplacement>();
            DO_TeacherReplacementRecycledByNavigations = new HashSet<DO_TeacherReplacement>();
            DO_TeacherUncountedCreatedByNavigations = new HashSet<DO_TeacherUncounted>();
            DO_TeacherUncountedEditedByNavigations = new HashSet<DO_TeacherUncounted>();
            DO_UnsupervisedClassCreatedByNavigations = new HashSet<DO_UnsupervisedClass>();
            DO_UnsupervisedClassEditedByNavigations = new HashSet<DO_UnsupervisedClass>();
            DO_UnsupervisedClassRecycledByNavigations = new HashSet<DO_UnsupervisedClass>();
            DO_YardDutyCancellationCreatedByNavigations = new HashSet<DO_YardDutyCancellation>();
            DO_YardDutyCancellationEditedByNavigations = new HashSet<DO_YardDutyCancellation>();
            DO_YardDutyCancellationRecycledByNavigations = new HashSet<DO_YardDutyCancellation>();
            EXPORT_Bundles = new HashSet<EXPORT_Bundle>();
            EmailAddressCreatedByNavigations = new HashSet<EmailAddress>();
            EmailAddressEditedByNavigations = new HashSet<EmailAddress>();
            EmailAddressRecycledByNavigations = new HashSet<EmailAddress>();
            EmailServerCreatedByNavigations = new HashSet<EmailServer>();
            EmailServerEditedByNavigations = new HashSet<EmailServer>();
            EmailServerRecycledByNavigations = new HashSet<EmailServer>();
            EmailTemplateCreatedByNavigations = new HashSet<EmailTemplate>();
            EmailTemplateEditedByNavigations = new HashSet<EmailTemplate>();
            EmailTemplateRecycledByNavigations = new HashSet<EmailTemplate>();
            FacultyCreatedByNavigations = new HashSet<Faculty>();
            FacultyEditedByNavigations = new HashSet<Faculty>();
            FacultyRecycledByNavigations = new HashSet<Faculty>();
            FolderCreatedByNavigations = new HashSet<Folder>();
            FolderEditedByNavigations = new HashSet<Folder>();
            FolderRecycledByNavigations = new HashSet<Folder>();
            // These three User sets are filled from other User rows whose CreatedBy, EditedBy or
            // RecycledBy holds this user's key. The constructor only creates the empty sets and
            // never builds another User, so constructing one cannot recurse.
            InverseCreatedByNavigation = new HashSet<User>();
            InverseEditedByNavigation = new HashSet<User>();
            InverseRecycledByNavigation = new HashSet<User>();
            MaintenanceMessageCreatedByNavigations = new HashSet<MaintenanceMessage>();
            MaintenanceMessageEditedByNavigations = new HashSet<MaintenanceMessage>();
            MaintenanceMessageRecycledByNavigations = new HashSet<MaintenanceMessage>();
            NumberCreatedByNavigations = new HashSet<Number>();
            NumberEditedByNavigations = new HashSet<Number>();
            NumberRecycledByNavigations = new HashSet<Number>();
            PasswordHistories = new HashSet<PasswordHistory>();
            PersonAddresses = new HashSet<PersonAddress>();
            PersonCreatedByNavigations = new HashSet<Person>();
            PersonEditedByNavigations = new HashSet<Person>();
            PersonEmailAddresses = new HashSet<PersonEmailAddress>();
            PersonNumbers = new HashSet<PersonNumber>();
            PersonRecycledByNavigations = new HashSet<Person>();
            ProductSubscriptions = new HashSet<ProductSubscription>();
            QueryCreatedByNavigations = new HashSet<Query>();
            QueryEditedByNavigations = new HashSet<Query>();
            QueryFilterCreatedByNavigations = new HashSet<QueryFilter>();
            QueryFilterEditedByNavigations = new HashSet<QueryFilter>();
            QueryFilterItemCreatedByNavigations = new HashSet<QueryFilterItem>();
            QueryFilterItemEditedByNavigations = new HashSet<QueryFilterItem>();
            QueryFilterItemRecycledByNavigations = new HashSet<QueryFilterItem>();
            QueryFilterRecycledByNavigations = new HashSet<QueryFilter>();
            QueryGroupFieldCreatedByNavigations = new HashSet<QueryGroupField>();
            QueryGroupFieldEditedByNavigations = new HashSet<QueryGroupField>();
            QueryGroupFieldRecycledByNavigations = new HashSet<QueryGroupField>();
            QueryItemCreatedByNavigations = new HashSet<QueryItem>();
            QueryItemEditedByNavigations = new HashSet<QueryItem>();
            QueryItemRecycledByNavigations = new HashSet<QueryItem>();
            QueryRecycledByNavigations = new HashSet<Query>();
            RegisteredApplications = new HashSet<RegisteredApplication>();
            RoomCreatedByNavigations = new HashSet<Room>();
            RoomEditedByNavigations = new HashSet<Room>();
            RoomRecycledByNavigations = new HashSet<Room>();
            AreaCreatedByNavigations = new HashSet<Area>();
            AreaEditedByNavigations = new HashSet<Area>();
            AreaRecycledByNavigations = new HashSet<Area>();
            SOFXCreatedByNavigations = new HashSet<SOFX>();
            SOFXPublishedByNavigations = new HashSet<SOFX>();
            SOFXRecycledByNavigations = new HashSet<SOFX>();
            SO_FileCreatedByNavigations = new HashSet<SO_File>();
            SO_FileEditedByNavigations = new HashSet<SO_File>();
            SO_FileRecycledByNavigations = new HashSet<SO_File>();
            SO_StudentCreatedByNavigations = new HashSet<SO_Student>();
            SO_StudentEditedByNavigations = new HashSet<SO_Student>();
            SO_StudentRecycledByNavigations = new HashSet<SO_Student>();
            SO_SubjectCreatedByNavigations = new HashSet<SO_Subject>();
            SO_SubjectEditedByNavigations = new HashSet<SO_Subject>();
            SO_SubjectRecycledByNavigations = new HashSet<SO_Subject>();
            SO_OptionCreatedByNavigations = new HashSet<SO_Option>();
            SO_OptionEditedByNavigations = new HashSet<SO_Option>();
            SO_OptionRecycledByNavigations = new HashSet<SO_Option>();
            SO_ConstraintCreatedByNavigations = new HashSet<SO_Constraint>();
            SO_ConstraintEditedByNavigations = new HashSet<SO_Constraint>();
            SO_ConstraintRecycledByNavigations = new HashSet<SO_Constraint>();
            SO_LineCreatedByNavigations = new HashSet<SO_Line>();
            SO_LineEditedByNavigations = new HashSet<SO_Line>();
            SO_LineRecycledByNavigations = new HashSet<SO_Line>();
            SO_ClassCreatedByNavigations = new HashSet<SO_Class>();
            SO_ClassEditedByNavigations = new HashSet<SO_Class>();
            SO_ClassRecycledByNavigations = new HashSet<SO_Class>();
            SO_PreferenceCreatedByNavigations = new HashSet<SO_Preference>();
            SO_PreferenceEditedByNavigations = new HashSet<SO_Preference>();
            SO_PreferenceRecycledByNavigations = new HashSet<SO_Preference>();
            ST_ClassCreatedByNavigations = new HashSet<ST_Class>();
            ST_ClassEditedByNavigations = new HashSet<ST_Class>();
            ST_ClassRecycledByNavigations = new HashSet<ST_Class>();
            ST_ConstraintClassCreatedByNavigations = new HashSet<ST_ConstraintClass>();
            ST_ConstraintClassEditedByNavigations = new HashSet<ST_ConstraintClass>();
            ST_ConstraintClassRecycledByNavigations = new HashSet<ST_ConstraintClass>();
            ST_ConstraintConstraintCreatedByNavigations = new HashSet<ST_ConstraintConstraint>();
            ST_ConstraintConstraintEditedByNavigations = new HashSet<ST_ConstraintConstraint>();
            ST_ConstraintConstraintRecycledByNavigations = new HashSet<ST_ConstraintConstraint>();
            ST_ConstraintCreatedByNavigations = new HashSet<ST_Constraint>();
            ST_ConstraintEditedByNavigations = new HashSet<ST_Constraint>();
            ST_ConstraintRecycledByNavigations = new HashSet<ST_Constraint>();
            ST_ConstraintSplitCreatedByNavigations = new HashSet<ST_ConstraintSplit>();
            ST_ConstraintSplitEditedByNavigations = new HashSet<ST_ConstraintSplit>();
            ST_ConstraintSplitRecycledByNavigations = new HashSet<ST_ConstraintSplit>();
            ST_FacultyCreatedByNavigations = new HashSet<ST_Faculty>();
            ST_FacultyEditedByNavigations = new HashSet<ST_Faculty>();
            ST_FacultyRecycledByNavigations = new HashSet<ST_Faculty>();
            ST_FileCreatedByNavigations = new HashSet<ST_File>();
            ST_FileEditedByNavigations = new HashSet<ST_File>();
            ST_FileRecycledByNavigations = new HashSet<ST_File>();
            ST_SubjectCreatedByNavigations = new HashSet<ST_Subject>();
            ST_SubjectEditedByNavigations = new HashSet<ST_Subject>();
            ST_SubjectFacultyCreatedByNavigations = new HashSet<ST_SubjectFaculty>();
            ST_SubjectFacultyEditedByNavigations = new HashSet<ST_SubjectFaculty>();
            ST_SubjectFacultyRecycledByNavigations = new HashSet<ST_SubjectFaculty>();
            ST_SubjectRecycledByNavigations = new HashSet<ST_Subject>();
            ST_TeacherClassCreatedByNavigations = new HashSet<ST_TeacherClass>();
            ST_TeacherClassEditedByNavigations = new HashSet<ST_TeacherClass>();
            ST_TeacherClassRecycledByNavigations = new HashSet<ST_TeacherClass>();
            ST_TeacherCreatedByNavigations = new HashSet<ST_Teacher>();
            ST_TeacherEditedByNavigations = new HashSet<ST_Teacher>();
            ST_TeacherFacultyCreatedByNavigations = new HashSet<ST_TeacherFaculty>();
            ST_TeacherFacultyEditedByNavigations = new HashSet<ST_TeacherFaculty>();
            ST_TeacherFacultyRecycledByNavigations = new HashSet<ST_TeacherFaculty>();
            ST_TeacherRecycledByNavigations = new HashSet<ST_Teacher>();
            SchoolAddresses = new HashSet<SchoolAddress>();
            SchoolContacts = new HashSet<SchoolContact>();
            SchoolEmailAddresses = new HashSet<SchoolEmailAddress>();
            SchoolNumbers = new HashSet<SchoolNumber>();
            SchoolPeople = new HashSet<SchoolPerson>();
            SchoolResourceCreatedByNavigations = new HashSet<SchoolResource>();
            SchoolResourceEditedByNavigations = new HashSet<SchoolResource>();
            SchoolResourceRecycledByNavigations = new HashSet<SchoolResource>();
            Schools = new HashSet<School>();
            SendFromAddressCreatedByNavigations = new HashSet<SendFromAddress>();
            SendFromAddressEditedByNavigations = new HashSet<SendFromAddress>();
            SendFromAddressRecycledByNavigations = new HashSet<SendFromAddress>();
            StudentCreatedByNavigations = new HashSet<Student>();
            StudentEditedByNavigations = new HashSet<Student>();
            StudentRecycledByNavigations = new HashSet<Student>();
            SubjectCreatedByNavigations = new HashSet<Subject>();
            SubjectEditedByNavigations = new HashSet<Subject>();
            SubjectRecycledByNavigations = new HashSet<Subject>();
            Subscriptions = new HashSet<Subscription>();
            SystemLogs = new HashSet<SystemLog>();
            TDFXCreatedByNavigations = new HashSet<TDFX>();
            TDFXPublishedByNavigations = new HashSet<TDFX>();
            TDFXRecycledByNavigations = new HashSet<TDFX>();
            TDSRooms = new HashSet<TDSRoom>();
            TT_ClassLines = new HashSet<TT_ClassLine>();
            TT_ClassStudents = new HashSet<TT_ClassStudent>();
            TT_Classes = new HashSet<TT_Class>();
            TT_CourseInstanceCreatedByNavigations = new HashSet<TT_CourseInstance>();
            TT_CourseInstanceEditedByNavigations = new HashSet<TT_CourseInstance>();
            TT_CourseInstanceRecycledByNavigations = new HashSet<TT_CourseInstance>();
            TT_CourseRooms = new HashSet<TT_CourseRoom>();
            TT_CourseTeachers = new HashSet<TT_CourseTeacher>();
            TT_Courses = new HashSet<TT_Course>();
            TT_FacultyCreatedByNavigations = new HashSet<TT_Faculty>();
            TT_FacultyEditedByNavigations = new HashSet<TT_Faculty>();
            TT_FacultyRecycledByNavigations = new HashSet<TT_Faculty>();
            TT_FileCreatedByNavigations = new HashSet<TT_File>();
            TT_FileEditedByNavigations = new HashSet<TT_File>();
            TT_FileRecycledByNavigations = new HashSet<TT_File>();
            TT_LineCreatedByNavigations = new HashSet<TT_Line>();
            TT_LineEditedByNavigations = new HashSet<TT_Line>();
            TT_LineRecycledByNavigations = new HashSet<TT_Line>();
            TT_MeetingInstanceCreatedByNavigations = new HashSet<TT_MeetingInstance>();
            TT_MeetingInstanceEditedByNavigations = new HashSet<TT_MeetingInstance>();
            TT_MeetingInstanceRecycledByNavigations = new HashSet<TT_MeetingInstance>();
            TT_MeetingTeachers = new HashSet<TT_MeetingTeacher>();
            TT_MeetingUnavailables = new HashSet<TT_MeetingUnavailable>();
            TT_Meetings = new HashSet<TT_Meeting>();
            TT_MultiRollClassGroupCreatedByNavigations = new HashSet<TT_MultiRollClassGroup>();
            TT_MultiRollClassGroupEditedByNavigations = new HashSet<TT_MultiRollClassGroup>();
            TT_MultiRollClassGroupRecycledByNavigations = new HashSet<TT_MultiRollClassGroup>();
            TT_RollClassCreatedByNavigations = new HashSet<TT_RollClass>();
            TT_RollClassEditedByNavigations = new HashSet<TT_RollClass>();
            TT_RollClassGroupAllocationCreatedByNavigations = new HashSet<TT_RollClassGroupAllocation>();
            TT_RollClassGroupAllocationEditedByNavigations = new HashSet<TT_RollClassGroupAllocation>();
            TT_RollClassGroupAllocationRecycledByNavigations = new HashSet<TT_RollClassGroupAllocation>();
            TT_RollClassGroupCreatedByNavigations = new HashSet<TT_RollClassGroup>();
            TT_RollClassGroupEditedByNavigations = new HashSet<TT_RollClassGroup>();
            TT_RollClassGroupRecycledByNavigations = new HashSet<TT_RollClassGroup>();
            TT_RollClassGroupUnavailables = new HashSet<TT_RollClassGroupUnavailable>();
            TT_RollClassRecycledByNavigations = new HashSet<TT_RollClass>();
            TT_RoomCreatedByNavigations = new HashSet<TT_Room>();
            TT_RoomEditedByNavigations = new HashSet<TT_Room>();
            TT_RoomRecycledByNavigations = new HashSet<TT_Room>();
            TT_RoomUnavailables = new HashSet<TT_RoomUnavailable>();
            TT_SOLinks = new HashSet<TT_SOLink>();
            TT_StudentCreatedByNavigations = new HashSet<TT_Student>();
            TT_StudentEditedByNavigations = new HashSet<TT_Student>();
            TT_StudentRecycledByNavigations = new HashSet<TT_Student>();
            TT_SubjectCreatedByNavigations = new HashSet<TT_Subject>();
            TT_SubjectEditedByNavigations = new HashSet<TT_Subject>();
            TT_SubjectFacultyCreatedByNavigations = new HashSet<TT_SubjectFaculty>();
            TT_SubjectFacultyEditedByNavigations = new HashSet<TT_SubjectFaculty>();
            TT_SubjectFacultyRecycledByNavigations = new HashSet<TT_SubjectFaculty>();
            TT_SubjectRecycledByNavigations = new HashSet<TT_Subject>();
            TT_TeacherCreatedByNavigations = new HashSet<TT_Teacher>();
            TT_TeacherEditedByNavigations = new HashSet<TT_Teacher>();
            TT_TeacherFacultyCreatedByNavigations = new HashSet<TT_TeacherFaculty>();
            TT_TeacherFacultyEditedByNavigations = new HashSet<TT_TeacherFaculty>();
            TT_TeacherFacultyRecycledByNavigations = new HashSet<TT_TeacherFaculty>();
            TT_TeacherRecycledByNavigations = new HashSet<TT_Teacher>();
            TT_TeacherUnavailables = new HashSet<TT_TeacherUnavailable>();
            TT_YardDutyAreas = new HashSet<TT_YardDutyArea>();
            TT_YardDutySessions = new HashSet<TT_YardDutySession>();
            TT_YearLevelCreatedByNavigations = new HashSet<TT_YearLevel>();
            TT_YearLevelEditedByNavigations = new HashSet<TT_YearLevel>();
            TT_YearLevelRecycledByNavigations = new HashSet<TT_YearLevel>();
            Tasks_AlertActionCreatedByNavigations = new HashSet<Tasks_AlertAction>();
            Tasks_AlertActionEditedByNavigations = new HashSet<Tasks_AlertAction>();
            Tasks_AlertActionRecycledByNavigations = new HashSet<Tasks_AlertAction>();
            Tasks_EmailActionCreatedByNavigations = new HashSet<Tasks_EmailAction>();
            Tasks_EmailActionEditedByNavigations = new HashSet<Tasks_EmailAction>();
            Tasks_EmailActionRecycledByNavigations = new HashSet<Tasks_EmailAction>();
            Tasks_ExecutionCreatedByNavigations = new HashSet<Tasks_Execution>();
            Tasks_ExecutionEditedByNavigations = new HashSet<Tasks_Execution>();
            Tasks_ExecutionRecycledByNavigations = new HashSet<Tasks_Execution>();
            Tasks_OccurrenceCreatedByNavigations = new HashSet<Tasks_Occurrence>();
            Tasks_OccurrenceEditedByNavigations = new HashSet<Tasks_Occurrence>();
            Tasks_OccurrenceRecycledByNavigations = new HashSet<Tasks_Occurrence>();
            Tasks_PublishActionCreatedByNavigations = new HashSet<Tasks_PublishAction>();
            Tasks_PublishActionEditedByNavigations = new HashSet<Tasks_PublishAction>();
            Tasks_PublishActionRecycledByNavigations = new HashSet<Tasks_PublishAction>();
            Tasks_ReportActionCreatedByNavigations = new HashSet<Tasks_ReportAction>();
            Tasks_ReportActionEditedByNavigations = new HashSet<Tasks_ReportAction>();
            Tasks_ReportActionRecycledByNavigations = new HashSet<Tasks_ReportAction>();
            Tasks_StatusActionCreatedByNavigations = new HashSet<Tasks_StatusAction>();
            Tasks_StatusActionEditedByNavigations = new HashSet<Tasks_StatusAction>();
            Tasks_StatusActionRecycledByNavigations = new HashSet<Tasks_StatusAction>();
            Tasks_TaskCreatedByNavigations = new HashSet<Tasks_Task>();
            Tasks_TaskEditedByNavigations = new HashSet<Tasks_Task>();
            Tasks_TaskRecycledByNavigations = new HashSet<Tasks_Task>();
            TeacherCreatedByNavigations = new HashSet<Teacher>();
            TeacherEditedByNavigations = new HashSet<Teacher>();
            TeacherRecycledByNavigations = new HashSet<Teacher>();
            UserActivations = new HashSet<UserActivation>();
            UserGroupMembershipRecycledByNavigations = new HashSet<UserGroupMembership>();
            // UserGroupMembership gets two sets because two of its navigations are paired here:
            // User and RecycledByNavigation. The same membership row can sit in both sets of one
            // user.
            UserGroupMembershipUsers = new HashSet<UserGroupMembership>();
            UserGroups = new HashSet<UserGroup>();
            UserPreferences = new HashSet<UserPreference>();
            UserRecoveries = new HashSet<UserRecovery>();
            UserRole_Memberships = new HashSet<UserRole_Membership>();
            UserSessions = new HashSet<UserSession>();
            UserSetMemberships = new HashSet<UserSetMembership>();
            UserSets = new HashSet<UserSet>();
            UserSystemAccessCreatedByNavigations = new HashSet<UserSystemAccess>();
            UserSystemAccessEditedByNavigations = new HashSet<UserSystemAccess>();
            UserSystemAccessRecycledByNavigations = new HashSet<UserSystemAccess>();
            // UserSystemAccess is paired through four navigations: three role ones plus User.
            // Together with DOF, it is one of two types that get four sets in this constructor.
            UserSystemAccessUsers = new HashSet<UserSystemAccess>();
            WP_ClassCreatedByNavigations = new HashSet<WP_Class>();
            WP_ClassEditedByNavigations = new HashSet<WP_Class>();
            WP_ClassRecycledByNavigations = new HashSet<WP_Class>();
            WP_ConstraintCreatedByNavigations = new HashSet<WP_Constraint>();
            WP_ConstraintEditedByNavigations = new HashSet<WP_Constraint>();
            WP_ConstraintRecycledByNavigations = new HashSet<WP_Constraint>();
            WP_FileCreatedByNavigations = new HashSet<WP_File>();
            WP_FileEditedByNavigations = new HashSet<WP_File>();
            WP_FileRecycledByNavigations = new HashSet<WP_File>();
            WP_FileUsers = new HashSet<WP_FileUser>();
            WP_GroupCreatedByNavigations = new HashSet<WP_Group>();
            WP_GroupEditedByNavigations = new HashSet<WP_Group>();
            WP_GroupRecycledByNavigations = new HashSet<WP_Group>();
            WP_GroupSubjectCreatedByNavigations = new HashSet<WP_GroupSubject>();
            WP_GroupSubjectEditedByNavigations = new HashSet<WP_GroupSubject>();
            WP_GroupSubjectRecycledByNavigations = new HashSet<WP_GroupSubject>();
            WP_LineCreatedByNavigations = new HashSet<WP_Line>();
            WP_LineEditedByNavigations = new HashSet<WP_Line>();
            WP_LineRecycledByNavigations = new HashSet<WP_Line>();
            WP_PreferenceCreatedByNavigations = new HashSet<WP_Preference>();
            WP_PreferenceEditedByNavigations = new HashSet<WP_Preference>();
            WP_PreferenceRecycledByNavigations = new HashSet<WP_Preference>();
            WP_ReceiptCreatedByNavigations = new HashSet<WP_Receipt>();
            WP_ReceiptEditedByNavigations = new HashSet<WP_Receipt>();
            WP_ReceiptRecycledByNavigations = new HashSet<WP_Receipt>();
            WP_RuleChildCreatedByNavigations = new HashSet<WP_RuleChild>();
            WP_RuleChildEditedByNavigations = new HashSet<WP_RuleChild>();
            WP_RuleChildRecycledByNavigations = new HashSet<WP_RuleChild>();
            WP_RuleCreatedByNavigations = new HashSet<WP_Rule>();
            WP_RuleEditedByNavigations = new HashSet<WP_Rule>();
            WP_RuleGroupCreatedByNavigations = new HashSet<WP_RuleGroup>();
            WP_RuleGroupEditedByNavigations = new HashSet<WP_RuleGroup>();
            WP_RuleGroupRecycledByNavigations = new HashSet<WP_RuleGroup>();
            WP_RuleParentCreatedByNavigations = new HashSet<WP_RuleParent>();
            WP_RuleParentEditedByNavigations = new HashSet<WP_RuleParent>();
            WP_RuleParentRecycledByNavigations = new HashSet<WP_RuleParent>();
            WP_RuleRecycledByNavigations = new HashSet<WP_Rule>();
            WP_StreamCreatedByNavigations = new HashSet<WP_Stream>();
            WP_StreamEditedByNavigations = new HashSet<WP_Stream>();
            WP_StreamGroupCreatedByNavigations = new HashSet<WP_StreamGroup>();
            WP_StreamGroupEditedByNavigations = new HashSet<WP_StreamGroup>();
            WP_StreamGroupRecycledByNavigations = new HashSet<WP_StreamGroup>();
            WP_StreamRecycledByNavigations = new HashSet<WP_Stream>();
            WP_StudentCreatedByNavigations = new HashSet<WP_Student>();
            WP_StudentEditedByNavigations = new HashSet<WP_Student>();
            WP_StudentRecycledByNavigations = new HashSet<WP_Student>();
            WP_SubjectCreatedByNavigations = new HashSet<WP_Subject>();
            WP_SubjectEditedByNavigations = new HashSet<WP_Subject>();
            WP_SubjectRecycledByNavigations = new HashSet<WP_Subject>();
            Fido2 = new HashSet<UserFido2>();
            // Two sets of the same ReportShare type, told apart only by the navigation each is
            // paired with. One ReportShare row can belong to both of a user's sets.
            ReportShares = new HashSet<ReportShare>();
            SharedReports = new HashSet<ReportShare>();
        }

        /// <summary>
        /// The database does not generate the key, so code must set UserID before inserting. An
        /// unset value is saved as 0, and a second insert that also leaves it unset collides with
        /// the first on the primary key.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int UserID { get; set; }
        /// <summary>
        /// Foreign key to Person. Because an int cannot be null, the relationship is required and
        /// every User row must name an existing Person row. Setting the Person navigation on a
        /// tracked user makes EF Core write that person's key here on save.
        /// </summary>
        public int PersonID { get; set; }
        /// <summary>
        /// Required makes the column NOT NULL, and StringLength(255) sets its size. EF Core does
        /// not check the length on save, so on SQL Server a longer value is refused by the database
        /// when changes are written.
        /// </summary>
        [Required]
        [StringLength(255)]
        public string Username { get; set; }
        /// <summary>
        /// The salt is kept in its own column of at most 50 characters beside Password. As with
        /// Username, a null value is refused by the NOT NULL column rather than by code in this
        /// class.
        /// </summary>
        [Required]
        [StringLength(50)]
        public string PasswordSalt { get; set; }
        /// <summary>
        /// Up to 255 characters and required. The class stores whatever string it is given and
        /// applies no transformation of its own.
        /// </summary>
        [Required]
        [StringLength(255)]
        public string Password { get; set; }
        /// <summary>
        /// Required too, so creating a user needs some title string. It is limited to 200
        /// characters, a smaller limit than Username or Password.
        /// </summary>
        [Required]
        [StringLength(200)]
        public string WorkTitle { get; set; }
        /// <summary>
        /// Non-nullable counter that starts at 0 on a new instance. No member of this class changes
        /// it, so any counting is done by the code that updates users.
        /// </summary>
        public int FailAttempts { get; set; }
        /// <summary>
        /// Nullable double, stored as a nullable floating-point column. Null and 0 are different
        /// values here, and the class sets no unit or range for it.
        /// </summary>
        public double? TimeoutApplied { get; set; }
        /// <summary>
        /// Nullable and stored as datetime. A value saved and read back comes back rounded to that
        /// column type's precision, about 3 ms on SQL Server.
        /// </summary>
        [Column(TypeName = "datetime")]
        public DateTime? Timeout { get; set; }
        /// <summary>
        /// Non-nullable flag, false on a new instance. The class does not derive it from
        /// FailAttempts or Timeout, so each of the three must be set on its own.
        /// </summary>
        public bool Locked { get; set; }
        /// <summary>
        /// Non-nullable DateTime mapped to datetime. An unset value is DateTime.MinValue (year 1),
        /// below the datetime range that starts in 1753 on SQL Server, so saving a user without
        /// setting CreatedOn fails there.
        /// </summary>
        [Column(TypeName = "datetime")]
        public DateTime CreatedOn { get; set; }
        /// <summary>
        /// Key of the user recorded as creator. Because it is a non-nullable int, the
        /// CreatedByNavigation relationship is required, and the value must match an existing
        /// UserID when changes are saved.
        /// </summary>
        public int CreatedBy { get; set; }
        /// <summary>
        /// Same datetime mapping and year-1 default as CreatedOn, so it also needs a value before
        /// the first save.
        /// </summary>
        [Column(TypeName = "datetime")]
        public DateTime EditedOn { get; set; }
        /// <summary>
        /// Editor key, required like CreatedBy and tied to EditedByNavigation. Nothing in this
        /// class keeps it in step with EditedOn.
        /// </summary>
        public int EditedBy { get; set; }
        /// <summary>
        /// Nullable, unlike CreatedOn and EditedOn, so a row can exist with no recycle time. Null
        /// is stored as NULL and so never meets the datetime lower limit.
        /// </summary>
        [Column(TypeName = "datetime")]
        public DateTime? RecycledOn { get; set; }
        /// <summary>
        /// Nullable foreign key for the optional RecycledByNavigation relationship. Null means no
        /// user is linked; IX_User_RecycledBy covers lookups on the column.
        /// </summary>
        public int? RecycledBy { get; set; }
        /// <summary>
        /// Separate non-nullable flag. This class does not link it to RecycledOn or RecycledBy, so
        /// setting one leaves the others unchanged.
        /// </summary>
        public bool IsDeleted { get; set; }

        /// <summary>
        /// Self-referencing navigation paired with InverseCreatedByNavigation, with ForeignKey
        /// naming CreatedBy as its key. InverseProperty is needed because User has three references
        /// to User; without it, EF Core could not tell which collection belongs to which reference.
        /// </summary>
        [ForeignKey(nameof(CreatedBy))]
        [InverseProperty(nameof(User.InverseCreatedByNavigation))]
        public virtual User CreatedByNavigation { get; set; }
        /// <summary>
        /// Assigning a tracked User here makes EF Core copy that user's UserID into EditedBy on
        /// save. If the other user is tracked, EF Core also adds this user to its
        /// InverseEditedByNavigation.
        /// </summary>
        [ForeignKey(nameof(EditedBy))]
        [InverseProperty(nameof(User.InverseEditedByNavigation))]
        public virtual User EditedByNavigation { get; set; }
        /// <summary>
        /// Reference to the Person named by PersonID; the other side is Person.Users. On a new
        /// user, leaving this null does not clear PersonID, so the int value alone decides which
        /// Person row is linked.
        /// </summary>
        [ForeignKey(nameof(PersonID))]
        [InverseProperty(nameof(Person.Users))]
        public virtual Person Person { get; set; }
        /// <summary>
        /// Optional self-reference through RecycledBy. On a tracked user whose navigation was
        /// loaded, setting this to null makes EF Core write null to RecycledBy on save.
        /// </summary>
        [ForeignKey(nameof(RecycledBy))]
        [InverseProperty(nameof(User.InverseRecycledByNavigation))]
        public virtual User RecycledByNavigation { get; set; }
        /// <summary>
        /// A reference rather than a collection, with no ForeignKey on this side. The key linking
        /// AdminSystemUser to User is held on AdminSystemUser, and this navigation can reach at
        /// most one such row.
        /// </summary>
        [InverseProperty(nameof(AdminSystemUser.User))]
        public virtual AdminSystemUser AdminSystemUser { get; set; }
        /// <summary>
        /// Same shape as AdminSystemUser: a single reference paired with AdminUser.User, with the
        /// key column on the AdminUser side.
        /// </summary>
        [InverseProperty(nameof(AdminUser.User))]
        public virtual AdminUser AdminUser { get; set; }
        /// <summary>
        /// The single PendingUserPassword row linked through its User navigation. It is null here
        /// when no such row exists or when it has not been loaded.
        /// </summary>
        [InverseProperty(nameof(PendingUserPassword.User))]
        public virtual PendingUserPassword PendingUserPassword { get; set; }
        /// <summary>
        /// Campus has three navigations to User, and each collection names its partner through
        /// InverseProperty. With several references from one type to User, EF Core cannot pair them
        /// by convention and reports the relationships as ambiguous.
        /// </summary>
        [InverseProperty(nameof(Campus.CreatedByNavigation))]
        public virtual ICollection<Campus> CampusCreatedByNavigations { get; set; }
        [InverseProperty(nameof(Campus.EditedByNavigation))]
        public virtual ICollection<Campus> CampusEditedByNavigations { get; set; }
        [InverseProperty(nameof(Campus.RecycledByNavigation))]
        public virtual ICollection<Campus> CampusRecycledByNavigations { get; set; }
        /// <summary>
        /// A TermDates row created and last edited by the same user appears in both of that user's
        /// first two TermDates collections once both are loaded, since each collection filters on a
        /// different key.
        /// </summary>
        [InverseProperty(nameof(TermDates.CreatedByNavigation))]
        public virtual ICollection<TermDates> TermDatesCreatedByNavigations { get; set; }
        [InverseProperty(nameof(TermDates.EditedByNavigation))]
        public virtual ICollection<TermDates> TermDatesEditedByNavigations { get; set; }
        [InverseProperty(nameof(TermDates.RecycledByNavigation))]
        public virtual ICollection<TermDates> TermDatesRecycledByNavigations { get; set; }
        /// <summary>
        /// YearLevel is paired here for its creator and editor navigations only. No collection on
        /// this class reaches YearLevel rows through a recycler.
        /// </summary>
        [InverseProperty(nameof(YearLevel.CreatedByNavigation))]
        public virtual ICollection<YearLevel> YearLevelCreatedByNavigations { get; set; }
        [InverseProperty(nameof(YearLevel.EditedByNavigation))]
        public virtual ICollection<YearLevel> YearLevelEditedByNavigations { get; set; }
        /// <summary>
        /// Worked case: an Address created by user 4 and edited by user 9 lands in user 4's
        /// AddressCreatedByNavigations and in user 9's AddressEditedByNavigations. It is in neither
        /// user's recycled set while its recycler is unset.
        /// </summary>
        [InverseProperty(nameof(Address.CreatedByNavigation))]
        public virtual ICollection<Address> AddressCreatedByNavigations { get; set; }
        [InverseProperty(nameof(Address.EditedByNavigation))]
        public virtual ICollection<Address> AddressEditedByNavigations { get; set; }
        [InverseProperty(nameof(Address.RecycledByNavigation))]
        public virtual ICollection<Address> AddressRecycledByNavigations { get; set; }
        /// <summary>
        /// Filled only when loaded. A User read without Include(u =&gt;
        /// u.ArchiveGroupCreatedByNavigations) still holds the constructor's empty set, which does
        /// not mean the user created no ArchiveGroup rows.
        /// </summary>
        [InverseProperty(nameof(ArchiveGroup.CreatedByNavigation))]
        public virtual ICollection<ArchiveGroup> ArchiveGroupCreatedByNavigations { get; set; }
        [InverseProperty(nameof(ArchiveGroup.EditedByNavigation))]
        public virtual ICollection<ArchiveGroup> ArchiveGroupEditedByNavigations { get; set; }
        [InverseProperty(nameof(ArchiveGroup.RecycledByNavigation))]
        public virtual ICollection<ArchiveGroup> ArchiveGroupRecycledByNavigations { get; set; }
        /// <summary>
        /// Paired with the User navigation of Authentication_AccessLog, not with a creator or
        /// editor one. It lists the log rows whose User reference holds this user's key.
        /// </summary>
        [InverseProperty(nameof(Authentication_AccessLog.User))]
        public virtual ICollection<Authentication_AccessLog> Authentication_AccessLogs { get; set; }
        /// <summary>
        /// Adding an Authentication_UserSecondFactor to this set on a tracked user makes EF Core
        /// set that row's User reference, and so its key, to this UserID when changes are saved.
        /// </summary>
        [InverseProperty(nameof(Authentication_UserSecondFactor.User))]
        public virtual ICollection<Authentication_UserSecondFactor> Authentication_UserSecondFactors { get; set; }
        /// <summary>
        /// Worked case: user 7 created three CM_Class rows and later edited two of them. Loading
        /// both collections gives three and two entries, and those two rows are in both
        /// collections.
        /// </summary>
        [InverseProperty(nameof(CM_Class.CreatedByNavigation))]
        public virtual ICollection<CM_Class> CM_ClassCreatedByNavigations { get; set; }
        [InverseProperty(nameof(CM_Class.EditedByNavigation))]
        public virtual ICollection<CM_Class> CM_ClassEditedByNavigations { get; set; }
        [InverseProperty(nameof(CM_Class.RecycledByNavigation))]
        public virtual ICollection<CM_Class> CM_ClassRecycledByNavigations { get; set; }
        /// <summary>
        /// Named without a role suffix, yet paired with ChangeByNavigation on CM_CourseChange. It
        /// holds the course changes whose ChangeByNavigation points at this user.
        /// </summary>
        [InverseProperty(nameof(CM_CourseChange.ChangeByNavigation))]
        public virtual ICollection<CM_CourseChange> CM_CourseChanges { get; set; }
        /// <summary>
        /// Removing a row from one of these sets on a tracked user breaks that one relationship.
        /// Whether EF Core then clears the row's key, deletes the row or throws depends on whether
        /// the matching key on CM_Day is nullable and on the delete setup.
        /// </summary>
        [InverseProperty(nameof(CM_Day.CreatedByNavigation))]
        public virtual ICollection<CM_Day> CM_DayCreatedByNavigations { get; set; }
        [InverseProperty(nameof(CM_Day.EditedByNavigation))]
        public virtual ICollection<CM_Day> CM_DayEditedByNavigations { get; set; }
        [InverseProperty(nameof(CM_Day.RecycledByNavigation))]
        public virtual ICollection<CM_Day> CM_DayRecycledByNavigations { get; set; }
        /// <summary>
        /// Each role filters on its own key on CM_File. Listing every CM_File this user touched
        /// needs the three collections merged, and a file the user both created and recycled shows
        /// up in two of them.
        /// </summary>
        [InverseProperty(nameof(CM_File.CreatedByNavigation))]
        public virtual ICollection<CM_File> CM_FileCreatedByNavigations { get; set; }
        [InverseProperty(nameof(CM_File.EditedByNavigation))]
        public virtual ICollection<CM_File> CM_FileEditedByNavigations { get; set; }
        [InverseProperty(nameof(CM_File.RecycledByNavigation))]
        public virtual ICollection<CM_File> CM_FileRecycledByNavigations { get; set; }
        /// <summary>
        /// The collections are virtual, so if lazy loading proxies are turned on, first access can
        /// fill them with a query. Otherwise they stay as the constructor left them until Include
        /// or explicit loading fills them.
        /// </summary>
        [InverseProperty(nameof(CM_Lesson.CreatedByNavigation))]
        public virtual ICollection<CM_Lesson> CM_LessonCreatedByNavigations { get; set; }
        [InverseProperty(nameof(CM_Lesson.EditedByNavigation))]
        public virtual ICollection<CM_Lesson> CM_LessonEditedByNavigations { get; set; }
        [InverseProperty(nameof(CM_Lesson.RecycledByNavigation))]
        public virtual ICollection<CM_Lesson> CM_LessonRecycledByNavigations { get; set; }
        /// <summary>
        /// One way to fill a single set on a tracked user is context.Entry(user).Collection(u =&gt;
        /// u.CM_PeriodEditedByNavigations).Load(). This leaves the creator and recycler sets
        /// untouched.
        /// </summary>
        [InverseProperty(nameof(CM_Period.CreatedByNavigation))]
        public virtual ICollection<CM_Period> CM_PeriodCreatedByNavigations { get; set; }
        [InverseProperty(nameof(CM_Period.EditedByNavigation))]
        public virtual ICollection<CM_Period> CM_PeriodEditedByNavigations { get; set; }
        [InverseProperty(nameof(CM_Period.RecycledByNavigation))]
        public virtual ICollection<CM_Period> CM_PeriodRecycledByNavigations { get; set; }
        /// <summary>
        /// The three CM_Room sets are independent. Clearing a CM_Room's RecycledByNavigation
        /// removes it from the recycler's set only; its entries in the creator's and editor's sets
        /// stay.
        /// </summary>
        [InverseProperty(nameof(CM_Room.CreatedByNavigation))]
        public virtual ICollection<CM_Room> CM_RoomCreatedByNavigations { get; set; }
        [InverseProperty(nameof(CM_Room.EditedByNavigation))]
        public virtual ICollection<CM_Room> CM_RoomEditedByNavigations { get; set; }
        [InverseProperty(nameof(CM_Room.RecycledByNavigation))]
        public virtual ICollection<CM_Room> CM_RoomRecycledByNavigations { get; set; }
        /// <summary>
        /// Including several of these collections in one query multiplies joined rows. A user with
        /// 3 created and 4 edited CM_Teacher rows yields 12 rows for that user, unless AsSplitQuery
        /// loads each collection separately.
        /// </summary>
        [InverseProperty(nameof(CM_Teacher.CreatedByNavigation))]
        public virtual ICollection<CM_Teacher> CM_TeacherCreatedByNavigations { get; set; }
        [InverseProperty(nameof(CM_Teacher.EditedByNavigation))]
        public virtual ICollection<CM_Teacher> CM_TeacherEditedByNavigations { get; set; }
        [InverseProperty(nameof(CM_Teacher.RecycledByNavigation))]
        public virtual ICollection<CM_Teacher> CM_TeacherRecycledByNavigations { get; set; }
        /// <summary>
        /// In a LINQ query, Users.Where(u =&gt; u.ClientSystemCreatedByNavigations.Any()) is
        /// translated into an EXISTS subquery on ClientSystem. No ClientSystem rows are loaded to
        /// test it.
        /// </summary>
        [InverseProperty(nameof(ClientSystem.CreatedByNavigation))]
        public virtual ICollection<ClientSystem> ClientSystemCreatedByNavigations { get; set; }
        [InverseProperty(nameof(ClientSystem.EditedByNavigation))]
        public virtual ICollection<ClientSystem> ClientSystemEditedByNavigations { get; set; }
        [InverseProperty(nameof(ClientSystem.RecycledByNavigation))]
        public virtual ICollection<ClientSystem> ClientSystemRecycledByNavigations { get; set; }
        /// <summary>
        /// The Count of a loaded set reports only what was loaded. For the stored total, count in
        /// the database with Set&lt;ClientSystemVersion&gt;().Count(v =&gt;
        /// v.CreatedByNavigation.UserID == id).
        /// </summary>
        [InverseProperty(nameof(ClientSystemVersion.CreatedByNavigation))]
        public virtual ICollection<ClientSystemVersion> ClientSystemVersionCreatedByNavigations { get; set; }
        [InverseProperty(nameof(ClientSystemVersion.EditedByNavigation))]
        public virtual ICollection<ClientSystemVersion> ClientSystemVersionEditedByNavigations { get; set; }
        [InverseProperty(nameof(ClientSystemVersion.RecycledByNavigation))]
        public virtual ICollection<ClientSystemVersion> ClientSystemVersionRecycledByNavigations { get; set; }
        /// <summary>
        /// Despite its name, this set pairs with Contact.RecycledByNavigation, so it holds only the
        /// contacts that this user recycled.
        /// </summary>
        [InverseProperty(nameof(Contact.RecycledByNavigation))]
        public virtual ICollection<Contact> Contacts { get; set; }
        /// <summary>
        /// DOF pairs four navigations with User. The creator, editor, publisher and recycler sets
        /// each follow their own key, so one DOF row can sit in up to four sets of the same user.
        /// </summary>
        [InverseProperty(nameof(DOF.CreatedByNavigation))]
        public virtual ICollection<DOF> DOFCreatedByNavigations { get; set; }
        [InverseProperty(nameof(DOF.EditedByNavigation))]
        public virtual ICollection<DOF> DOFEditedByNavigations { get; set; }
        /// <summary>
        /// Holds the DOF rows whose PublishedByNavigation is this user. The publisher key is
        /// separate from the editor key, so changing a row's editor does not move it into or out of
        /// this set.
        /// </summary>
        [InverseProperty(nameof(DOF.PublishedByNavigation))]
        public virtual ICollection<DOF> DOFPublishedByNavigations { get; set; }
        [InverseProperty(nameof(DOF.RecycledByNavigation))]
        public virtual ICollection<DOF> DOFRecycledByNavigations { get; set; }
        /// <summary>
        /// Serializing a User with these sets loaded follows each DO_BulletinMessage back to its
        /// CreatedByNavigation, forming a cycle. By default, System.Text.Json throws on such cycles
        /// unless reference handling is set.
        /// </summary>
        [InverseProperty(nameof(DO_BulletinMessage.CreatedByNavigation))]
        public virtual ICollection<DO_BulletinMessage> DO_BulletinMessageCreatedByNavigations { get; set; }
        [InverseProperty(nameof(DO_BulletinMessage.EditedByNavigation))]
        public virtual ICollection<DO_BulletinMessage> DO_BulletinMessageEditedByNavigations { get; set; }
        [InverseProperty(nameof(DO_BulletinMessage.RecycledByNavigation))]
        public virtual ICollection<DO_BulletinMessage> DO_BulletinMessageRecycledByNavigations { get; set; }
        /// <summary>
        /// Collections such as this one add no column to the User table. The keys live on
        /// DO_CalendarActivity, and EF Core fills the set by matching them against UserID.
        /// </summary>
        [InverseProperty(nameof(DO_CalendarActivity.CreatedByNavigation))]
        public virtual ICollection<DO_CalendarActivity> DO_CalendarActivityCreatedByNavigations { get; set; }
        /// <summary>
        /// Worked case: a DO_CalendarActivityDay edited first by user 3 and then by user 8 leaves
        /// user 3's edited set and joins user 8's when both users are tracked and the change is
        /// detected.
        /// </summary>
        [InverseProperty(nameof(DO_CalendarActivityDay.CreatedByNavigation))]
        public virtual ICollection<DO_CalendarActivityDay> DO_CalendarActivityDayCreatedByNavigations { get; set; }
        [InverseProperty(nameof(DO_CalendarActivityDay.EditedByNavigation))]
        public virtual ICollection<DO_CalendarActivityDay> DO_CalendarActivityDayEditedByNavigations { get; set; }
        [InverseProperty(nameof(DO_CalendarActivityDay.RecycledByNavigation))]
        public virtual ICollection<DO_CalendarActivityDay> DO_CalendarActivityDayRecycledByNavigations { get; set; }
        /// <summary>
        /// The edited set of DO_CalendarActivity, declared after the Day sets. Declaration order
        /// has no effect on the mapping, since each pair is matched by the name given in
        /// InverseProperty.
        /// </summary>
        [InverseProperty(nameof(DO_CalendarActivity.EditedByNavigation))]
        public virtual ICollection<DO_CalendarActivity> DO_CalendarActivityEditedByNavigations { get; set; }
        [InverseProperty(nameof(DO_CalendarActivity.RecycledByNavigation))]
        public virtual ICollection<DO_CalendarActivity> DO_CalendarActivityRecycledByNavigations { get; set; }
        /// <summary>
        /// Adding the same DO_CalendarActivityRollClass object to this HashSet twice keeps one
        /// entry. Two separate objects for one row would both be kept, unless that type defines its
        /// own equality.
        /// </summary>
        [InverseProperty(nameof(DO_CalendarActivityRollClass.CreatedByNavigation))]
        public virtual ICollection<DO_CalendarActivityRollClass> DO_CalendarActivityRollClassCreatedByNavigations { get; set; }
        [InverseProperty(nameof(DO_CalendarActivityRollClass.EditedByNavigation))]
        public virtual ICollection<DO_CalendarActivityRollClass> DO_CalendarActivityRollClassEditedByNavigations { get; set; }
        [InverseProperty(nameof(DO_CalendarActivityRollClass.RecycledByNavigation))]
        public virtual ICollection<DO_CalendarActivityRollClass> DO_CalendarActivityRollClassRecycledByNavigations { get; set; }
        /// <summary>
        /// A query with AsNoTracking still fills included sets like this one, but EF Core does not
        /// fix up later loads into those objects, because nothing tracks them.
        /// </summary>
        [InverseProperty(nameof(DO_CalendarActivityRoom.CreatedByNavigation))]
        public virtual ICollection<DO_CalendarActivityRoom> DO_CalendarActivityRoomCreatedByNavigations { get; set; }
        [InverseProperty(nameof(DO_CalendarActivityRoom.EditedByNavigation))]
        public virtual ICollection<DO_CalendarActivityRoom> DO_CalendarActivityRoomEditedByNavigations { get; set; }
        [InverseProperty(nameof(DO_CalendarActivityRoom.RecycledByNavigation))]
        public virtual ICollection<DO_CalendarActivityRoom> DO_CalendarActivityRoomRecycledByNavigations { get; set; }
        /// <summary>
        /// Deleting a User that DO_CalendarActivityStudent rows still name through one of these
        /// roles is decided by the foreign key constraint in the database. The delete either fails
        /// or follows the configured delete action.
        /// </summary>
        [InverseProperty(nameof(DO_CalendarActivityStudent.CreatedByNavigation))]
        public virtual ICollection<DO_CalendarActivityStudent> DO_CalendarActivityStudentCreatedByNavigations { get; set; }
        [InverseProperty(nameof(DO_CalendarActivityStudent.EditedByNavigation))]
        public virtual ICollection<DO_CalendarActivityStudent> DO_CalendarActivityStudentEditedByNavigations { get; set; }
        [InverseProperty(nameof(DO_CalendarActivityStudent.RecycledByNavigation))]
        public virtual ICollection<DO_CalendarActivityStudent> DO_CalendarActivityStudentRecycledByNavigations { get; set; }
        /// <summary>
        /// Each of the three attributes names a different navigation on DO_CalendarActivityTeacher.
        /// Pointing two collections at the same navigation would leave one role unpaired, and EF
        /// Core would not map the model as intended.
        /// </summary>
        [InverseProperty(nameof(DO_CalendarActivityTeacher.CreatedByNavigation))]
        public virtual ICollection<DO_CalendarActivityTeacher> DO_CalendarActivityTeacherCreatedByNavigations { get; set; }
        [InverseProperty(nameof(DO_CalendarActivityTeacher.EditedByNavigation))]
        public virtual ICollection<DO_CalendarActivityTeacher> DO_CalendarActivityTeacherEditedByNavigations { get; set; }
        [InverseProperty(nameof(DO_CalendarActivityTeacher.RecycledByNavigation))]
        public virtual ICollection<DO_CalendarActivityTeacher> DO_CalendarActivityTeacherRecycledByNavigations { get; set; }
        /// <summary>
        /// A DO_CalendarActivityTeacherRoomLink row links up to three users through these sets: its
        /// creator, last editor and recycler. These may be one user or three different ones.
        /// </summary>
        [InverseProperty(nameof(DO_CalendarActivityTeacherRoomLink.CreatedByNavigation))]
        public virtual ICollection<DO_CalendarActivityTeacherRoomLink> DO_CalendarActivityTeacherRoomLinkCreatedByNavigations { get; set; }
        [InverseProperty(nameof(DO_CalendarActivityTeacherRoomLink.EditedByNavigation))]
        public virtual ICollection<DO_CalendarActivityTeacherRoomLink> DO_CalendarActivityTeacherRoomLinkEditedByNavigations { get; set; }
        [InverseProperty(nameof(DO_CalendarActivityTeacherRoomLink.RecycledByNavigation))]
        public virtual ICollection<DO_CalendarActivityTeacherRoomLink> DO_CalendarActivityTeacherRoomLinkRecycledByNavigations { get; set; }
        /// <summary>
        /// An Include of DO_CalendarActivityTimeframeCreatedByNavigations uses an outer join. Users
        /// with no such rows still come back, with the set left empty rather than null.
        /// </summary>
        [InverseProperty(nameof(DO_CalendarActivityTimeframe.CreatedByNavigation))]
        public virtual ICollection<DO_CalendarActivityTimeframe> DO_CalendarActivityTimeframeCreatedByNavigations { get; set; }
        [InverseProperty(nameof(DO_CalendarActivityTimeframe.EditedByNavigation))]
        public virtual ICollection<DO_CalendarActivityTimeframe> DO_CalendarActivityTimeframeEditedByNavigations { get; set; }
        [InverseProperty(nameof(DO_CalendarActivityTimeframe.RecycledByNavigation))]
        public virtual ICollection<DO_CalendarActivityTimeframe> DO_CalendarActivityTimeframeRecycledByNavigations { get; set; }
        /// <summary>
        /// As with DO_CalendarActivity, the edited and recycled sets for DO_Calendar come further
        /// down, after the DO_CalendarDayEdit sets, and are matched by name.
        /// </summary>
        [InverseProperty(nameof(DO_Calendar.CreatedByNavigation))]
        public virtual ICollection<DO_Calendar> DO_CalendarCreatedByNavigations { get; set; }
        /// <summary>
        /// Creator set for DO_CalendarDayEdit. Reaching a DayEdit's creator from the other side
        /// goes through CreatedByNavigation on that type, which is this collection's partner.
        /// </summary>
        [InverseProperty(nameof(DO_CalendarDayEdit.CreatedByNavigation))]
        public virtual ICollection<DO_CalendarDayEdit> DO_CalendarDayEditCreatedByNavigations { get; set; }
        [InverseProperty(nameof(DO_CalendarDayEdit.EditedByNavigation))]
        public virtual ICollection<DO_CalendarDayEdit> DO_CalendarDayEditEditedByNavigations { get; set; }
        [InverseProperty(nameof(DO_CalendarDayEdit.RecycledByNavigation))]
        public virtual ICollection<DO_CalendarDayEdit> DO_CalendarDayEditRecycledByNavigations { get; set; }
        [InverseProperty(nameof(DO_Calendar.EditedByNavigation))]
        public virtual ICollection<DO_Calendar> DO_CalendarEditedByNavigations { get; set; }
        [InverseProperty(nameof(DO_Calendar.RecycledByNavigation))]
        public virtual ICollection<DO_Calendar> DO_CalendarRecycledByNavigations { get; set; }
        /// <summary>
        /// Three sets for DO_CancellationReason. A reason created and edited by one user appears in
        /// two sets, and a reason recycled by another user is in the other user's recycled set
        /// only.
        /// </summary>
        [InverseProperty(nameof(DO_CancellationReason.CreatedByNavigation))]
        public virtual ICollection<DO_CancellationReason> DO_CancellationReasonCreatedByNavigations { get; set; }
        [InverseProperty(nameof(DO_CancellationReason.EditedByNavigation))]
        public virtual ICollection<DO_CancellationReason> DO_CancellationReasonEditedByNavigations { get; set; }
        [InverseProperty(nameof(DO_CancellationReason.RecycledByNavigation))]
        public virtual ICollection<DO_CancellationReason> DO_CancellationReasonRecycledByNavigations { get; set; }
        /// <summary>
        /// For constructed users these sets are HashSets behind the ICollection type. Assigning a
        /// List to the property instead drops the duplicate check, so the same DO_DOSetting object
        /// could be added twice.
        /// </summary>
        [InverseProperty(nameof(DO_DOSetting.CreatedByNavigation))]
        public virtual ICollection<DO_DOSetting> DO_DOSettingCreatedByNavigations { get; set; }
        [InverseProperty(nameof(DO_DOSetting.EditedByNavigation))]
        public virtual ICollection<DO_DOSetting> DO_DOSettingEditedByNavigations { get; set; }
        [InverseProperty(nameof(DO_DOSetting.RecycledByNavigation))]
        public virtual ICollection<DO_DOSetting> DO_DOSettingRecycledByNavigations { get; set; }
        /// <summary>
        /// When a tracked DO_EmergencyTeacherAvailability has its RecycledByNavigation changed from
        /// null to user 12, it joins user 12's recycled set after EF Core detects the change.
        /// </summary>
        [InverseProperty(nameof(DO_EmergencyTeacherAvailability.CreatedByNavigation))]
        public virtual ICollection<DO_EmergencyTeacherAvailability> DO_EmergencyTeacherAvailabilityCreatedByNavigations { get; set; }
        [InverseProperty(nameof(DO_EmergencyTeacherAvailability.EditedByNavigation))]
        public virtual ICollection<DO_EmergencyTeacherAvailability> DO_EmergencyTeacherAvailabilityEditedByNavigations { get; set; }
        [InverseProperty(nameof(DO_EmergencyTeacherAvailability.RecycledByNavigation))]
        public virtual ICollection<DO_EmergencyTeacherAvailability> DO_EmergencyTeacherAvailabilityRecycledByNavigations { get; set; }
        /// <summary>
        /// Creator, editor and recycler sets for DO_EmergencyTeacher. Any of them may be empty for
        /// a user whose only rows of this type are in another role.
        /// </summary>
        [InverseProperty(nameof(DO_EmergencyTeacher.CreatedByNavigation))]
        public virtual ICollection<DO_EmergencyTeacher> DO_EmergencyTeacherCreatedByNavigations { get; set; }
        [InverseProperty(nameof(DO_EmergencyTeacher.EditedByNavigation))]
        public virtual ICollection<DO_EmergencyTeacher> DO_EmergencyTeacherEditedByNavigations { get; set; }
        [InverseProperty(nameof(DO_EmergencyTeacher.RecycledByNavigation))]
        public virtual ICollection<DO_EmergencyTeacher> DO_EmergencyTeacherRecycledByNavigations { get; set; }
        /// <summary>
        /// Worked case: five DO_LessonCancellation rows, all created by user 2 and each edited by
        /// user 6, give user 2 five created entries and user 6 five edited entries. Neither user
        /// gains a recycled entry.
        /// </summary>
        [InverseProperty(nameof(DO_LessonCancellation.CreatedByNavigation))]
        public virtual ICollection<DO_LessonCancellation> DO_LessonCancellationCreatedByNavigations { get; set; }
        [InverseProperty(nameof(DO_LessonCancellation.EditedByNavigation))]
        public virtual ICollection<DO_LessonCancellation> DO_LessonCancellationEditedByNavigations { get; set; }
        [InverseProperty(nameof(DO_LessonCancellation.RecycledByNavigation))]
        public virtual ICollection<DO_LessonCancellation> DO_LessonCancellationRecycledByNavigations { get; set; }
        /// <summary>
        /// A DO_LoadAdjustment created in code and added to this set of a tracked user gets this
        /// user as creator on save, without its key being set by hand.
        /// </summary>
        [InverseProperty(nameof(DO_LoadAdjustment.CreatedByNavigation))]
        public virtual ICollection<DO_LoadAdjustment> DO_LoadAdjustmentCreatedByNavigations { get; set; }
        [InverseProperty(nameof(DO_LoadAdjustment.EditedByNavigation))]
        public virtual ICollection<DO_LoadAdjustment> DO_LoadAdjustmentEditedByNavigations { get; set; }
        [InverseProperty(nameof(DO_LoadAdjustment.RecycledByNavigation))]
        public virtual ICollection<DO_LoadAdjustment> DO_LoadAdjustmentRecycledByNavigations { get; set; }
        /// <summary>
        /// Filtering users by activity in one role, for example Users.Where(u =&gt;
        /// u.DO_ReminderMessageRecycledByNavigations.Any()), tests only the recycler key and
        /// ignores rows the user created or edited.
        /// </summary>
        [InverseProperty(nameof(DO_ReminderMessage.CreatedByNavigation))]
        public virtual ICollection<DO_ReminderMessage> DO_ReminderMessageCreatedByNavigations { get; set; }
        [InverseProperty(nameof(DO_ReminderMessage.EditedByNavigation))]
        public virtual ICollection<DO_ReminderMessage> DO_ReminderMessageEditedByNavigations { get; set; }
        [InverseProperty(nameof(DO_ReminderMessage.RecycledByNavigation))]
        public virtual ICollection<DO_ReminderMessage> DO_ReminderMessageRecycledByNavigations { get; set; }
        /// <summary>
        /// Sets for DO_RoomAvailability. Its recycled set is declared after the reason type's sets
        /// further down, and is paired by name like the others.
        /// </summary>
        [InverseProperty(nameof(DO_RoomAvailability.CreatedByNavigation))]
        public virtual ICollection<DO_RoomAvailability> DO_RoomAvailabilityCreatedByNavigations { get; set; }
        [InverseProperty(nameof(DO_RoomAvailability.EditedByNavigation))]
        public virtual ICollection<DO_RoomAvailability> DO_RoomAvailabilityEditedByNavigations { get; set; }
        /// <summary>
        /// Sets for DO_RoomAvailabilityReason, a type separate from DO_RoomAvailability. Rows of
        /// the two types never share a collection even when one user created both.
        /// </summary>
        [InverseProperty(nameof(DO_RoomAvailabilityReason.CreatedByNavigation))]
        public virtual ICollection<DO_RoomAvailabilityReason> DO_RoomAvailabilityReasonCreatedByNavigations { get; set; }
        [InverseProperty(nameof(DO_RoomAvailabilityReason.EditedByNavigation))]
        public virtual ICollection<DO_RoomAvailabilityReason> DO_RoomAvailabilityReasonEditedByNavigations { get; set; }
        [InverseProperty(nameof(DO_RoomAvailabilityReason.RecycledByNavigation))]
        public virtual ICollection<DO_RoomAvailabilityReason> DO_RoomAvailabilityReasonRecycledByNavigations { get; set; }
        [InverseProperty(nameof(DO_RoomAvailability.RecycledByNavigation))]
        public virtual ICollection<DO_RoomAvailability> DO_RoomAvailabilityRecycledByNavigations { get; set; }
        /// <summary>
        /// Creator, editor and recycler sets for DO_RoomExtension. Each holds only rows whose
        /// matching navigation holds this user's key.
        /// </summary>
        [InverseProperty(nameof(DO_RoomExtension.CreatedByNavigation))]
        public virtual ICollection<DO_RoomExtension> DO_RoomExtensionCreatedByNavigations { get; set; }
        [InverseProperty(nameof(DO_RoomExtension.EditedByNavigation))]
        public virtual ICollection<DO_RoomExtension> DO_RoomExtensionEditedByNavigations { get; set; }
        [InverseProperty(nameof(DO_RoomExtension.RecycledByNavigation))]
        public virtual ICollection<DO_RoomExtension> DO_RoomExtensionRecycledByNavigations { get; set; }
        /// <summary>
        /// Sets for DO_RoomReplacement. A user who recycled a replacement they also created shows
        /// it in two of these three sets once both are loaded.
        /// </summary>
        [InverseProperty(nameof(DO_RoomReplacement.CreatedByNavigation))]
        public virtual ICollection<DO_RoomReplacement> DO_RoomReplacementCreatedByNavigations { get; set; }
        [InverseProperty(nameof(DO_RoomReplacement.EditedByNavigation))]
        public virtual ICollection<DO_RoomReplacement> DO_RoomReplacementEditedByNavigations { get; set; }
        [InverseProperty(nameof(DO_RoomReplacement.RecycledByNavigation))]
        public virtual ICollection<DO_RoomReplacement> DO_RoomReplacementRecycledByNavigations { get; set; }
        /// <summary>
        /// Sets for DO_StudentAttendanceChange. The recycled set only lists rows whose recycler key
        /// is set to this user; rows with no recycler belong to no user's recycled set.
        /// </summary>
        [InverseProperty(nameof(DO_StudentAttendanceChange.CreatedByNavigation))]
        public virtual ICollection<DO_StudentAttendanceChange> DO_StudentAttendanceChangeCreatedByNavigations { get; set; }
        [InverseProperty(nameof(DO_StudentAttendanceChange.EditedByNavigation))]
        public virtual ICollection<DO_StudentAttendanceChange> DO_StudentAttendanceChangeEditedByNavigations { get; set; }
        [InverseProperty(nameof(DO_StudentAttendanceChange.RecycledByNavigation))]
        public virtual ICollection<DO_StudentAttendanceChange> DO_StudentAttendanceChangeRecycledByNavigations { get; set; }
        /// <summary>
        /// Creator and editor sets for DO_TeacherAbsence. The recycled set for this type is
        /// declared after the DO_TeacherAbsenceReason sets.
        /// </summary>
        [InverseProperty(nameof(DO_TeacherAbsence.CreatedByNavigation))]
        public virtual ICollection<DO_TeacherAbsence> DO_TeacherAbsenceCreatedByNavigations { get; set; }
        [InverseProperty(nameof(DO_TeacherAbsence.EditedByNavigation))]
        public virtual ICollection<DO_TeacherAbsence> DO_TeacherAbsenceEditedByNavigations { get; set; }
        /// <summary>
        /// Sets for DO_TeacherAbsenceReason, paired with the three role navigations on that type,
        /// separate from the DO_TeacherAbsence sets around them.
        /// </summary>
        [InverseProperty(nameof(DO_TeacherAbsenceReason.CreatedByNavigation))]
        public virtual ICollection<DO_TeacherAbsenceReason> DO_TeacherAbsenceReasonCreatedByNavigations { get; set; }
        [InverseProperty(nameof(DO_TeacherAbsenceReason.EditedByNavigation))]
        public virtual ICollection<DO_TeacherAbsenceReason> DO_TeacherAbsenceReasonEditedByNavigations { get; set; }
        [InverseProperty(nameof(DO_TeacherAbsenceReason.RecycledByNavigation))]
        public virtual ICollection<DO_TeacherAbsenceReason> DO_TeacherAbsenceReasonRecycledByNavigations { get; set; }
        [InverseProperty(nameof(DO_TeacherAbsence.RecycledByNavigation))]
        public virtual ICollection<DO_TeacherAbsence> DO_TeacherAbsenceRecycledByNavigations { get; set; }
        /// <summary>
        /// Sets for DO_TeacherDetail. Loading them on a tracked user also fixes up each row's
        /// matching navigation to point back at this same User object.
        /// </summary>
        [InverseProperty(nameof(DO_TeacherDetail.CreatedByNavigation))]
        public virtual ICollection<DO_TeacherDetail> DO_TeacherDetailCreatedByNavigations { get; set; }
        [InverseProperty(nameof(DO_TeacherDetail.EditedByNavigation))]
        public virtual ICollection<DO_TeacherDetail> DO_TeacherDetailEditedByNavigations { get; set; }
        [InverseProperty(nameof(DO_TeacherDetail.RecycledByNavigation))]
        public virtual ICollection<DO_TeacherDetail> DO_TeacherDetailRecycledByNavigations { get; set; }
        /// <summary>
        /// Sets for DO_TeacherReplacement. Moving a row's creator to another user is a change to
        /// the row's key, not to these collections alone, and needs a save to persist.
        /// </summary>
        [InverseProperty(nameof(DO_TeacherReplacement.CreatedByNavigation))]
        public virtual ICollection<DO_TeacherReplacement> DO_TeacherReplacementCreatedByNavigations { get; set; }
        [InverseProperty(nameof(DO_TeacherReplacement.EditedByNavigation))]
        public virtual ICollection<DO_TeacherReplacement> DO_TeacherReplacementEditedByNavigations { get; set; }
        [InverseProperty(nameof(DO_TeacherReplacement.RecycledByNavigation))]
        public virtual ICollection<DO_TeacherReplacement> DO_TeacherReplacementRecycledByNavigations { get; set; }
        /// <summary>
        /// DO_TeacherUncounted is paired here for creator and editor only, so this class cannot
        /// reach those rows through a recycler.
        /// </summary>
        [InverseProperty(nameof(DO_TeacherUncounted.CreatedByNavigation))]
        public virtual ICollection<DO_TeacherUncounted> DO_TeacherUncountedCreatedByNavigations { get; set; }
        [InverseProperty(nameof(DO_TeacherUncounted.EditedByNavigation))]
        public virtual ICollection<DO_TeacherUncounted> DO_TeacherUncountedEditedByNavigations { get; set; }
        /// <summary>
        /// Sets for DO_UnsupervisedClass. With all three included in one query, a row touched by
        /// this user in every role is joined three times but held once per set.
        /// </summary>
        [InverseProperty(nameof(DO_UnsupervisedClass.CreatedByNavigation))]
        public virtual ICollection<DO_UnsupervisedClass> DO_UnsupervisedClassCreatedByNavigations { get; set; }
        [InverseProperty(nameof(DO_UnsupervisedClass.EditedByNavigation))]
        public virtual ICollection<DO_UnsupervisedClass> DO_UnsupervisedClassEditedByNavigations { get; set; }
        [InverseProperty(nameof(DO_UnsupervisedClass.RecycledByNavigation))]
        public virtual ICollection<DO_UnsupervisedClass> DO_UnsupervisedClassRecycledByNavigations { get; set; }
        /// <summary>
        /// Sets for DO_YardDutyCancellation. Each depends on a separate key on that type, so the
        /// three sets may hold different rows or overlapping ones.
        /// </summary>
        [InverseProperty(nameof(DO_YardDutyCancellation.CreatedByNavigation))]
        public virtual ICollection<DO_YardDutyCancellation> DO_YardDutyCancellationCreatedByNavigations { get; set; }
        [InverseProperty(nameof(DO_YardDutyCancellation.EditedByNavigation))]
        public virtual ICollection<DO_YardDutyCancellation> DO_YardDutyCancellationEditedByNavigations { get; set; }
        [InverseProperty(nameof(DO_YardDutyCancellation.RecycledByNavigation))]
        public virtual ICollection<DO_YardDutyCancellation> DO_YardDutyCancellationRecycledByNavigations { get; set; }
        /// <summary>
        /// Named without a role suffix, this set pairs with EXPORT_Bundle.CreatedByNavigation and
        /// lists only the bundles this user created.
        /// </summary>
        [InverseProperty(nameof(EXPORT_Bundle.CreatedByNavigation))]
        public virtual ICollection<EXPORT_Bundle> EXPORT_Bundles { get; set; }
        /// <summary>
        /// Sets for EmailAddress. These role sets are distinct from the person and school email
        /// link types further down, which have their own collections.
        /// </summary>
        [InverseProperty(nameof(EmailAddress.CreatedByNavigation))]
        public virtual ICollection<EmailAddress> EmailAddressCreatedByNavigations { get; set; }
        [InverseProperty(nameof(EmailAddress.EditedByNavigation))]
        public virtual ICollection<EmailAddress> EmailAddressEditedByNavigations { get; set; }
        [InverseProperty(nameof(EmailAddress.RecycledByNavigation))]
        public virtual ICollection<EmailAddress> EmailAddressRecycledByNavigations { get; set; }
        /// <summary>
        /// Sets for EmailServer, paired with its three role navigations. Rows appear only after
        /// loading, or through lazy loading if that is enabled.
        /// </summary>
        [InverseProperty(nameof(EmailServer.CreatedByNavigation))]
        public virtual ICollection<EmailServer> EmailServerCreatedByNavigations { get; set; }
        [InverseProperty(nameof(EmailServer.EditedByNavigation))]
        public virtual ICollection<EmailServer> EmailServerEditedByNavigations { get; set; }
        [InverseProperty(nameof(EmailServer.RecycledByNavigation))]
        public virtual ICollection<EmailServer> EmailServerRecycledByNavigations { get; set; }
        /// <summary>
        /// Sets for EmailTemplate. A template created by user 1 and last edited by user 5 is in
        /// user 1's created set and user 5's edited set.
        /// </summary>
        [InverseProperty(nameof(EmailTemplate.CreatedByNavigation))]
        public virtual ICollection<EmailTemplate> EmailTemplateCreatedByNavigations { get; set; }
        [InverseProperty(nameof(EmailTemplate.EditedByNavigation))]
        public virtual ICollection<EmailTemplate> EmailTemplateEditedByNavigations { get; set; }
        [InverseProperty(nameof(EmailTemplate.RecycledByNavigation))]
        public virtual ICollection<EmailTemplate> EmailTemplateRecycledByNavigations { get; set; }
        /// <summary>
        /// Sets for Faculty, not to be confused with the ST_Faculty and TT_Faculty sets further
        /// down, which are paired with other types.
        /// </summary>
        [InverseProperty(nameof(Faculty.CreatedByNavigation))]
        public virtual ICollection<Faculty> FacultyCreatedByNavigations { get; set; }
        [InverseProperty(nameof(Faculty.EditedByNavigation))]
        public virtual ICollection<Faculty> FacultyEditedByNavigations { get; set; }
        [InverseProperty(nameof(Faculty.RecycledByNavigation))]
        public virtual ICollection<Faculty> FacultyRecycledByNavigations { get; set; }
        /// <summary>
        /// Sets for Folder, each paired with one role navigation on Folder by the name given in
        /// InverseProperty.
        /// </summary>
        [InverseProperty(nameof(Folder.CreatedByNavigation))]
        public virtual ICollection<Folder> FolderCreatedByNavigations { get; set; }
        [InverseProperty(nameof(Folder.EditedByNavigation))]
        public virtual ICollection<Folder> FolderEditedByNavigations { get; set; }
        [InverseProperty(nameof(Folder.RecycledByNavigation))]
        public virtual ICollection<Folder> FolderRecycledByNavigations { get; set; }
        /// <summary>
        /// Lists the other User rows whose CreatedBy holds this user's key. Only loaded users are
        /// listed, like every collection here.
        /// </summary>
        [InverseProperty(nameof(User.CreatedByNavigation))]
        public virtual ICollection<User> InverseCreatedByNavigation { get; set; }
        /// <summary>
        /// User rows whose EditedBy points here. Changing a tracked user's EditedBy from 3 to 8
        /// moves it from user 3's set to user 8's when both are tracked.
        /// </summary>
        [InverseProperty(nameof(User.EditedByNavigation))]
        public virtual ICollection<User> InverseEditedByNavigation { get; set; }
        /// <summary>
        /// User rows whose nullable RecycledBy points here. Users with RecycledBy null appear in no
        /// user's set.
        /// </summary>
        [InverseProperty(nameof(User.RecycledByNavigation))]
        public virtual ICollection<User> InverseRecycledByNavigation { get; set; }
        /// <summary>
        /// Sets for MaintenanceMessage, paired with its creator, editor and recycler navigations.
        /// </summary>
        [InverseProperty(nameof(MaintenanceMessage.CreatedByNavigation))]
        public virtual ICollection<MaintenanceMessage> MaintenanceMessageCreatedByNavigations { get; set; }
        [InverseProperty(nameof(MaintenanceMessage.EditedByNavigation))]
        public virtual ICollection<MaintenanceMessage> MaintenanceMessageEditedByNavigations { get; set; }
        [InverseProperty(nameof(MaintenanceMessage.RecycledByNavigation))]
        public virtual ICollection<MaintenanceMessage> MaintenanceMessageRecycledByNavigations { get; set; }
        /// <summary>
        /// Sets for Number. These are role links only; the PersonNumber and SchoolNumber link types
        /// further down have their own collections.
        /// </summary>
        [InverseProperty(nameof(Number.CreatedByNavigation))]
        public virtual ICollection<Number> NumberCreatedByNavigations { get; set; }
        [InverseProperty(nameof(Number.EditedByNavigation))]
        public virtual ICollection<Number> NumberEditedByNavigations { get; set; }
        [InverseProperty(nameof(Number.RecycledByNavigation))]
        public virtual ICollection<Number> NumberRecycledByNavigations { get; set; }
        /// <summary>
        /// PasswordHistory rows whose User navigation holds this key. The class gives them no
        /// order, and HashSet enumeration order is undefined, so any ordering must come from the
        /// query.
        /// </summary>
        [InverseProperty(nameof(PasswordHistory.User))]
        public virtual ICollection<PasswordHistory> PasswordHistories { get; set; }
        /// <summary>
        /// Despite its name, this set pairs with PersonAddress.RecycledByNavigation, so it lists
        /// only the person-address links this user recycled.
        /// </summary>
        [InverseProperty(nameof(PersonAddress.RecycledByNavigation))]
        public virtual ICollection<PersonAddress> PersonAddresses { get; set; }
        /// <summary>
        /// Person rows created or edited by this user. These differ from the Person navigation
        /// above, which runs the other way, through this user's own PersonID.
        /// </summary>
        [InverseProperty(nameof(Person.CreatedByNavigation))]
        public virtual ICollection<Person> PersonCreatedByNavigations { get; set; }
        [InverseProperty(nameof(Person.EditedByNavigation))]
        public virtual ICollection<Person> PersonEditedByNavigations { get; set; }
        /// <summary>
        /// Paired with PersonEmailAddress.RecycledByNavigation, so this set holds recycled links
        /// only, not every email link of a person.
        /// </summary>
        [InverseProperty(nameof(PersonEmailAddress.RecycledByNavigation))]
        public virtual ICollection<PersonEmailAddress> PersonEmailAddresses { get; set; }
        /// <summary>
        /// Paired with PersonNumber.RecycledByNavigation, so it lists only the PersonNumber rows
        /// this user recycled.
        /// </summary>
        [InverseProperty(nameof(PersonNumber.RecycledByNavigation))]
        public virtual ICollection<PersonNumber> PersonNumbers { get; set; }
        /// <summary>
        /// Person rows whose RecycledByNavigation is this user. It is declared after PersonNumbers
        /// but paired by name like the rest.
        /// </summary>
        [InverseProperty(nameof(Person.RecycledByNavigation))]
        public virtual ICollection<Person> PersonRecycledByNavigations { get; set; }
        /// <summary>
        /// Paired with ProductSubscription.RecycledByNavigation, so only the subscriptions this
        /// user recycled appear here.
        /// </summary>
        [InverseProperty(nameof(ProductSubscription.RecycledByNavigation))]
        public virtual ICollection<ProductSubscription> ProductSubscriptions { get; set; }
        /// <summary>
        /// Creator and editor sets for Query. The matching recycled set is declared after the
        /// QueryItem sets.
        /// </summary>
        [InverseProperty(nameof(Query.CreatedByNavigation))]
        public virtual ICollection<Query> QueryCreatedByNavigations { get; set; }
        [InverseProperty(nameof(Query.EditedByNavigation))]
        public virtual ICollection<Query> QueryEditedByNavigations { get; set; }
        /// <summary>
        /// Sets for QueryFilter. Its recycled set is declared after the QueryFilterItem sets, and
        /// the position has no effect.
        /// </summary>
        [InverseProperty(nameof(QueryFilter.CreatedByNavigation))]
        public virtual ICollection<QueryFilter> QueryFilterCreatedByNavigations { get; set; }
        [InverseProperty(nameof(QueryFilter.EditedByNavigation))]
        public virtual ICollection<QueryFilter> QueryFilterEditedByNavigations { get; set; }
        /// <summary>
        /// Sets for QueryFilterItem, a type separate from QueryFilter, with its own three role
        /// navigations.
        /// </summary>
        [InverseProperty(nameof(QueryFilterItem.CreatedByNavigation))]
        public virtual ICollection<QueryFilterItem> QueryFilterItemCreatedByNavigations { get; set; }
        [InverseProperty(nameof(QueryFilterItem.EditedByNavigation))]
        public virtual ICollection<QueryFilterItem> QueryFilterItemEditedByNavigations { get; set; }
        [InverseProperty(nameof(QueryFilterItem.RecycledByNavigation))]
        public virtual ICollection<QueryFilterItem> QueryFilterItemRecycledByNavigations { get; set; }
        [InverseProperty(nameof(QueryFilter.RecycledByNavigation))]
        public virtual ICollection<QueryFilter> QueryFilterRecycledByNavigations { get; set; }
        /// <summary>
        /// Sets for QueryGroupField. A field row can be in one user's created set and another
        /// user's edited set at the same time.
        /// </summary>
        [InverseProperty(nameof(QueryGroupField.CreatedByNavigation))]
        public virtual ICollection<QueryGroupField> QueryGroupFieldCreatedByNavigations { get; set; }
        [InverseProperty(nameof(QueryGroupField.EditedByNavigation))]
        public virtual ICollection<QueryGroupField> QueryGroupFieldEditedByNavigations { get; set; }
        [InverseProperty(nameof(QueryGroupField.RecycledByNavigation))]
        public virtual ICollection<QueryGroupField> QueryGroupFieldRecycledByNavigations { get; set; }
        /// <summary>
        /// Sets for QueryItem. Like the other Query types, each is filled only from rows whose
        /// matching navigation holds this user's key.
        /// </summary>
        [InverseProperty(nameof(QueryItem.CreatedByNavigation))]
        public virtual ICollection<QueryItem> QueryItemCreatedByNavigations { get; set; }
        [InverseProperty(nameof(QueryItem.EditedByNavigation))]
        public virtual ICollection<QueryItem> QueryItemEditedByNavigations { get; set; }
        [InverseProperty(nameof(QueryItem.RecycledByNavigation))]
        public virtual ICollection<QueryItem> QueryItemRecycledByNavigations { get; set; }
        [InverseProperty(nameof(Query.RecycledByNavigation))]
        public virtual ICollection<Query> QueryRecycledByNavigations { get; set; }
        /// <summary>
        /// RegisteredApplication rows whose User navigation holds this key, not a creator or editor
        /// role.
        /// </summary>
        [InverseProperty(nameof(RegisteredApplication.User))]
        public virtual ICollection<RegisteredApplication> RegisteredApplications { get; set; }
        /// <summary>
        /// Sets for Room, separate from the CM_Room, DO_ and TT_Room sets, which pair with other
        /// types.
        /// </summary>
        [InverseProperty(nameof(Room.CreatedByNavigation))]
        public virtual ICollection<Room> RoomCreatedByNavigations { get; set; }
        [InverseProperty(nameof(Room.EditedByNavigation))]
        public virtual ICollection<Room> RoomEditedByNavigations { get; set; }
        [InverseProperty(nameof(Room.RecycledByNavigation))]
        public virtual ICollection<Room> RoomRecycledByNavigations { get; set; }
        /// <summary>
        /// Sets for Area. They are declared in this position among the Room and SOFX sets, and
        /// paired by name like every other set.
        /// </summary>
        [InverseProperty(nameof(Area.CreatedByNavigation))]
        public virtual ICollection<Area> AreaCreatedByNavigations { get; set; }
        [InverseProperty(nameof(Area.EditedByNavigation))]
        public virtual ICollection<Area> AreaEditedByNavigations { get; set; }
        [InverseProperty(nameof(Area.RecycledByNavigation))]
        public virtual ICollection<Area> AreaRecycledByNavigations { get; set; }
        /// <summary>
        /// SOFX pairs its creator, publisher and recycler navigations with User but no editor
        /// navigation, so this class has no SOFX edited set.
        /// </summary>
        [InverseProperty(nameof(SOFX.CreatedByNavigation))]
        public virtual ICollection<SOFX> SOFXCreatedByNavigations { get; set; }
        /// <summary>
        /// SOFX rows whose PublishedByNavigation is this user. The set is independent of the
        /// creator set, so publishing another user's row adds it here only.
        /// </summary>
        [InverseProperty(nameof(SOFX.PublishedByNavigation))]
        public virtual ICollection<SOFX> SOFXPublishedByNavigations { get; set; }
        [InverseProperty(nameof(SOFX.RecycledByNavigation))]
        public virtual ICollection<SOFX> SOFXRecycledByNavigations { get; set; }
        /// <summary>
        /// Sets for SO_File, each paired with one role navigation of that type.
        /// </summary>
        [InverseProperty(nameof(SO_File.CreatedByNavigation))]
        public virtual ICollection<SO_File> SO_FileCreatedByNavigations { get; set; }
        [InverseProperty(nameof(SO_File.EditedByNavigation))]
        public virtual ICollection<SO_File> SO_FileEditedByNavigations { get; set; }
        [InverseProperty(nameof(SO_File.RecycledByNavigation))]
        public virtual ICollection<SO_File> SO_FileRecycledByNavigations { get; set; }
        /// <summary>
        /// Sets for SO_Student. Include(u =&gt; u.SO_StudentCreatedByNavigations) fills only the
        /// created set; the other two still need their own Include.
        /// </summary>
        [InverseProperty(nameof(SO_Student.CreatedByNavigation))]
        public virtual ICollection<SO_Student> SO_StudentCreatedByNavigations { get; set; }
        [InverseProperty(nameof(SO_Student.EditedByNavigation))]
        public virtual ICollection<SO_Student> SO_StudentEditedByNavigations { get; set; }
        [InverseProperty(nameof(SO_Student.RecycledByNavigation))]
        public virtual ICollection<SO_Student> SO_StudentRecycledByNavigations { get; set; }
        /// <summary>
        /// Sets for SO_Subject. A subject edited by user 3 is counted in user 3's edited set,
        /// whoever created it.
        /// </summary>
        [InverseProperty(nameof(SO_Subject.CreatedByNavigation))]
        public virtual ICollection<SO_Subject> SO_SubjectCreatedByNavigations { get; set; }
        [InverseProperty(nameof(SO_Subject.EditedByNavigation))]
        public virtual ICollection<SO_Subject> SO_SubjectEditedByNavigations { get; set; }
        [InverseProperty(nameof(SO_Subject.RecycledByNavigation))]
        public virtual ICollection<SO_Subject> SO_SubjectRecycledByNavigations { get; set; }
        /// <summary>
        /// Sets for SO_Line. The property order differs from the constructor's order; each property
        /// is matched by name, so order does not matter.
        /// </summary>
        [InverseProperty(nameof(SO_Line.CreatedByNavigation))]
        public virtual ICollection<SO_Line> SO_LineCreatedByNavigations { get; set; }
        [InverseProperty(nameof(SO_Line.EditedByNavigation))]
        public virtual ICollection<SO_Line> SO_LineEditedByNavigations { get; set; }
        [InverseProperty(nameof(SO_Line.RecycledByNavigation))]
        public virtual ICollection<SO_Line> SO_LineRecycledByNavigations { get; set; }
        /// <summary>
        /// Sets for SO_Option, each paired through InverseProperty to a role navigation on
        /// SO_Option.
        /// </summary>
        [InverseProperty(nameof(SO_Option.CreatedByNavigation))]
        public virtual ICollection<SO_Option> SO_OptionCreatedByNavigations { get; set; }
        [InverseProperty(nameof(SO_Option.EditedByNavigation))]
        public virtual ICollection<SO_Option> SO_OptionEditedByNavigations { get; set; }
        [InverseProperty(nameof(SO_Option.RecycledByNavigation))]
        public virtual ICollection<SO_Option> SO_OptionRecycledByNavigations { get; set; }
        /// <summary>
        /// Sets for SO_Constraint. Adding a new constraint to the created set of a tracked user
        /// makes that user its creator on save.
        /// </summary>
        [InverseProperty(nameof(SO_Constraint.CreatedByNavigation))]
        public virtual ICollection<SO_Constraint> SO_ConstraintCreatedByNavigations { get; set; }
        [InverseProperty(nameof(SO_Constraint.EditedByNavigation))]
        public virtual ICollection<SO_Constraint> SO_ConstraintEditedByNavigations { get; set; }
        [InverseProperty(nameof(SO_Constraint.RecycledByNavigation))]
        public virtual ICollection<SO_Constraint> SO_ConstraintRecycledByNavigations { get; set; }
        /// <summary>
        /// Sets for SO_Class, unrelated to the ST_Class, TT_Class and Class sets, which pair with
        /// other types.
        /// </summary>
        [InverseProperty(nameof(SO_Class.CreatedByNavigation))]
        public virtual ICollection<SO_Class> SO_ClassCreatedByNavigations { get; set; }
        [InverseProperty(nameof(SO_Class.EditedByNavigation))]
        public virtual ICollection<SO_Class> SO_ClassEditedByNavigations { get; set; }
        [InverseProperty(nameof(SO_Class.RecycledByNavigation))]
        public virtual ICollection<SO_Class> SO_ClassRecycledByNavigations { get; set; }
        /// <summary>
        /// Sets for SO_Preference. The recycled set lists only rows whose recycler key is set to
        /// this user.
        /// </summary>
        [InverseProperty(nameof(SO_Preference.CreatedByNavigation))]
        public virtual ICollection<SO_Preference> SO_PreferenceCreatedByNavigations { get; set; }
        [InverseProperty(nameof(SO_Preference.EditedByNavigation))]
        public virtual ICollection<SO_Preference> SO_PreferenceEditedByNavigations { get; set; }
        [InverseProperty(nameof(SO_Preference.RecycledByNavigation))]
        public virtual ICollection<SO_Preference> SO_PreferenceRecycledByNavigations { get; set; }
        /// <summary>
        /// Sets for ST_Class, paired with the three role navigations on that type.
        /// </summary>
        [InverseProperty(nameof(ST_Class.CreatedByNavigation))]
        public virtual ICollection<ST_Class> ST_ClassCreatedByNavigations { get; set; }
        [InverseProperty(nameof(ST_Class.EditedByNavigation))]
        public virtual ICollection<ST_Class> ST_ClassEditedByNavigations { get; set; }
        [InverseProperty(nameof(ST_Class.RecycledByNavigation))]
        public virtual ICollection<ST_Class> ST_ClassRecycledByNavigations { get; set; }
        /// <summary>
        /// Sets for Class, paired with its creator, editor and recycler navigations.
        /// </summary>
        [InverseProperty(nameof(Class.CreatedByNavigation))]
        public virtual ICollection<Class> ClassCreatedByNavigations { get; set; }
        [InverseProperty(nameof(Class.EditedByNavigation))]
        public virtual ICollection<Class> ClassEditedByNavigations { get; set; }
        [InverseProperty(nameof(Class.RecycledByNavigation))]
        public virtual ICollection<Class> ClassRecycledByNavigations { get; set; }
        /// <summary>
        /// Sets for ST_ConstraintClass, a type separate from ST_Constraint and ST_Class, with its
        /// own role keys.
        /// </summary>
        [InverseProperty(nameof(ST_ConstraintClass.CreatedByNavigation))]
        public virtual ICollection<ST_ConstraintClass> ST_ConstraintClassCreatedByNavigations { get; set; }
        [InverseProperty(nameof(ST_ConstraintClass.EditedByNavigation))]
        public virtual ICollection<ST_ConstraintClass> ST_ConstraintClassEditedByNavigations { get; set; }
        [InverseProperty(nameof(ST_ConstraintClass.RecycledByNavigation))]
        public virtual ICollection<ST_ConstraintClass> ST_ConstraintClassRecycledByNavigations { get; set; }
        /// <summary>
        /// Sets for ST_ConstraintConstraint. One row can name this user in several roles and appear
        /// in several of these sets.
        /// </summary>
        [InverseProperty(nameof(ST_ConstraintConstraint.CreatedByNavigation))]
        public virtual ICollection<ST_ConstraintConstraint> ST_ConstraintConstraintCreatedByNavigations { get; set; }
        [InverseProperty(nameof(ST_ConstraintConstraint.EditedByNavigation))]
        public virtual ICollection<ST_ConstraintConstraint> ST_ConstraintConstraintEditedByNavigations { get; set; }
        [InverseProperty(nameof(ST_ConstraintConstraint.RecycledByNavigation))]
        public virtual ICollection<ST_ConstraintConstraint> ST_ConstraintConstraintRecycledByNavigations { get; set; }
        /// <summary>
        /// Sets for ST_Constraint. Rows from ST_ConstraintClass or ST_ConstraintSplit never appear
        /// here, because each type has its own collections.
        /// </summary>
        [InverseProperty(nameof(ST_Constraint.CreatedByNavigation))]
        public virtual ICollection<ST_Constraint> ST_ConstraintCreatedByNavigations { get; set; }
        [InverseProperty(nameof(ST_Constraint.EditedByNavigation))]
        public virtual ICollection<ST_Constraint> ST_ConstraintEditedByNavigations { get; set; }
        [InverseProperty(nameof(ST_Constraint.RecycledByNavigation))]
        public virtual ICollection<ST_Constraint> ST_ConstraintRecycledByNavigations { get; set; }
        /// <summary>
        /// Sets for ST_ConstraintSplit, paired by name with its three role navigations.
        /// </summary>
        [InverseProperty(nameof(ST_ConstraintSplit.CreatedByNavigation))]
        public virtual ICollection<ST_ConstraintSplit> ST_ConstraintSplitCreatedByNavigations { get; set; }
        [InverseProperty(nameof(ST_ConstraintSplit.EditedByNavigation))]
        public virtual ICollection<ST_ConstraintSplit> ST_ConstraintSplitEditedByNavigations { get; set; }
        [InverseProperty(nameof(ST_ConstraintSplit.RecycledByNavigation))]
        public virtual ICollection<ST_ConstraintSplit> ST_ConstraintSplitRecycledByNavigations { get; set; }
        /// <summary>
        /// Sets for ST_Faculty. These differ from the Faculty and TT_Faculty sets even when the
        /// same user touched rows of all three types.
        /// </summary>
        [InverseProperty(nameof(ST_Faculty.CreatedByNavigation))]
        public virtual ICollection<ST_Faculty> ST_FacultyCreatedByNavigations { get; set; }
        [InverseProperty(nameof(ST_Faculty.EditedByNavigation))]
        public virtual ICollection<ST_Faculty> ST_FacultyEditedByNavigations { get; set; }
        [InverseProperty(nameof(ST_Faculty.RecycledByNavigation))]
        public virtual ICollection<ST_Faculty> ST_FacultyRecycledByNavigations { get; set; }
        /// <summary>
        /// Sets for ST_File, filled from ST_File rows whose matching role navigation points at this
        /// user.
        /// </summary>
        [InverseProperty(nameof(ST_File.CreatedByNavigation))]
        public virtual ICollection<ST_File> ST_FileCreatedByNavigations { get; set; }
        [InverseProperty(nameof(ST_File.EditedByNavigation))]
        public virtual ICollection<ST_File> ST_FileEditedByNavigations { get; set; }
        [InverseProperty(nameof(ST_File.RecycledByNavigation))]
        public virtual ICollection<ST_File> ST_FileRecycledByNavigations { get; set; }
        /// <summary>
        /// Creator and editor sets for ST_Subject. Its recycled set follows the ST_SubjectFaculty
        /// sets.
        /// </summary>
        [InverseProperty(nameof(ST_Subject.CreatedByNavigation))]
        public virtual ICollection<ST_Subject> ST_SubjectCreatedByNavigations { get; set; }
        [InverseProperty(nameof(ST_Subject.EditedByNavigation))]
        public virtual ICollection<ST_Subject> ST_SubjectEditedByNavigations { get; set; }
        /// <summary>
        /// Sets for ST_SubjectFaculty, with their own three role keys, separate from ST_Subject.
        /// </summary>
        [InverseProperty(nameof(ST_SubjectFaculty.CreatedByNavigation))]
        public virtual ICollection<ST_SubjectFaculty> ST_SubjectFacultyCreatedByNavigations { get; set; }
        [InverseProperty(nameof(ST_SubjectFaculty.EditedByNavigation))]
        public virtual ICollection<ST_SubjectFaculty> ST_SubjectFacultyEditedByNavigations { get; set; }
        [InverseProperty(nameof(ST_SubjectFaculty.RecycledByNavigation))]
        public virtual ICollection<ST_SubjectFaculty> ST_SubjectFacultyRecycledByNavigations { get; set; }
        [InverseProperty(nameof(ST_Subject.RecycledByNavigation))]
        public virtual ICollection<ST_Subject> ST_SubjectRecycledByNavigations { get; set; }
        /// <summary>
        /// Sets for ST_TeacherClass. A row edited by user 4 and recycled by user 9 appears once in
        /// each of those two users' sets.
        /// </summary>
        [InverseProperty(nameof(ST_TeacherClass.CreatedByNavigation))]
        public virtual ICollection<ST_TeacherClass> ST_TeacherClassCreatedByNavigations { get; set; }
        [InverseProperty(nameof(ST_TeacherClass.EditedByNavigation))]
        public virtual ICollection<ST_TeacherClass> ST_TeacherClassEditedByNavigations { get; set; }
        [InverseProperty(nameof(ST_TeacherClass.RecycledByNavigation))]
        public virtual ICollection<ST_TeacherClass> ST_TeacherClassRecycledByNavigations { get; set; }
        /// <summary>
        /// Creator and editor sets for ST_Teacher. Its recycled set comes after the
        /// ST_TeacherFaculty sets.
        /// </summary>
        [InverseProperty(nameof(ST_Teacher.CreatedByNavigation))]
        public virtual ICollection<ST_Teacher> ST_TeacherCreatedByNavigations { get; set; }
        [InverseProperty(nameof(ST_Teacher.EditedByNavigation))]
        public virtual ICollection<ST_Teacher> ST_TeacherEditedByNavigations { get; set; }
        /// <summary>
        /// Sets for ST_TeacherFaculty, paired through InverseProperty with that type's role
        /// navigations.
        /// </summary>
        [InverseProperty(nameof(ST_TeacherFaculty.CreatedByNavigation))]
        public virtual ICollection<ST_TeacherFaculty> ST_TeacherFacultyCreatedByNavigations { get; set; }
        [InverseProperty(nameof(ST_TeacherFaculty.EditedByNavigation))]
        public virtual ICollection<ST_TeacherFaculty> ST_TeacherFacultyEditedByNavigations { get; set; }
        [InverseProperty(nameof(ST_TeacherFaculty.RecycledByNavigation))]
        public virtual ICollection<ST_TeacherFaculty> ST_TeacherFacultyRecycledByNavigations { get; set; }
        [InverseProperty(nameof(ST_Teacher.RecycledByNavigation))]
        public virtual ICollection<ST_Teacher> ST_TeacherRecycledByNavigations { get; set; }
        /// <summary>
        /// Despite its name, this set pairs with SchoolAddress.RecycledByNavigation and holds only
        /// links this user recycled.
        /// </summary>
        [InverseProperty(nameof(SchoolAddress.RecycledByNavigation))]
        public virtual ICollection<SchoolAddress> SchoolAddresses { get; set; }
        /// <summary>
        /// Paired with SchoolContact.RecycledByNavigation, so it is a recycled set under a plain
        /// plural name.
        /// </summary>
        [InverseProperty(nameof(SchoolContact.RecycledByNavigation))]
        public virtual ICollection<SchoolContact> SchoolContacts { get; set; }
        /// <summary>
        /// Paired with SchoolEmailAddress.RecycledByNavigation; only rows recycled by this user
        /// appear.
        /// </summary>
        [InverseProperty(nameof(SchoolEmailAddress.RecycledByNavigation))]
        public virtual ICollection<SchoolEmailAddress> SchoolEmailAddresses { get; set; }
        /// <summary>
        /// Paired with SchoolNumber.RecycledByNavigation, in the same recycled-only pattern as the
        /// other School link sets.
        /// </summary>
        [InverseProperty(nameof(SchoolNumber.RecycledByNavigation))]
        public virtual ICollection<SchoolNumber> SchoolNumbers { get; set; }
        /// <summary>
        /// Paired with SchoolPerson.RecycledByNavigation, so it lists SchoolPerson rows this user
        /// recycled.
        /// </summary>
        [InverseProperty(nameof(SchoolPerson.RecycledByNavigation))]
        public virtual ICollection<SchoolPerson> SchoolPeople { get; set; }
        /// <summary>
        /// Full set of creator, editor and recycler collections for SchoolResource, unlike the
        /// School link types above, which have only a recycled set.
        /// </summary>
        [InverseProperty(nameof(SchoolResource.CreatedByNavigation))]
        public virtual ICollection<SchoolResource> SchoolResourceCreatedByNavigations { get; set; }
        [InverseProperty(nameof(SchoolResource.EditedByNavigation))]
        public virtual ICollection<SchoolResource> SchoolResourceEditedByNavigations { get; set; }
        [InverseProperty(nameof(SchoolResource.RecycledByNavigation))]
        public virtual ICollection<SchoolResource> SchoolResourceRecycledByNavigations { get; set; }
        /// <summary>
        /// Paired with School.RecycledByNavigation, so this set holds schools recycled by this
        /// user.
        /// </summary>
        [InverseProperty(nameof(School.RecycledByNavigation))]
        public virtual ICollection<School> Schools { get; set; }
        /// <summary>
        /// Sets for SendFromAddress, each paired by name with a role navigation on that type.
        /// </summary>
        [InverseProperty(nameof(SendFromAddress.CreatedByNavigation))]
        public virtual ICollection<SendFromAddress> SendFromAddressCreatedByNavigations { get; set; }
        [InverseProperty(nameof(SendFromAddress.EditedByNavigation))]
        public virtual ICollection<SendFromAddress> SendFromAddressEditedByNavigations { get; set; }
        [InverseProperty(nameof(SendFromAddress.RecycledByNavigation))]
        public virtual ICollection<SendFromAddress> SendFromAddressRecycledByNavigations { get; set; }
        /// <summary>
        /// Sets for Student, separate from the SO_, TT_ and WP_ student types, which have their own
        /// collections.
        /// </summary>
        [InverseProperty(nameof(Student.CreatedByNavigation))]
        public virtual ICollection<Student> StudentCreatedByNavigations { get; set; }
        [InverseProperty(nameof(Student.EditedByNavigation))]
        public virtual ICollection<Student> StudentEditedByNavigations { get; set; }
        [InverseProperty(nameof(Student.RecycledByNavigation))]
        public virtual ICollection<Student> StudentRecycledByNavigations { get; set; }
        /// <summary>
        /// Sets for Subject, filled from rows whose matching role navigation holds this user's key.
        /// </summary>
        [InverseProperty(nameof(Subject.CreatedByNavigation))]
        public virtual ICollection<Subject> SubjectCreatedByNavigations { get; set; }
        [InverseProperty(nameof(Subject.EditedByNavigation))]
        public virtual ICollection<Subject> SubjectEditedByNavigations { get; set; }
        [InverseProperty(nameof(Subject.RecycledByNavigation))]
        public virtual ICollection<Subject> SubjectRecycledByNavigations { get; set; }
        /// <summary>
        /// Subscription rows whose User navigation holds this key. This is distinct from
        /// ProductSubscriptions, which pairs with a recycler navigation on another type.
        /// </summary>
        [InverseProperty(nameof(Subscription.User))]
        public virtual ICollection<Subscription> Subscriptions { get; set; }
        /// <summary>
        /// Paired with SystemLog.ActionUserNavigation, so it holds the log rows whose action user
        /// is this user.
        /// </summary>
        [InverseProperty(nameof(SystemLog.ActionUserNavigation))]
        public virtual ICollection<SystemLog> SystemLogs { get; set; }
        /// <summary>
        /// TDFX, like SOFX, pairs creator, publisher and recycler with User, so there is no TDFX
        /// edited set here.
        /// </summary>
        [InverseProperty(nameof(TDFX.CreatedByNavigation))]
        public virtual ICollection<TDFX> TDFXCreatedByNavigations { get; set; }
        /// <summary>
        /// TDFX rows whose PublishedByNavigation points here. A row can be in this set and in
        /// another user's created set.
        /// </summary>
        [InverseProperty(nameof(TDFX.PublishedByNavigation))]
        public virtual ICollection<TDFX> TDFXPublishedByNavigations { get; set; }
        [InverseProperty(nameof(TDFX.RecycledByNavigation))]
        public virtual ICollection<TDFX> TDFXRecycledByNavigations { get; set; }
        /// <summary>
        /// Paired with TDSRoom.RecycledByNavigation, so only TDSRoom rows this user recycled are
        /// listed.
        /// </summary>
        [InverseProperty(nameof(TDSRoom.RecycledByNavigation))]
        public virtual ICollection<TDSRoom> TDSRooms { get; set; }
        /// <summary>
        /// Paired with TT_ClassLine.RecycledByNavigation despite the plain plural name; only
        /// recycled links appear.
        /// </summary>
        [InverseProperty(nameof(TT_ClassLine.RecycledByNavigation))]
        public virtual ICollection<TT_ClassLine> TT_ClassLines { get; set; }
        /// <summary>
        /// Paired with TT_ClassStudent.RecycledByNavigation, so this is a recycled-only set.
        /// </summary>
        [InverseProperty(nameof(TT_ClassStudent.RecycledByNavigation))]
        public virtual ICollection<TT_ClassStudent> TT_ClassStudents { get; set; }
        /// <summary>
        /// Paired with TT_Class.RecycledByNavigation, so it lists TT_Class rows recycled by this
        /// user, not those created or edited.
        /// </summary>
        [InverseProperty(nameof(TT_Class.RecycledByNavigation))]
        public virtual ICollection<TT_Class> TT_Classes { get; set; }
        /// <summary>
        /// Full role sets for TT_CourseInstance, unlike TT_Course, which has only a recycled set
        /// here.
        /// </summary>
        [InverseProperty(nameof(TT_CourseInstance.CreatedByNavigation))]
        public virtual ICollection<TT_CourseInstance> TT_CourseInstanceCreatedByNavigations { get; set; }
        [InverseProperty(nameof(TT_CourseInstance.EditedByNavigation))]
        public virtual ICollection<TT_CourseInstance> TT_CourseInstanceEditedByNavigations { get; set; }
        [InverseProperty(nameof(TT_CourseInstance.RecycledByNavigation))]
        public virtual ICollection<TT_CourseInstance> TT_CourseInstanceRecycledByNavigations { get; set; }
        /// <summary>
        /// Paired with TT_CourseRoom.RecycledByNavigation, so this set holds recycled course-room
        /// rows only.
        /// </summary>
        [InverseProperty(nameof(TT_CourseRoom.RecycledByNavigation))]
        public virtual ICollection<TT_CourseRoom> TT_CourseRooms { get; set; }
        /// <summary>
        /// Paired with TT_CourseTeacher.RecycledByNavigation, so only rows this user recycled
        /// appear.
        /// </summary>
        [InverseProperty(nameof(TT_CourseTeacher.RecycledByNavigation))]
        public virtual ICollection<TT_CourseTeacher> TT_CourseTeachers { get; set; }
        /// <summary>
        /// Paired with TT_Course.RecycledByNavigation, so this user's created or edited TT_Course
        /// rows are not reachable from this class.
        /// </summary>
        [InverseProperty(nameof(TT_Course.RecycledByNavigation))]
        public virtual ICollection<TT_Course> TT_Courses { get; set; }
        /// <summary>
        /// Sets for TT_Faculty, paired with its three role navigations.
        /// </summary>
        [InverseProperty(nameof(TT_Faculty.CreatedByNavigation))]
        public virtual ICollection<TT_Faculty> TT_FacultyCreatedByNavigations { get; set; }
        [InverseProperty(nameof(TT_Faculty.EditedByNavigation))]
        public virtual ICollection<TT_Faculty> TT_FacultyEditedByNavigations { get; set; }
        [InverseProperty(nameof(TT_Faculty.RecycledByNavigation))]
        public virtual ICollection<TT_Faculty> TT_FacultyRecycledByNavigations { get; set; }
        /// <summary>
        /// Sets for TT_File. A file created and recycled by the same user appears in both of those
        /// sets.
        /// </summary>
        [InverseProperty(nameof(TT_File.CreatedByNavigation))]
        public virtual ICollection<TT_File> TT_FileCreatedByNavigations { get; set; }
        [InverseProperty(nameof(TT_File.EditedByNavigation))]
        public virtual ICollection<TT_File> TT_FileEditedByNavigations { get; set; }
        [InverseProperty(nameof(TT_File.RecycledByNavigation))]
        public virtual ICollection<TT_File> TT_FileRecycledByNavigations { get; set; }
        /// <summary>
        /// Sets for TT_Line, each filled from rows whose matching role key holds this user.
        /// </summary>
        [InverseProperty(nameof(TT_Line.CreatedByNavigation))]
        public virtual ICollection<TT_Line> TT_LineCreatedByNavigations { get; set; }
        [InverseProperty(nameof(TT_Line.EditedByNavigation))]
        public virtual ICollection<TT_Line> TT_LineEditedByNavigations { get; set; }
        [InverseProperty(nameof(TT_Line.RecycledByNavigation))]
        public virtual ICollection<TT_Line> TT_LineRecycledByNavigations { get; set; }
        /// <summary>
        /// Sets for TT_MeetingInstance, which has all three roles, while TT_Meeting below has only
        /// a recycled set.
        /// </summary>
        [InverseProperty(nameof(TT_MeetingInstance.CreatedByNavigation))]
        public virtual ICollection<TT_MeetingInstance> TT_MeetingInstanceCreatedByNavigations { get; set; }
        [InverseProperty(nameof(TT_MeetingInstance.EditedByNavigation))]
        public virtual ICollection<TT_MeetingInstance> TT_MeetingInstanceEditedByNavigations { get; set; }
        [InverseProperty(nameof(TT_MeetingInstance.RecycledByNavigation))]
        public virtual ICollection<TT_MeetingInstance> TT_MeetingInstanceRecycledByNavigations { get; set; }
        /// <summary>
        /// Paired with TT_MeetingTeacher.RecycledByNavigation, so only recycled rows are listed.
        /// </summary>
        [InverseProperty(nameof(TT_MeetingTeacher.RecycledByNavigation))]
        public virtual ICollection<TT_MeetingTeacher> TT_MeetingTeachers { get; set; }
        /// <summary>
        /// Paired with TT_MeetingUnavailable.RecycledByNavigation, in the same recycled-only
        /// pattern.
        /// </summary>
        [InverseProperty(nameof(TT_MeetingUnavailable.RecycledByNavigation))]
        public virtual ICollection<TT_MeetingUnavailable> TT_MeetingUnavailables { get; set; }
        /// <summary>
        /// Paired with TT_Meeting.RecycledByNavigation, so this set lists meetings recycled by this
        /// user.
        /// </summary>
        [InverseProperty(nameof(TT_Meeting.RecycledByNavigation))]
        public virtual ICollection<TT_Meeting> TT_Meetings { get; set; }
        /// <summary>
        /// Sets for TT_MultiRollClassGroup, separate from the TT_RollClassGroup sets further down.
        /// </summary>
        [InverseProperty(nameof(TT_MultiRollClassGroup.CreatedByNavigation))]
        public virtual ICollection<TT_MultiRollClassGroup> TT_MultiRollClassGroupCreatedByNavigations { get; set; }
        [InverseProperty(nameof(TT_MultiRollClassGroup.EditedByNavigation))]
        public virtual ICollection<TT_MultiRollClassGroup> TT_MultiRollClassGroupEditedByNavigations { get; set; }
        [InverseProperty(nameof(TT_MultiRollClassGroup.RecycledByNavigation))]
        public virtual ICollection<TT_MultiRollClassGroup> TT_MultiRollClassGroupRecycledByNavigations { get; set; }
        /// <summary>
        /// Creator and editor sets for TT_RollClass. Its recycled set comes after the
        /// TT_RollClassGroup sets.
        /// </summary>
        [InverseProperty(nameof(TT_RollClass.CreatedByNavigation))]
        public virtual ICollection<TT_RollClass> TT_RollClassCreatedByNavigations { get; set; }
        [InverseProperty(nameof(TT_RollClass.EditedByNavigation))]
        public virtual ICollection<TT_RollClass> TT_RollClassEditedByNavigations { get; set; }
        /// <summary>
        /// Sets for TT_RollClassGroupAllocation, with their own three role keys.
        /// </summary>
        [InverseProperty(nameof(TT_RollClassGroupAllocation.CreatedByNavigation))]
        public virtual ICollection<TT_RollClassGroupAllocation> TT_RollClassGroupAllocationCreatedByNavigations { get; set; }
        [InverseProperty(nameof(TT_RollClassGroupAllocation.EditedByNavigation))]
        public virtual ICollection<TT_RollClassGroupAllocation> TT_RollClassGroupAllocationEditedByNavigations { get; set; }
        [InverseProperty(nameof(TT_RollClassGroupAllocation.RecycledByNavigation))]
        public virtual ICollection<TT_RollClassGroupAllocation> TT_RollClassGroupAllocationRecycledByNavigations { get; set; }
        /// <summary>
        /// Sets for TT_RollClassGroup. Rows of TT_RollClass or TT_MultiRollClassGroup never appear
        /// here.
        /// </summary>
        [InverseProperty(nameof(TT_RollClassGroup.CreatedByNavigation))]
        public virtual ICollection<TT_RollClassGroup> TT_RollClassGroupCreatedByNavigations { get; set; }
        [InverseProperty(nameof(TT_RollClassGroup.EditedByNavigation))]
        public virtual ICollection<TT_RollClassGroup> TT_RollClassGroupEditedByNavigations { get; set; }
        [InverseProperty(nameof(TT_RollClassGroup.RecycledByNavigation))]
        public virtual ICollection<TT_RollClassGroup> TT_RollClassGroupRecycledByNavigations { get; set; }
        /// <summary>
        /// Paired with TT_RollClassGroupUnavailable.RecycledByNavigation, so only rows this user
        /// recycled appear.
        /// </summary>
        [InverseProperty(nameof(TT_RollClassGroupUnavailable.RecycledByNavigation))]
        public virtual ICollection<TT_RollClassGroupUnavailable> TT_RollClassGroupUnavailables { get; set; }
        [InverseProperty(nameof(TT_RollClass.RecycledByNavigation))]
        public virtual ICollection<TT_RollClass> TT_RollClassRecycledByNavigations { get; set; }
        /// <summary>
        /// Sets for TT_Room, distinct from Room, CM_Room and TDSRoom, which pair with other types.
        /// </summary>
        [InverseProperty(nameof(TT_Room.CreatedByNavigation))]
        public virtual ICollection<TT_Room> TT_RoomCreatedByNavigations { get; set; }
        [InverseProperty(nameof(TT_Room.EditedByNavigation))]
        public virtual ICollection<TT_Room> TT_RoomEditedByNavigations { get; set; }
        [InverseProperty(nameof(TT_Room.RecycledByNavigation))]
        public virtual ICollection<TT_Room> TT_RoomRecycledByNavigations { get; set; }
        /// <summary>
        /// Paired with TT_RoomUnavailable.RecycledByNavigation, so this set is recycled-only.
        /// </summary>
        [InverseProperty(nameof(TT_RoomUnavailable.RecycledByNavigation))]
        public virtual ICollection<TT_RoomUnavailable> TT_RoomUnavailables { get; set; }
        /// <summary>
        /// Paired with TT_SOLink.RecycledByNavigation, so it lists only links recycled by this
        /// user.
        /// </summary>
        [InverseProperty(nameof(TT_SOLink.RecycledByNavigation))]
        public virtual ICollection<TT_SOLink> TT_SOLinks { get; set; }
        /// <summary>
        /// Sets for TT_Student. A student row edited by user 2 and recycled by user 5 is in one set
        /// of each user.
        /// </summary>
        [InverseProperty(nameof(TT_Student.CreatedByNavigation))]
        public virtual ICollection<TT_Student> TT_StudentCreatedByNavigations { get; set; }
        [InverseProperty(nameof(TT_Student.EditedByNavigation))]
        public virtual ICollection<TT_Student> TT_StudentEditedByNavigations { get; set; }
        [InverseProperty(nameof(TT_Student.RecycledByNavigation))]
        public virtual ICollection<TT_Student> TT_StudentRecycledByNavigations { get; set; }
        /// <summary>
        /// Creator and editor sets for TT_Subject. Its recycled set follows the TT_SubjectFaculty
        /// sets.
        /// </summary>
        [InverseProperty(nameof(TT_Subject.CreatedByNavigation))]
        public virtual ICollection<TT_Subject> TT_SubjectCreatedByNavigations { get; set; }
        [InverseProperty(nameof(TT_Subject.EditedByNavigation))]
        public virtual ICollection<TT_Subject> TT_SubjectEditedByNavigations { get; set; }
        /// <summary>
        /// Sets for TT_SubjectFaculty, paired by name with that type's three role navigations.
        /// </summary>
        [InverseProperty(nameof(TT_SubjectFaculty.CreatedByNavigation))]
        public virtual ICollection<TT_SubjectFaculty> TT_SubjectFacultyCreatedByNavigations { get; set; }
        [InverseProperty(nameof(TT_SubjectFaculty.EditedByNavigation))]
        public virtual ICollection<TT_SubjectFaculty> TT_SubjectFacultyEditedByNavigations { get; set; }
        [InverseProperty(nameof(TT_SubjectFaculty.RecycledByNavigation))]
        public virtual ICollection<TT_SubjectFaculty> TT_SubjectFacultyRecycledByNavigations { get; set; }
        [InverseProperty(nameof(TT_Subject.RecycledByNavigation))]
        public virtual ICollection<TT_Subject> TT_SubjectRecycledByNavigations { get; set; }
        /// <summary>
        /// Creator and editor sets for TT_Teacher. Its recycled set is declared after the
        /// TT_TeacherFaculty sets.
        /// </summary>
        [InverseProperty(nameof(TT_Teacher.CreatedByNavigation))]
        public virtual ICollection<TT_Teacher> TT_TeacherCreatedByNavigations { get; set; }
        [InverseProperty(nameof(TT_Teacher.EditedByNavigation))]
        public virtual ICollection<TT_Teacher> TT_TeacherEditedByNavigations { get; set; }
        /// <summary>
        /// Sets for TT_TeacherFaculty, separate from ST_TeacherFaculty, even for rows touched by
        /// the same user.
        /// </summary>
        [InverseProperty(nameof(TT_TeacherFaculty.CreatedByNavigation))]
        public virtual ICollection<TT_TeacherFaculty> TT_TeacherFacultyCreatedByNavigations { get; set; }
        [InverseProperty(nameof(TT_TeacherFaculty.EditedByNavigation))]
        public virtual ICollection<TT_TeacherFaculty> TT_TeacherFacultyEditedByNavigations { get; set; }
        [InverseProperty(nameof(TT_TeacherFaculty.RecycledByNavigation))]
        public virtual ICollection<TT_TeacherFaculty> TT_TeacherFacultyRecycledByNavigations { get; set; }
        [InverseProperty(nameof(TT_Teacher.RecycledByNavigation))]
        public virtual ICollection<TT_Teacher> TT_TeacherRecycledByNavigations { get; set; }
        /// <summary>
        /// Paired with TT_TeacherUnavailable.RecycledByNavigation, so only recycled rows appear.
        /// </summary>
        [InverseProperty(nameof(TT_TeacherUnavailable.RecycledByNavigation))]
        public virtual ICollection<TT_TeacherUnavailable> TT_TeacherUnavailables { get; set; }
        /// <summary>
        /// Paired with TT_YardDutyArea.RecycledByNavigation, so it lists yard duty areas recycled
        /// by this user.
        /// </summary>
        [InverseProperty(nameof(TT_YardDutyArea.RecycledByNavigation))]
        public virtual ICollection<TT_YardDutyArea> TT_YardDutyAreas { get; set; }
        /// <summary>
        /// Paired with TT_YardDutySession.RecycledByNavigation, in the same recycled-only pattern.
        /// </summary>
        [InverseProperty(nameof(TT_YardDutySession.RecycledByNavigation))]
        public virtual ICollection<TT_YardDutySession> TT_YardDutySessions { get; set; }
        /// <summary>
        /// Sets for TT_YearLevel, which unlike YearLevel above also has a recycled set in this
        /// class.
        /// </summary>
        [InverseProperty(nameof(TT_YearLevel.CreatedByNavigation))]
        public virtual ICollection<TT_YearLevel> TT_YearLevelCreatedByNavigations { get; set; }
        [InverseProperty(nameof(TT_YearLevel.EditedByNavigation))]
        public virtual ICollection<TT_YearLevel> TT_YearLevelEditedByNavigations { get; set; }
        [InverseProperty(nameof(TT_YearLevel.RecycledByNavigation))]
        public virtual ICollection<TT_YearLevel> TT_YearLevelRecycledByNavigations { get; set; }
        /// <summary>
        /// Sets for Tasks_AlertAction, each paired with one of its role navigations.
        /// </summary>
        [InverseProperty(nameof(Tasks_AlertAction.CreatedByNavigation))]
        public virtual ICollection<Tasks_AlertAction> Tasks_AlertActionCreatedByNavigations { get; set; }
        [InverseProperty(nameof(Tasks_AlertAction.EditedByNavigation))]
        public virtual ICollection<Tasks_AlertAction> Tasks_AlertActionEditedByNavigations { get; set; }
        [InverseProperty(nameof(Tasks_AlertAction.RecycledByNavigation))]
        public virtual ICollection<Tasks_AlertAction> Tasks_AlertActionRecycledByNavigations { get; set; }
        /// <summary>
        /// Sets for Tasks_EmailAction. An action created by user 1 and edited by user 3 sits in
        /// user 1's created set and user 3's edited set.
        /// </summary>
        [InverseProperty(nameof(Tasks_EmailAction.CreatedByNavigation))]
        public virtual ICollection<Tasks_EmailAction> Tasks_EmailActionCreatedByNavigations { get; set; }
        [InverseProperty(nameof(Tasks_EmailAction.EditedByNavigation))]
        public virtual ICollection<Tasks_EmailAction> Tasks_EmailActionEditedByNavigations { get; set; }
        [InverseProperty(nameof(Tasks_EmailAction.RecycledByNavigation))]
        public virtual ICollection<Tasks_EmailAction> Tasks_EmailActionRecycledByNavigations { get; set; }
        /// <summary>
        /// Sets for Tasks_Execution, filled from rows whose matching role key holds this user.
        /// </summary>
        [InverseProperty(nameof(Tasks_Execution.CreatedByNavigation))]
        public virtual ICollection<Tasks_Execution> Tasks_ExecutionCreatedByNavigations { get; set; }
        [InverseProperty(nameof(Tasks_Execution.EditedByNavigation))]
        public virtual ICollection<Tasks_Execution> Tasks_ExecutionEditedByNavigations { get; set; }
        [InverseProperty(nameof(Tasks_Execution.RecycledByNavigation))]
        public virtual ICollection<Tasks_Execution> Tasks_ExecutionRecycledByNavigations { get; set; }
        /// <summary>
        /// Sets for Tasks_Occurrence, each tied by InverseProperty to one named navigation on that
        /// type.
        /// </summary>
        [InverseProperty(nameof(Tasks_Occurrence.CreatedByNavigation))]
        public virtual ICollection<Tasks_Occurrence> Tasks_OccurrenceCreatedByNavigations { get; set; }
        [InverseProperty(nameof(Tasks_Occurrence.EditedByNavigation))]
        public virtual ICollection<Tasks_Occurrence> Tasks_OccurrenceEditedByNavigations { get; set; }
        [InverseProperty(nameof(Tasks_Occurrence.RecycledByNavigation))]
        public virtual ICollection<Tasks_Occurrence> Tasks_OccurrenceRecycledByNavigations { get; set; }
        /// <summary>
        /// Sets for Tasks_PublishAction. These are ordinary creator, editor and recycler roles, not
        /// a publisher role like the one on DOF, SOFX and TDFX.
        /// </summary>
        [InverseProperty(nameof(Tasks_PublishAction.CreatedByNavigation))]
        public virtual ICollection<Tasks_PublishAction> Tasks_PublishActionCreatedByNavigations { get; set; }
        [InverseProperty(nameof(Tasks_PublishAction.EditedByNavigation))]
        public virtual ICollection<Tasks_PublishAction> Tasks_PublishActionEditedByNavigations { get; set; }
        [InverseProperty(nameof(Tasks_PublishAction.RecycledByNavigation))]
        public virtual ICollection<Tasks_PublishAction> Tasks_PublishActionRecycledByNavigations { get; set; }
        /// <summary>
        /// Sets for Tasks_ReportAction. Loading one of them does not load the others.
        /// </summary>
        [InverseProperty(nameof(Tasks_ReportAction.CreatedByNavigation))]
        public virtual ICollection<Tasks_ReportAction> Tasks_ReportActionCreatedByNavigations { get; set; }
        [InverseProperty(nameof(Tasks_ReportAction.EditedByNavigation))]
        public virtual ICollection<Tasks_ReportAction> Tasks_ReportActionEditedByNavigations { get; set; }
        [InverseProperty(nameof(Tasks_ReportAction.RecycledByNavigation))]
        public virtual ICollection<Tasks_ReportAction> Tasks_ReportActionRecycledByNavigations { get; set; }
        /// <summary>
        /// Sets for Tasks_StatusAction, paired with its three role navigations.
        /// </summary>
        [InverseProperty(nameof(Tasks_StatusAction.CreatedByNavigation))]
        public virtual ICollection<Tasks_StatusAction> Tasks_StatusActionCreatedByNavigations { get; set; }
        [InverseProperty(nameof(Tasks_StatusAction.EditedByNavigation))]
        public virtual ICollection<Tasks_StatusAction> Tasks_StatusActionEditedByNavigations { get; set; }
        [InverseProperty(nameof(Tasks_StatusAction.RecycledByNavigation))]
        public virtual ICollection<Tasks_StatusAction> Tasks_StatusActionRecycledByNavigations { get; set; }
        /// <summary>
        /// Sets for Tasks_Task. The action and execution types above have their own collections, so
        /// they never appear here.
        /// </summary>
        [InverseProperty(nameof(Tasks_Task.CreatedByNavigation))]
        public virtual ICollection<Tasks_Task> Tasks_TaskCreatedByNavigations { get; set; }
        [InverseProperty(nameof(Tasks_Task.EditedByNavigation))]
        public virtual ICollection<Tasks_Task> Tasks_TaskEditedByNavigations { get; set; }
        [InverseProperty(nameof(Tasks_Task.RecycledByNavigation))]
        public virtual ICollection<Tasks_Task> Tasks_TaskRecycledByNavigations { get; set; }
        /// <summary>
        /// Sets for Teacher, separate from the CM_, DO_, ST_ and TT_ teacher types, which pair with
        /// other collections.
        /// </summary>
        [InverseProperty(nameof(Teacher.CreatedByNavigation))]
        public virtual ICollection<Teacher> TeacherCreatedByNavigations { get; set; }
        [InverseProperty(nameof(Teacher.EditedByNavigation))]
        public virtual ICollection<Teacher> TeacherEditedByNavigations { get; set; }
        [InverseProperty(nameof(Teacher.RecycledByNavigation))]
        public virtual ICollection<Teacher> TeacherRecycledByNavigations { get; set; }
        /// <summary>
        /// UserActivation rows whose User navigation holds this key.
        /// </summary>
        [InverseProperty(nameof(UserActivation.User))]
        public virtual ICollection<UserActivation> UserActivations { get; set; }
        /// <summary>
        /// Membership rows whose RecycledByNavigation is this user. They may belong to other users
        /// as members.
        /// </summary>
        [InverseProperty(nameof(UserGroupMembership.RecycledByNavigation))]
        public virtual ICollection<UserGroupMembership> UserGroupMembershipRecycledByNavigations { get; set; }
        /// <summary>
        /// Membership rows whose User navigation holds this key, that is, memberships of this user,
        /// whoever recycled them.
        /// </summary>
        [InverseProperty(nameof(UserGroupMembership.User))]
        public virtual ICollection<UserGroupMembership> UserGroupMembershipUsers { get; set; }
        /// <summary>
        /// Despite its name, this set pairs with UserGroup.RecycledByNavigation, so it holds groups
        /// this user recycled, not groups this user belongs to.
        /// </summary>
        [InverseProperty(nameof(UserGroup.RecycledByNavigation))]
        public virtual ICollection<UserGroup> UserGroups { get; set; }
        /// <summary>
        /// UserPreference rows whose User navigation holds this key.
        /// </summary>
        [InverseProperty(nameof(UserPreference.User))]
        public virtual ICollection<UserPreference> UserPreferences { get; set; }
        /// <summary>
        /// UserRecovery rows whose User navigation holds this key.
        /// </summary>
        [InverseProperty(nameof(UserRecovery.User))]
        public virtual ICollection<UserRecovery> UserRecoveries { get; set; }
        /// <summary>
        /// UserRole_Membership rows whose User navigation points here.
        /// </summary>
        [InverseProperty(nameof(UserRole_Membership.User))]
        public virtual ICollection<UserRole_Membership> UserRole_Memberships { get; set; }
        /// <summary>
        /// UserSession rows whose User navigation holds this key.
        /// </summary>
        [InverseProperty(nameof(UserSession.User))]
        public virtual ICollection<UserSession> UserSessions { get; set; }
        /// <summary>
        /// UserSetMembership rows whose User navigation points at this user.
        /// </summary>
        [InverseProperty(nameof(UserSetMembership.User))]
        public virtual ICollection<UserSetMembership> UserSetMemberships { get; set; }
        /// <summary>
        /// Despite its name, this set pairs with UserSet.CreatedByNavigation, so it lists only the
        /// user sets this user created.
        /// </summary>
        [InverseProperty(nameof(UserSet.CreatedByNavigation))]
        public virtual ICollection<UserSet> UserSets { get; set; }
        /// <summary>
        /// Role sets for UserSystemAccess. They are separate from UserSystemAccessUsers below, so
        /// one access row can be in this user's created set and another user's Users set.
        /// </summary>
        [InverseProperty(nameof(UserSystemAccess.CreatedByNavigation))]
        public virtual ICollection<UserSystemAccess> UserSystemAccessCreatedByNavigations { get; set; }
        [InverseProperty(nameof(UserSystemAccess.EditedByNavigation))]
        public virtual ICollection<UserSystemAccess> UserSystemAccessEditedByNavigations { get; set; }
        [InverseProperty(nameof(UserSystemAccess.RecycledByNavigation))]
        public virtual ICollection<UserSystemAccess> UserSystemAccessRecycledByNavigations { get; set; }
        /// <summary>
        /// Access rows whose User navigation holds this key, regardless of who created, edited or
        /// recycled them.
        /// </summary>
        [InverseProperty(nameof(UserSystemAccess.User))]
        public virtual ICollection<UserSystemAccess> UserSystemAccessUsers { get; set; }
        /// <summary>
        /// Sets for WP_Class, paired with its three role navigations.
        /// </summary>
        [InverseProperty(nameof(WP_Class.CreatedByNavigation))]
        public virtual ICollection<WP_Class> WP_ClassCreatedByNavigations { get; set; }
        [InverseProperty(nameof(WP_Class.EditedByNavigation))]
        public virtual ICollection<WP_Class> WP_ClassEditedByNavigations { get; set; }
        [InverseProperty(nameof(WP_Class.RecycledByNavigation))]
        public virtual ICollection<WP_Class> WP_ClassRecycledByNavigations { get; set; }
        /// <summary>
        /// Sets for WP_Constraint, each filled from rows whose matching role key holds this user.
        /// </summary>
        [InverseProperty(nameof(WP_Constraint.CreatedByNavigation))]
        public virtual ICollection<WP_Constraint> WP_ConstraintCreatedByNavigations { get; set; }
        [InverseProperty(nameof(WP_Constraint.EditedByNavigation))]
        public virtual ICollection<WP_Constraint> WP_ConstraintEditedByNavigations { get; set; }
        [InverseProperty(nameof(WP_Constraint.RecycledByNavigation))]
        public virtual ICollection<WP_Constraint> WP_ConstraintRecycledByNavigations { get; set; }
        /// <summary>
        /// Sets for WP_File. These differ from WP_FileUsers below, which pairs with another type.
        /// </summary>
        [InverseProperty(nameof(WP_File.CreatedByNavigation))]
        public virtual ICollection<WP_File> WP_FileCreatedByNavigations { get; set; }
        [InverseProperty(nameof(WP_File.EditedByNavigation))]
        public virtual ICollection<WP_File> WP_FileEditedByNavigations { get; set; }
        [InverseProperty(nameof(WP_File.RecycledByNavigation))]
        public virtual ICollection<WP_File> WP_FileRecycledByNavigations { get; set; }
        /// <summary>
        /// Paired with WP_FileUser.WP_User, not with a role navigation. It lists the file-user rows
        /// that name this user there.
        /// </summary>
        [InverseProperty(nameof(WP_FileUser.WP_User))]
        public virtual ICollection<WP_FileUser> WP_FileUsers { get; set; }
        /// <summary>
        /// Sets for WP_Group, separate from WP_GroupSubject, WP_RuleGroup and WP_StreamGroup, which
        /// have their own collections.
        /// </summary>
        [InverseProperty(nameof(WP_Group.CreatedByNavigation))]
        public virtual ICollection<WP_Group> WP_GroupCreatedByNavigations { get; set; }
        [InverseProperty(nameof(WP_Group.EditedByNavigation))]
        public virtual ICollection<WP_Group> WP_GroupEditedByNavigations { get; set; }
        [InverseProperty(nameof(WP_Group.RecycledByNavigation))]
        public virtual ICollection<WP_Group> WP_GroupRecycledByNavigations { get; set; }
        /// <summary>
        /// Sets for WP_GroupSubject, each paired by name with one of its role navigations.
        /// </summary>
        [InverseProperty(nameof(WP_GroupSubject.CreatedByNavigation))]
        public virtual ICollection<WP_GroupSubject> WP_GroupSubjectCreatedByNavigations { get; set; }
        [InverseProperty(nameof(WP_GroupSubject.EditedByNavigation))]
        public virtual ICollection<WP_GroupSubject> WP_GroupSubjectEditedByNavigations { get; set; }
        [InverseProperty(nameof(WP_GroupSubject.RecycledByNavigation))]
        public virtual ICollection<WP_GroupSubject> WP_GroupSubjectRecycledByNavigations { get; set; }
        /// <summary>
        /// Sets for WP_Line. A line created by user 6 stays in user 6's created set when another
        /// user edits it.
        /// </summary>
        [InverseProperty(nameof(WP_Line.CreatedByNavigation))]
        public virtual ICollection<WP_Line> WP_LineCreatedByNavigations { get; set; }
        [InverseProperty(nameof(WP_Line.EditedByNavigation))]
        public virtual ICollection<WP_Line> WP_LineEditedByNavigations { get; set; }
        [InverseProperty(nameof(WP_Line.RecycledByNavigation))]
        public virtual ICollection<WP_Line> WP_LineRecycledByNavigations { get; set; }
        /// <summary>
        /// Sets for WP_Preference, paired with the creator, editor and recycler navigations of that
        /// type.
        /// </summary>
        [InverseProperty(nameof(WP_Preference.CreatedByNavigation))]
        public virtual ICollection<WP_Preference> WP_PreferenceCreatedByNavigations { get; set; }
        [InverseProperty(nameof(WP_Preference.EditedByNavigation))]
        public virtual ICollection<WP_Preference> WP_PreferenceEditedByNavigations { get; set; }
        [InverseProperty(nameof(WP_Preference.RecycledByNavigation))]
        public virtual ICollection<WP_Preference> WP_PreferenceRecycledByNavigations { get; set; }
        /// <summary>
        /// Sets for WP_Receipt. Rows appear only after loading, or through lazy loading if that is
        /// enabled.
        /// </summary>
        [InverseProperty(nameof(WP_Receipt.CreatedByNavigation))]
        public virtual ICollection<WP_Receipt> WP_ReceiptCreatedByNavigations { get; set; }
        [InverseProperty(nameof(WP_Receipt.EditedByNavigation))]
        public virtual ICollection<WP_Receipt> WP_ReceiptEditedByNavigations { get; set; }
        [InverseProperty(nameof(WP_Receipt.RecycledByNavigation))]
        public virtual ICollection<WP_Receipt> WP_ReceiptRecycledByNavigations { get; set; }
        /// <summary>
        /// Sets for WP_RuleChild, a type separate from WP_Rule and WP_RuleParent.
        /// </summary>
        [InverseProperty(nameof(WP_RuleChild.CreatedByNavigation))]
        public virtual ICollection<WP_RuleChild> WP_RuleChildCreatedByNavigations { get; set; }
        [InverseProperty(nameof(WP_RuleChild.EditedByNavigation))]
        public virtual ICollection<WP_RuleChild> WP_RuleChildEditedByNavigations { get; set; }
        [InverseProperty(nameof(WP_RuleChild.RecycledByNavigation))]
        public virtual ICollection<WP_RuleChild> WP_RuleChildRecycledByNavigations { get; set; }
        /// <summary>
        /// Creator and editor sets for WP_Rule. Its recycled set is declared after the
        /// WP_RuleParent sets.
        /// </summary>
        [InverseProperty(nameof(WP_Rule.CreatedByNavigation))]
        public virtual ICollection<WP_Rule> WP_RuleCreatedByNavigations { get; set; }
        [InverseProperty(nameof(WP_Rule.EditedByNavigation))]
        public virtual ICollection<WP_Rule> WP_RuleEditedByNavigations { get; set; }
        /// <summary>
        /// Sets for WP_RuleGroup, each tied by InverseProperty to one role navigation on that type.
        /// </summary>
        [InverseProperty(nameof(WP_RuleGroup.CreatedByNavigation))]
        public virtual ICollection<WP_RuleGroup> WP_RuleGroupCreatedByNavigations { get; set; }
        [InverseProperty(nameof(WP_RuleGroup.EditedByNavigation))]
        public virtual ICollection<WP_RuleGroup> WP_RuleGroupEditedByNavigations { get; set; }
        [InverseProperty(nameof(WP_RuleGroup.RecycledByNavigation))]
        public virtual ICollection<WP_RuleGroup> WP_RuleGroupRecycledByNavigations { get; set; }
        /// <summary>
        /// Sets for WP_RuleParent. Rows of WP_RuleChild never appear here, even when one user
        /// touched both.
        /// </summary>
        [InverseProperty(nameof(WP_RuleParent.CreatedByNavigation))]
        public virtual ICollection<WP_RuleParent> WP_RuleParentCreatedByNavigations { get; set; }
        [InverseProperty(nameof(WP_RuleParent.EditedByNavigation))]
        public virtual ICollection<WP_RuleParent> WP_RuleParentEditedByNavigations { get; set; }
        [InverseProperty(nameof(WP_RuleParent.RecycledByNavigation))]
        public virtual ICollection<WP_RuleParent> WP_RuleParentRecycledByNavigations { get; set; }
        [InverseProperty(nameof(WP_Rule.RecycledByNavigation))]
        public virtual ICollection<WP_Rule> WP_RuleRecycledByNavigations { get; set; }
        /// <summary>
        /// Creator and editor sets for WP_Stream. Its recycled set follows the WP_StreamGroup sets.
        /// </summary>
        [InverseProperty(nameof(WP_Stream.CreatedByNavigation))]
        public virtual ICollection<WP_Stream> WP_StreamCreatedByNavigations { get; set; }
        [InverseProperty(nameof(WP_Stream.EditedByNavigation))]
        public virtual ICollection<WP_Stream> WP_StreamEditedByNavigations { get; set; }
        /// <summary>
        /// Sets for WP_StreamGroup, with their own three role keys, separate from WP_Stream.
        /// </summary>
        [InverseProperty(nameof(WP_StreamGroup.CreatedByNavigation))]
        public virtual ICollection<WP_StreamGroup> WP_StreamGroupCreatedByNavigations { get; set; }
        [InverseProperty(nameof(WP_StreamGroup.EditedByNavigation))]
        public virtual ICollection<WP_StreamGroup> WP_StreamGroupEditedByNavigations { get; set; }
        [InverseProperty(nameof(WP_StreamGroup.RecycledByNavigation))]
        public virtual ICollection<WP_StreamGroup> WP_StreamGroupRecycledByNavigations { get; set; }
        [InverseProperty(nameof(WP_Stream.RecycledByNavigation))]
        public virtual ICollection<WP_Stream> WP_StreamRecycledByNavigations { get; set; }
        /// <summary>
        /// Sets for WP_Student. A row recycled by user 8 appears in user 8's recycled set only,
        /// whoever created or edited it.
        /// </summary>
        [InverseProperty(nameof(WP_Student.CreatedByNavigation))]
        public virtual ICollection<WP_Student> WP_StudentCreatedByNavigations { get; set; }
        [InverseProperty(nameof(WP_Student.EditedByNavigation))]
        public virtual ICollection<WP_Student> WP_StudentEditedByNavigations { get; set; }
        [InverseProperty(nameof(WP_Student.RecycledByNavigation))]
        public virtual ICollection<WP_Student> WP_StudentRecycledByNavigations { get; set; }
        /// <summary>
        /// Sets for WP_Subject, the last of the role-set groups in this class.
        /// </summary>
        [InverseProperty(nameof(WP_Subject.CreatedByNavigation))]
        public virtual ICollection<WP_Subject> WP_SubjectCreatedByNavigations { get; set; }
        [InverseProperty(nameof(WP_Subject.EditedByNavigation))]
        public virtual ICollection<WP_Subject> WP_SubjectEditedByNavigations { get; set; }
        [InverseProperty(nameof(WP_Subject.RecycledByNavigation))]
        public virtual ICollection<WP_Subject> WP_SubjectRecycledByNavigations { get; set; }
        /// <summary>
        /// UserFido2 rows whose User navigation holds this key. Like the other collections, it
        /// stays empty on a loaded user until it is included or loaded.
        /// </summary>
        [InverseProperty(nameof(UserFido2.User))]
        public virtual ICollection<UserFido2> Fido2 { get; set; }
        /// <summary>
        /// Paired with a navigation named CreatedBy on ReportShare, so it holds the shares whose
        /// CreatedBy reference is this user.
        /// </summary>
        [InverseProperty(nameof(ReportShare.CreatedBy))]
        public virtual ICollection<ReportShare> ReportShares { get; set; }
        /// <summary>
        /// Paired with the Users navigation on ReportShare, so it holds shares that name this user
        /// there. A share this user created and is also listed on appears in both ReportShares and
        /// SharedReports.
        /// </summary>
        [InverseProperty(nameof(ReportShare.Users))]
        public virtual ICollection<ReportShare> SharedReports { get; set; }
    }
}
