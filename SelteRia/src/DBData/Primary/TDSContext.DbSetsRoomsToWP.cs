/*
 * Declares, as one part of the partial TDSContext, the EF Core DbSet properties the rest of the
 * program uses to query and save these entity types. The DbContext base constructor finds every
 * public DbSet property that has a setter and assigns it, so none of these needs initializing
 * here. Each generic argument also becomes an entity type in the model. All sets belong to one
 * context instance and share its change tracker, so a single SaveChanges call saves pending
 * changes across every set together. Any other partial part of TDSContext that names a base class
 * must also name DbContext, or the class will not compile.
 */
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.DBData.Primary;

public partial class TDSContext : DbContext
{

    /// <summary>
    /// The properties are virtual so that a derived context, or a mocking library, can override
    /// them and return substitute sets in tests without touching a database.
    /// </summary>
    public virtual DbSet<Room> Rooms { get; set; }

    /// <summary>
    /// If the model configuration sets no table name, EF Core maps each entity to a table named
    /// after its DbSet property, not its class. Renaming a property here can therefore change which
    /// table is read and written.
    /// </summary>
    public virtual DbSet<Area> Areas { get; set; }
    public virtual DbSet<RoomInfo> RoomInfos { get; set; }

    public virtual DbSet<SAMLIdentityProvider> SAMLIdentityProviders { get; set; }

    public virtual DbSet<SIFConsumption> SIFConsumptions { get; set; }

    /// <summary>
    /// The naming convention uses the property name exactly as written. So by default this set maps
    /// to a table called SOFXes rather than to the type name SOFX.
    /// </summary>
    public virtual DbSet<SOFX> SOFXes { get; set; }

    public virtual DbSet<SO_File> SO_Files { get; set; }

    public virtual DbSet<SO_View> SO_Views { get; set; }

    public virtual DbSet<SO_Student> SO_Students { get; set; }
    public virtual DbSet<SO_Subject> SO_Subjects { get; set; }
    public virtual DbSet<SO_Option> SO_Options { get; set; }

    public virtual DbSet<SO_Line> SO_Lines { get; set; }

    public virtual DbSet<SO_SOLink> SO_SOLinks { get; set; }

    public virtual DbSet<SO_Constraint> SO_Constraints { get; set; }
    public virtual DbSet<SO_Class> SO_Classes { get; set; }

    /// <summary>
    /// Code that works on entity types generically can call Set&lt;ST_Class&gt;() on the context.
    /// It gets the same set this property exposes, so both routes share tracked entities.
    /// </summary>
    public virtual DbSet<ST_Class> ST_Classes { get; set; }

    public virtual DbSet<ST_Constraint> ST_Constraints { get; set; }

    public virtual DbSet<ST_ConstraintClass> ST_ConstraintClasses { get; set; }

    public virtual DbSet<ST_ConstraintConstraint> ST_ConstraintConstraints { get; set; }



    public virtual DbSet<ST_ConstraintSplit> ST_ConstraintSplits { get; set; }

    public virtual DbSet<ST_Faculty> ST_Faculties { get; set; }

    public virtual DbSet<ST_File> ST_Files { get; set; }

    public virtual DbSet<ST_Subject> ST_Subjects { get; set; }
    public virtual DbSet<ST_SubjectFaculty> ST_SubjectFaculties { get; set; }

    public virtual DbSet<ST_Teacher> ST_Teachers { get; set; }

    public virtual DbSet<ST_TeacherClass> ST_TeacherClasses { get; set; }


    public virtual DbSet<ST_TeacherFaculty> ST_TeacherFaculties { get; set; }

    public virtual DbSet<ST_YearLevel> ST_YearLevels { get; set; }

    /// <summary>
    /// By default, queries through any of these sets track the entities they return. In a
    /// long-lived context the change tracker keeps growing unless queries use AsNoTracking or the
    /// tracker is cleared.
    /// </summary>
    public virtual DbSet<ScheduledActivityMap> ScheduledActivityMaps { get; set; }

    public virtual DbSet<School> Schools { get; set; }

    public virtual DbSet<SchoolAddress> SchoolAddresses { get; set; }

    public virtual DbSet<SchoolAttribute> SchoolAttributes { get; set; }

    public virtual DbSet<SchoolContact> SchoolContacts { get; set; }

