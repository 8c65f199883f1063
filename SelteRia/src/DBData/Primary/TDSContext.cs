/*
 * Defines the Entity Framework Core context for the primary database. The DbContext base turns
 * each DbSet property into a queryable, change-tracked set, and the options given to the
 * constructor choose the provider and connection. Callers read and edit rows through the sets and
 * write tracked edits by calling SaveChanges on the same instance. Database procedures are reached
 * through a collection that is built on first use and bound to this context. A per-instance
 * dictionary names, for ten entity types, the properties grouped under the HTML region. Every
 * field is per instance, so no state is shared between contexts.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using SelteRia;

namespace SelteRia.DBData.Primary
{
  public partial class TDSContext : DbContext
  {
    /// <summary>
    /// The constructor does not assign this string, so it holds null after construction; connection
    /// settings passed in through the options object do not fill it.
    /// </summary>
    private string _connectionString;
    /// <summary>
    /// A bool field the constructor leaves untouched, so it reads false until something assigns it.
    /// </summary>
    private bool _noRetry;
    /// <summary>
    /// Like the flag above, starts as false because nothing in the constructor sets it.
    /// </summary>
    private bool _noLazy;

    #region StoredProcedures
    /// <summary>
    /// Built lazily: the first read finds the backing field null, creates one
    /// StoredProcedureCollection that holds this context, stores it, and returns it. Every later
    /// read returns that same object. A context that never touches the property never builds the
    /// collection.
    /// </summary>
    public StoredProcedureCollection StoredProcedures => _StoredProcedures ?? (_StoredProcedures = new StoredProcedureCollection(this));
    /// <summary>
    /// Backing field for the lazy property above. It must start as null so the first read creates
    /// the collection, and setting it back to null makes the next read build a fresh one.
    /// </summary>
    private StoredProcedureCollection _StoredProcedures = null;
    #endregion

    #region HTML
    /// <summary>
    /// Maps an entity CLR type to the names of its properties listed under the HTML region: ten
    /// types and fourteen names, with four for WP_File, two for WP_Stream and one for each other
    /// type. Lookups match the exact Type, so a subclass of a listed type finds nothing. For an
    /// unlisted type, TryGetValue returns false and the indexer throws KeyNotFoundException. Each
    /// name comes from nameof, so renaming a property either updates the string or breaks the
    /// build. The field is public, mutable and per instance, so an edit affects only this context.
    /// </summary>
    public Dictionary<Type, string[]> _htmlValidFields = new Dictionary<Type, string[]> {
      { typeof(Model.EmailServer), new[] { nameof(SelteRia.DBData.Primary.Model.EmailServer.ErrorMessage) } },
      { typeof(Model.EmailTemplate), new[] { nameof(SelteRia.DBData.Primary.Model.EmailTemplate.Body) } },
      { typeof(Model.Subject), new[] { nameof(SelteRia.DBData.Primary.Model.Subject.Description) } },
      { typeof(Model.Messaging_Message), new[] { nameof(SelteRia.DBData.Primary.Model.Messaging_Message.Content) } },
      { typeof(Model.WP_File), new[] { nameof(SelteRia.DBData.Primary.Model.WP_File.SelectionInstructions), nameof(SelteRia.DBData.Primary.Model.WP_File.AdditionalInstructions),  nameof(SelteRia.DBData.Primary.Model.WP_File.ReceiptInstructions),  nameof(SelteRia.DBData.Primary.Model.WP_File.OfflineInstructions) } },
      { typeof(Model.MaintenanceMessage), new[] { nameof(SelteRia.DBData.Primary.Model.MaintenanceMessage.Message) } },
      { typeof(Model.WP_Stream), new[] { nameof(SelteRia.DBData.Primary.Model.WP_Stream.Instructions), nameof(SelteRia.DBData.Primary.Model.WP_Stream.ReceiptInstructions) } },
      { typeof(Model.TDFX), new[] { nameof(SelteRia.DBData.Primary.Model.TDFX.StatusMessage) } },
      { typeof(Model.SOFX), new[] { nameof(SelteRia.DBData.Primary.Model.SOFX.StatusMessage) } },
      { typeof(Model.DOF), new[] { nameof(SelteRia.DBData.Primary.Model.DOF.StatusMessage) } }
    };
    #endregion HTML


    /// <summary>
    /// The generic options type means options built for a different context type are rejected at
    /// compile time. C# runs field initializers, including the HTML dictionary, before the base
    /// constructor. The DbContext base then assigns each DbSet property that has a public setter,
    /// so every set below is ready when construction ends. The empty body leaves the three private
    /// fields at their defaults.
    /// </summary>
    public TDSContext(DbContextOptions<TDSContext> options) : base(options) {        }

        #region DB Sets
    /// <summary>
    /// Each set is public, virtual and settable: the base assigns it on construction, and a
    /// subclass can override it. EF Core adds each set's entity type to the model. By convention
    /// the property name, such as Campuses, becomes the table name unless the model configures
    /// another.
    /// </summary>
    public virtual DbSet<Model.Campus> Campuses { get; set; }
    public virtual DbSet<Model.TermDates> TermDates { get; set; }
    public virtual DbSet<Model.TermDateRange> TermDateRanges { get; set; }
    public virtual DbSet<Model.Address> Addresses { get; set; }
    public virtual DbSet<Model.AdminSystemUser> AdminSystemUsers { get; set; }
    public virtual DbSet<Model.AdminUser> AdminUsers { get; set; }
    /// <summary>
    /// The Archive_ sets, running down to Archive_YearLevels, reuse names of unprefixed sets such
    /// as Class and LessonDigest. Each is still a separate entity type with its own set and its own
    /// change tracking.
    /// </summary>
    public virtual DbSet<Model.ArchiveGroup> ArchiveGroups { get; set; }
    public virtual DbSet<Model.Archive_Allocation> Archive_Allocations { get; set; }
    public virtual DbSet<Model.Archive_Class> Archive_Classes { get; set; }
    public virtual DbSet<Model.Archive_ClassGroup> Archive_ClassGroups { get; set; }
    public virtual DbSet<Model.Archive_Course> Archive_Courses { get; set; }
    public virtual DbSet<Model.Archive_Day> Archive_Days { get; set; }
    public virtual DbSet<Model.Archive_Faculty> Archive_Faculties { get; set; }
    public virtual DbSet<Model.Archive_FacultyGroup> Archive_FacultyGroups { get; set; }
    public virtual DbSet<Model.Archive_FacultyTeacher> Archive_FacultyTeachers { get; set; }
    public virtual DbSet<Model.Archive_GroupUnavailable> Archive_GroupUnavailables { get; set; }
    public virtual DbSet<Model.Archive_LessonDigest> Archive_LessonDigests { get; set; }
    public virtual DbSet<Model.Archive_MRCG> Archive_MRCGs { get; set; }
    public virtual DbSet<Model.Archive_MRCGClassGroup> Archive_MRCGClassGroups { get; set; }
    public virtual DbSet<Model.Archive_Meeting> Archive_Meetings { get; set; }
    public virtual DbSet<Model.Archive_MeetingAllocation> Archive_MeetingAllocations { get; set; }
    public virtual DbSet<Model.Archive_MeetingTeacher> Archive_MeetingTeachers { get; set; }
    public virtual DbSet<Model.Archive_MeetingUnavailable> Archive_MeetingUnavailables { get; set; }
    public virtual DbSet<Model.Archive_Period> Archive_Periods { get; set; }
    public virtual DbSet<Model.Archive_RollClass> Archive_RollClasses { get; set; }
    public virtual DbSet<Model.Archive_Room> Archive_Rooms { get; set; }
    public virtual DbSet<Model.Archive_RoomUnavailable> Archive_RoomUnavailables { get; set; }
    public virtual DbSet<Model.Archive_Student> Archive_Students { get; set; }
    public virtual DbSet<Model.Archive_StudentLesson> Archive_StudentLessons { get; set; }
    public virtual DbSet<Model.Archive_TD> Archive_TDs { get; set; }
    public virtual DbSet<Model.Archive_Teacher> Archive_Teachers { get; set; }
    public virtual DbSet<Model.Archive_TeacherUnavailable> Archive_TeacherUnavailables { get; set; }
    public virtual DbSet<Model.Archive_TeacherYardDutyUnavailable> Archive_TeacherYardDutyUnavailables { get; set; }
    public virtual DbSet<Model.Archive_Timeframe> Archive_Timeframes { get; set; }
    public virtual DbSet<Model.Archive_Timetable> Archive_Timetables { get; set; }
    public virtual DbSet<Model.Archive_TimetableEdit> Archive_TimetableEdits { get; set; }
    public virtual DbSet<Model.Archive_UnscheduledDuty> Archive_UnscheduledDuties { get; set; }
    public virtual DbSet<Model.Archive_YardDuty> Archive_YardDuties { get; set; }
    public virtual DbSet<Model.Archive_YardDutyArea> Archive_YardDutyAreas { get; set; }
    public virtual DbSet<Model.Archive_YardDutyAreaUnavailable> Archive_YardDutyAreaUnavailables { get; set; }
    public virtual DbSet<Model.Archive_YardDutySession> Archive_YardDutySessions { get; set; }
    public virtual DbSet<Model.Archive_YearLevel> Archive_YearLevels { get; set; }
    /// <summary>
    /// An underscore in an entity name carries into the set name, so the conventional table name
    /// keeps the prefix, for example Authentication_AccessLogs.
    /// </summary>
    public virtual DbSet<Model.Authentication_AccessLog> Authentication_AccessLogs { get; set; }
    public virtual DbSet<Model.Authentication_SchoolSecondFactor> Authentication_SchoolSecondFactors { get; set; }
    public virtual DbSet<Model.Authentication_UserSecondFactor> Authentication_UserSecondFactors { get; set; }
    public virtual DbSet<Model.Blacklist> Blacklists { get; set; }
    public virtual DbSet<Model.Class> Classes { get; set; }
    /// <summary>
    /// The CM_ sets sit beside the unprefixed Classes set. A CM_Class is a distinct type, so it is
    /// added, queried and saved only through CM_Classes.
    /// </summary>
    public virtual DbSet<Model.CM_Class> CM_Classes { get; set; }
    public virtual DbSet<Model.CM_ClassStudent> CM_ClassStudents { get; set; }
    public virtual DbSet<Model.CM_CourseChange> CM_CourseChanges { get; set; }
    public virtual DbSet<Model.CM_Day> CM_Days { get; set; }
    public virtual DbSet<Model.CM_File> CM_Files { get; set; }
    public virtual DbSet<Model.CM_FileWPFile> CM_FileWPFiles { get; set; }
    public virtual DbSet<Model.CM_Lesson> CM_Lessons { get; set; }
    public virtual DbSet<Model.CM_Period> CM_Periods { get; set; }
    public virtual DbSet<Model.CM_Room> CM_Rooms { get; set; }
    public virtual DbSet<Model.CM_Teacher> CM_Teachers { get; set; }
    public virtual DbSet<Model.CM_Composite> CM_Composites { get; set; }
    public virtual DbSet<Model.ClientSystem> ClientSystems { get; set; }
    public virtual DbSet<Model.ClientSystemVersion> ClientSystemVersions { get; set; }
    public virtual DbSet<Model.ConsumerSession> ConsumerSessions { get; set; }
    public virtual DbSet<Model.Contact> Contacts { get; set; }
    public virtual DbSet<Model.Country> Countries { get; set; }
    public virtual DbSet<Model.Dashboard> Dashboards { get; set; }
    /// <summary>
    /// DOF is one of the keys in the HTML dictionary, with StatusMessage as its only listed
    /// property. The DO_ sets after it, down to DO_YardDutyCancellations, are distinct entity
    /// types.
    /// </summary>
    public virtual DbSet<Model.DOF> DOFs { get; set; }
    public virtual DbSet<Model.DO_BulletinMessage> DO_BulletinMessages { get; set; }
    public virtual DbSet<Model.DO_Calendar> DO_Calendars { get; set; }
    public virtual DbSet<Model.DO_CalendarActivity> DO_CalendarActivities { get; set; }
    public virtual DbSet<Model.DO_CalendarActivityDay> DO_CalendarActivityDays { get; set; }
    public virtual DbSet<Model.DO_CalendarActivityRollClass> DO_CalendarActivityRollClasses { get; set; }
    public virtual DbSet<Model.DO_CalendarActivityRoom> DO_CalendarActivityRooms { get; set; }
    public virtual DbSet<Model.DO_CalendarActivityStudent> DO_CalendarActivityStudents { get; set; }
    public virtual DbSet<Model.DO_CalendarActivityTeacher> DO_CalendarActivityTeachers { get; set; }
    public virtual DbSet<Model.DO_CalendarActivityTeacherRoomLink> DO_CalendarActivityTeacherRoomLinks { get; set; }
    public virtual DbSet<Model.DO_CalendarActivityTimeframe> DO_CalendarActivityTimeframes { get; set; }
    public virtual DbSet<Model.DO_CalendarDay> DO_CalendarDays { get; set; }
    public virtual DbSet<Model.DO_CalendarDayEdit> DO_CalendarDayEdits { get; set; }
    /// <summary>
    /// This set name takes a plain "s" plural, and by convention that exact spelling is what the
    /// table mapping uses.
    /// </summary>
    public virtual DbSet<Model.DO_CalendarPublished> DO_CalendarPublisheds { get; set; }
    public virtual DbSet<Model.DO_CancellationReason> DO_CancellationReasons { get; set; }
    public virtual DbSet<Model.DO_DOSetting> DO_DOSettings { get; set; }
    public virtual DbSet<Model.DO_DateDigest> DO_DateDigests { get; set; }
    public virtual DbSet<Model.DO_EmergencyTeacher> DO_EmergencyTeachers { get; set; }
    public virtual DbSet<Model.DO_EmergencyTeacherAvailability> DO_EmergencyTeacherAvailabilities { get; set; }
    public virtual DbSet<Model.DO_LessonCancellation> DO_LessonCancellations { get; set; }
    public virtual DbSet<Model.DO_LessonDigestOverlay> DO_LessonDigestOverlays { get; set; }
    public virtual DbSet<Model.DO_LoadAdjustment> DO_LoadAdjustments { get; set; }
    public virtual DbSet<Model.DO_ReminderMessage> DO_ReminderMessages { get; set; }
    public virtual DbSet<Model.DO_RoomAvailability> DO_RoomAvailabilities { get; set; }
    public virtual DbSet<Model.DO_RoomAvailabilityReason> DO_RoomAvailabilityReasons { get; set; }
    public virtual DbSet<Model.DO_RoomExtension> DO_RoomExtensions { get; set; }
    public virtual DbSet<Model.DO_RoomReplacement> DO_RoomReplacements { get; set; }
    public virtual DbSet<Model.DO_StudentAttendanceChange> DO_StudentAttendanceChanges { get; set; }
    public virtual DbSet<Model.DO_TeacherAbsence> DO_TeacherAbsences { get; set; }
    public virtual DbSet<Model.DO_TeacherAbsenceReason> DO_TeacherAbsenceReasons { get; set; }
    public virtual DbSet<Model.DO_TeacherCache> DO_TeacherCaches { get; set; }
    public virtual DbSet<Model.DO_TeacherDetail> DO_TeacherDetails { get; set; }
    public virtual DbSet<Model.DO_TeacherReplacement> DO_TeacherReplacements { get; set; }
    public virtual DbSet<Model.DO_TeacherReplacementOffer> DO_TeacherReplacementOffers { get; set; }
    public virtual DbSet<Model.DO_TeacherUncounted> DO_TeacherUncounteds { get; set; }
    public virtual DbSet<Model.DO_UnsupervisedClass> DO_UnsupervisedClasses { get; set; }
    public virtual DbSet<Model.DO_YardDutyCancellation> DO_YardDutyCancellations { get; set; }
    public virtual DbSet<Model.DigestSession> DigestSessions { get; set; }
    public virtual DbSet<Model.EXPORT_Bundle> EXPORT_Bundles { get; set; }
    public virtual DbSet<Model.EXPORT_BundleFile> EXPORT_BundleFiles { get; set; }
    public virtual DbSet<Model.EXPORT_File> EXPORT_Files { get; set; }
    public virtual DbSet<Model.EmailAddress> EmailAddresses { get; set; }
    /// <summary>
    /// EmailServer and EmailTemplate are keys in the HTML dictionary. Their listed properties are
    /// ErrorMessage and Body respectively.
    /// </summary>
    public virtual DbSet<Model.EmailServer> EmailServers { get; set; }
    public virtual DbSet<Model.EmailTemplate> EmailTemplates { get; set; }
    public virtual DbSet<Model.EmailTemplateAttachment> EmailTemplateAttachments { get; set; }
    public virtual DbSet<Model.ErrorLog> ErrorLogs { get; set; }
    public virtual DbSet<Model.Faculty> Faculties { get; set; }
    public virtual DbSet<Model.FileLock> FileLocks { get; set; }
    public virtual DbSet<Model.Folder> Folders { get; set; }
    /// <summary>
    /// The five LISS sets use the LISS prefix without an underscore, so their conventional table
    /// names have none either.
    /// </summary>
    public virtual DbSet<Model.LISSConfig> LISSConfigs { get; set; }
    public virtual DbSet<Model.LISSConsumption> LISSConsumptions { get; set; }
    public virtual DbSet<Model.LISSConsumptionsConfig> LISSConsumptionsConfigs { get; set; }
    public virtual DbSet<Model.LISSErrorLog> LISSErrorLogs { get; set; }
    public virtual DbSet<Model.LISSResolutionRule> LISSResolutionRules { get; set; }
    public virtual DbSet<Model.MaintenanceMessage> MaintenanceMessages { get; set; }
    public virtual DbSet<Model.MergeField> MergeFields { get; set; }
    /// <summary>
    /// Link-style names such as Messaging_Message_Attachment and Messaging_Recipient_Distribution
    /// are entity types in their own right. Each one is tracked and saved through its own set.
    /// </summary>
    public virtual DbSet<Model.Messaging_Attachment> Messaging_Attachments { get; set; }
    /// <summary>
    /// Messaging_Message is listed in the HTML dictionary with Content as its only property.
    /// </summary>
    public virtual DbSet<Model.Messaging_Message> Messaging_Messages { get; set; }
    public virtual DbSet<Model.Messaging_Message_Attachment> Messaging_Message_Attachments { get; set; }
    public virtual DbSet<Model.Messaging_Message_Distribution> Messaging_Message_Distributions { get; set; }
    public virtual DbSet<Model.Messaging_Notification> Messaging_Notifications { get; set; }
    public virtual DbSet<Model.Messaging_Notification_Message> Messaging_Notification_Messages { get; set; }
    public virtual DbSet<Model.Messaging_Recipient> Messaging_Recipients { get; set; }
    public virtual DbSet<Model.Messaging_Recipient_Attachment> Messaging_Recipient_Attachments { get; set; }
    public virtual DbSet<Model.Messaging_Recipient_Distribution> Messaging_Recipient_Distributions { get; set; }
    public virtual DbSet<Model.Messaging_Unsubscription> Messaging_Unsubscriptions { get; set; }
    public virtual DbSet<Model.Messaging_PushTarget> Messaging_PushTargets { get; set; }
    public virtual DbSet<Model.NVP> NVPs { get; set; }
    public virtual DbSet<Model.NVPAccessLevel> NVPAccessLevels { get; set; }
    public virtual DbSet<Model.Number> Numbers { get; set; }
    /// <summary>
    /// OrganisationPeople and People use irregular plurals. Code that names these sets, or relies
    /// on their conventional table names, must use these spellings.
    /// </summary>
    public virtual DbSet<Model.OrganisationPerson> OrganisationPeople { get; set; }
    public virtual DbSet<Model.OrganisationUnit> OrganisationUnits { get; set; }
    public virtual DbSet<Model.PasswordHistory> PasswordHistories { get; set; }
    public virtual DbSet<Model.PendingUserPassword> PendingUserPasswords { get; set; }
    public virtual DbSet<Model.Person> People { get; set; }
    public virtual DbSet<Model.PersonAddress> PersonAddresses { get; set; }
    public virtual DbSet<Model.PersonEmailAddress> PersonEmailAddresses { get; set; }
    public virtual DbSet<Model.PersonNumber> PersonNumbers { get; set; }
    public virtual DbSet<Model.ProductSubscription> ProductSubscriptions { get; set; }
    /// <summary>
    /// The Published sets come in pairs, a Source and a SourceFolder, for each of DOF, SOFX and
    /// TDFX, and each is its own entity type.
    /// </summary>
    public virtual DbSet<Model.PublishedDOFSource> PublishedDOFSources { get; set; }
    public virtual DbSet<Model.PublishedDOFSourceFolder> PublishedDOFSourceFolders { get; set; }
    public virtual DbSet<Model.PublishedSOFXSource> PublishedSOFXSources { get; set; }
    public virtual DbSet<Model.PublishedSOFXSourceFolder> PublishedSOFXSourceFolders { get; set; }
    public virtual DbSet<Model.PublishedTDFXSource> PublishedTDFXSources { get; set; }
    public virtual DbSet<Model.PublishedTDFXSourceFolder> PublishedTDFXSourceFolders { get; set; }
    /// <summary>
    /// Queries is followed by five Query-prefixed sets. Each is a separate entity type with its own
    /// set.
    /// </summary>
    public virtual DbSet<Model.Query> Queries { get; set; }
    public virtual DbSet<Model.QueryField> QueryFields { get; set; }
    public virtual DbSet<Model.QueryFilter> QueryFilters { get; set; }
    public virtual DbSet<Model.QueryFilterItem> QueryFilterItems { get; set; }
    public virtual DbSet<Model.QueryGroupField> QueryGroupFields { get; set; }
    public virtual DbSet<Model.QueryItem> QueryItems { get; set; }
    public virtual DbSet<Model.RateLimiting> RateLimitings { get; set; }
    /// <summary>
    /// The Recycled sets list a SourceFolder type for DOF, SOFX and TDFX, plus a Folder variant
    /// that has no Published counterpart in this class.
    /// </summary>
    public virtual DbSet<Model.RecycledDOFSourceFolder> RecycledDOFSourceFolders { get; set; }
    public virtual DbSet<Model.RecycledFolderSourceFolder> RecycledFolderSourceFolders { get; set; }
    public virtual DbSet<Model.RecycledSOFXSourceFolder> RecycledSOFXSourceFolders { get; set; }
    public virtual DbSet<Model.RecycledTDFXSourceFolder> RecycledTDFXSourceFolders { get; set; }
    public virtual DbSet<Model.RegisteredApplication> RegisteredApplications { get; set; }
    /// <summary>
    /// Declared after the alphabetical run, but its place in the list does not change how EF Core
    /// maps it. It is a distinct type from Archive_LessonDigest and DO_LessonDigestOverlay.
    /// </summary>
    public virtual DbSet<Model.LessonDigest> LessonDigests { get; set; }
    #endregion

  }
}