    public virtual DbSet<SchoolCourseInfo> SchoolCourseInfos { get; set; }

    public virtual DbSet<SchoolEmailAddress> SchoolEmailAddresses { get; set; }

    public virtual DbSet<SchoolInfo> SchoolInfos { get; set; }
    public virtual DbSet<SchoolNumber> SchoolNumbers { get; set; }

    /// <summary>
    /// The property is named SchoolPeople while the type is SchoolPerson, so the default table name
    /// follows the irregular plural rather than the class name.
    /// </summary>
    public virtual DbSet<SchoolPerson> SchoolPeople { get; set; }

    public virtual DbSet<SchoolResource> SchoolResources { get; set; }

    public virtual DbSet<SchoolStudent> SchoolStudents { get; set; }

    public virtual DbSet<SchoolTeacher> SchoolTeachers { get; set; }

    public virtual DbSet<SchoolSubject> SchoolSubjects { get; set; }

    public virtual DbSet<SchoolRoom> SchoolRooms { get; set; }
    public virtual DbSet<SchoolArea> SchoolAreas { get; set; }
    public virtual DbSet<SendFromAddress> SendFromAddresses { get; set; }

    public virtual DbSet<StaffAssignment> StaffAssignments { get; set; }

    public virtual DbSet<StaffPersonal> StaffPersonals { get; set; }
    public virtual DbSet<State> States { get; set; }
    public virtual DbSet<Student> Students { get; set; }

    public virtual DbSet<StudentPersonal> StudentPersonals { get; set; }

    public virtual DbSet<StudentSchoolEnrollment> StudentSchoolEnrollments { get; set; }

    public virtual DbSet<Subject> Subjects { get; set; }

    public virtual DbSet<Subscription> Subscriptions { get; set; }

    public virtual DbSet<SystemLog> SystemLogs { get; set; }

    /// <summary>
    /// Related entities may be added to different sets before one SaveChanges call. In that case EF
    /// Core orders the inserts by the relationships configured in the model, not by the order of
    /// the Add calls.
    /// </summary>
    public virtual DbSet<SystemLog_Room> SystemLog_Rooms { get; set; }

    public virtual DbSet<SystemLog_RoomLink> SystemLog_RoomLinks { get; set; }

    public virtual DbSet<SystemLog_Student> SystemLog_Students { get; set; }

    public virtual DbSet<SystemLog_StudentLink> SystemLog_StudentLinks { get; set; }

    public virtual DbSet<SystemLog_Subject> SystemLog_Subjects { get; set; }

    public virtual DbSet<SystemLog_SubjectLink> SystemLog_SubjectLinks { get; set; }

    public virtual DbSet<SystemLog_Teacher> SystemLog_Teachers { get; set; }

    public virtual DbSet<SystemLog_TeacherLink> SystemLog_TeacherLinks { get; set; }

    public virtual DbSet<SystemLog_User> SystemLog_Users { get; set; }

    public virtual DbSet<SystemLog_UserLink> SystemLog_UserLinks { get; set; }

    public virtual DbSet<SystemQueue> SystemQueues { get; set; }

    public virtual DbSet<SystemQueueConnection> SystemQueueConnections { get; set; }

    public virtual DbSet<SystemQueueMessage> SystemQueueMessages { get; set; }

    public virtual DbSet<TDFX> TDFXes { get; set; }

    /// <summary>
    /// TDSRoom and TT_Room are separate entity types with separate sets. A change made through one
    /// is not reflected in the other unless a relationship in the model links them.
    /// </summary>
    public virtual DbSet<TDSRoom> TDSRooms { get; set; }

    public virtual DbSet<TT_Class> TT_Classes { get; set; }

    public virtual DbSet<TT_ClassLine> TT_ClassLines { get; set; }

    public virtual DbSet<TT_ClassStudent> TT_ClassStudents { get; set; }

    public virtual DbSet<TT_Course> TT_Courses { get; set; }

    public virtual DbSet<TT_CourseInstance> TT_CourseInstances { get; set; }
    public virtual DbSet<TT_CourseRoom> TT_CourseRooms { get; set; }

    public virtual DbSet<TT_CourseTeacher> TT_CourseTeachers { get; set; }

    public virtual DbSet<TT_Day> TT_Days { get; set; }

    public virtual DbSet<TT_Faculty> TT_Faculties { get; set; }

    public virtual DbSet<TT_Field> TT_Fields { get; set; }

    /// <summary>
    /// The type is TT_FieldDatum and the property is TT_FieldData. Because the convention follows
    /// the property, the default table is TT_FieldData.
    /// </summary>
    public virtual DbSet<TT_FieldDatum> TT_FieldData { get; set; }

    public virtual DbSet<TT_File> TT_Files { get; set; }

    public virtual DbSet<TT_Line> TT_Lines { get; set; }

    public virtual DbSet<TT_Meeting> TT_Meetings { get; set; }
    public virtual DbSet<TT_MeetingInstance> TT_MeetingInstances { get; set; }

    public virtual DbSet<TT_MeetingTeacher> TT_MeetingTeachers { get; set; }
    public virtual DbSet<TT_MeetingUnavailable> TT_MeetingUnavailables { get; set; }
    public virtual DbSet<TT_MultiRollClassGroup> TT_MultiRollClassGroups { get; set; }
    public virtual DbSet<TT_Period> TT_Periods { get; set; }

    public virtual DbSet<TT_RollClass> TT_RollClasses { get; set; }

    public virtual DbSet<TT_RollClassGroup> TT_RollClassGroups { get; set; }
    public virtual DbSet<TT_RollClassGroupAllocation> TT_RollClassGroupAllocations { get; set; }

    public virtual DbSet<TT_RollClassGroupMultiRollClassGroup> TT_RollClassGroupMultiRollClassGroups { get; set; }

    public virtual DbSet<TT_RollClassGroupUnavailable> TT_RollClassGroupUnavailables { get; set; }
    public virtual DbSet<TT_Room> TT_Rooms { get; set; }

    public virtual DbSet<TT_RoomUnavailable> TT_RoomUnavailables { get; set; }
    public virtual DbSet<TT_SOLink> TT_SOLinks { get; set; }
    public virtual DbSet<TT_Setting> TT_Settings { get; set; }

    public virtual DbSet<TT_Settings_Teacher> TT_Settings_Teachers { get; set; }

    public virtual DbSet<TT_Student> TT_Students { get; set; }

    public virtual DbSet<TT_Subject> TT_Subjects { get; set; }

    public virtual DbSet<TT_SubjectFaculty> TT_SubjectFaculties { get; set; }
    public virtual DbSet<TT_Teacher> TT_Teachers { get; set; }

    public virtual DbSet<TT_TeacherFaculty> TT_TeacherFaculties { get; set; }
    public virtual DbSet<TT_TeacherUnavailable> TT_TeacherUnavailables { get; set; }
    public virtual DbSet<TT_TeacherUnscheduledDuty> TT_TeacherUnscheduledDuties { get; set; }

    public virtual DbSet<TT_YardDutyArea> TT_YardDutyAreas { get; set; }
    public virtual DbSet<TT_YardDutySession> TT_YardDutySessions { get; set; }

    public virtual DbSet<TT_YearLevel> TT_YearLevels { get; set; }

    public virtual DbSet<Tasks_AlertAction> Tasks_AlertActions { get; set; }

    public virtual DbSet<Tasks_EmailAction> Tasks_EmailActions { get; set; }

    public virtual DbSet<Tasks_Execution> Tasks_Executions { get; set; }
    public virtual DbSet<Tasks_Occurrence> Tasks_Occurrences { get; set; }

    public virtual DbSet<Tasks_PublishAction> Tasks_PublishActions { get; set; }

    public virtual DbSet<Tasks_ReportAction> Tasks_ReportActions { get; set; }

    public virtual DbSet<Tasks_StatusAction> Tasks_StatusActions { get; set; }

    /// <summary>
    /// Tasks_Task entities are reached through Tasks_Tasks. Any rename to keep names consistent
    /// must keep the table mapping in mind, because the default table name comes from this
    /// property.
    /// </summary>
    public virtual DbSet<Tasks_Task> Tasks_Tasks { get; set; }

    public virtual DbSet<Teacher> Teachers { get; set; }

    public virtual DbSet<TeachingGroup> TeachingGroups { get; set; }

    public virtual DbSet<TimeTableSubject> TimeTableSubjects { get; set; }

    public virtual DbSet<TimetableCellInfo> TimetableCellInfos { get; set; }

    public virtual DbSet<TimetableInfo> TimetableInfos { get; set; }

    /// <summary>
    /// Unlike most properties here, this one has a singular name, so its default table name is
    /// TimetableStructure, exactly the same as the type name.
    /// </summary>
    public virtual DbSet<TimetableStructure> TimetableStructure { get; set; }

    /// <summary>
    /// Find on this set first checks the entities this context already tracks and only then queries
    /// the database. It can therefore return an in-memory instance whose unsaved changes differ
    /// from the stored row.
    /// </summary>
    public virtual DbSet<User> Users { get; set; }
    public virtual DbSet<UserFido2> UserFido2s { get; set; }
    public virtual DbSet<UserActivation> UserActivations { get; set; }
    public virtual DbSet<UserGroup> UserGroups { get; set; }
    public virtual DbSet<UserGroupMembership> UserGroupMemberships { get; set; }
    public virtual DbSet<UserPreference> UserPreferences { get; set; }
    public virtual DbSet<UserRecovery> UserRecoveries { get; set; }
    public virtual DbSet<UserRole> UserRoles { get; set; }
    public virtual DbSet<UserRole_App> UserRole_Apps { get; set; }
    public virtual DbSet<UserRole_Group> UserRole_Groups { get; set; }
    public virtual DbSet<UserRole_Membership> UserRole_Memberships { get; set; }
    public virtual DbSet<UserSession> UserSessions { get; set; }
    public virtual DbSet<UserSessionApplication> UserSessionApplications { get; set; }
    public virtual DbSet<UserSet> UserSets { get; set; }
    public virtual DbSet<UserSetMembership> UserSetMemberships { get; set; }
    public virtual DbSet<UserSystemAccess> UserSystemAccesses { get; set; }
    public virtual DbSet<YearLevel> YearLevels { get; set; }

    public virtual DbSet<Widget> Widgets { get; set; }

    public virtual DbSet<WidgetUrl> WidgetUrls { get; set; }

    public virtual DbSet<WidgetFile> WidgetFiles { get; set; }

    /// <summary>
    /// A DbContext is not thread-safe. Running parallel queries through these sets on the same
    /// context instance throws, so concurrent work needs a separate context instance for each task.
    /// </summary>
    public virtual DbSet<WP_Class> WP_Classes { get; set; }

    public virtual DbSet<WP_Constraint> WP_Constraints { get; set; }

    public virtual DbSet<WP_ConstraintSubject> WP_ConstraintSubjects { get; set; }

    public virtual DbSet<WP_File> WP_Files { get; set; }

    public virtual DbSet<WP_FileUser> WP_FileUsers { get; set; }

    public virtual DbSet<WP_Group> WP_Groups { get; set; }

    public virtual DbSet<WP_GroupSubject> WP_GroupSubjects { get; set; }

    public virtual DbSet<WP_Line> WP_Lines { get; set; }
    public virtual DbSet<WP_ParentConfirmation> WP_ParentConfirmations { get; set; }

    public virtual DbSet<WP_Preference> WP_Preferences { get; set; }

    public virtual DbSet<WP_Receipt> WP_Receipts { get; set; }

    public virtual DbSet<WP_RestrictedClass> WP_RestrictedClasses { get; set; }

    public virtual DbSet<WP_Rule> WP_Rules { get; set; }

    public virtual DbSet<WP_RuleChild> WP_RuleChildren { get; set; }

    public virtual DbSet<WP_RuleGroup> WP_RuleGroups { get; set; }

    public virtual DbSet<WP_RuleParent> WP_RuleParents { get; set; }

    public virtual DbSet<WP_Stream> WP_Streams { get; set; }
    public virtual DbSet<WP_StreamGroup> WP_StreamGroups { get; set; }

    public virtual DbSet<WP_Student> WP_Students { get; set; }

    public virtual DbSet<WP_Subject> WP_Subjects { get; set; }

    /// <summary>
    /// Deleting a property here does not by itself remove the entity type from the model if it is
    /// still reached through a navigation or configured in OnModelCreating. In that case the
    /// default table name falls back to the type name, for example ReportShare instead of
    /// ReportShares.
    /// </summary>
    public virtual DbSet<ReportShare> ReportShares { get; set; }
}
