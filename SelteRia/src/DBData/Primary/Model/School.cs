/*
 * Maps one row of the School table as an Entity Framework Core entity. Scalar columns describe the
 * school, and navigation properties tie it to the User referenced by RecycledBy, to two
 * single-reference records and to many child collections. Each InverseProperty names the
 * navigation on the other type that points back here, so EF Core treats both ends as one
 * relationship and keeps them in step when either side is loaded or changed. The attributes on the
 * partial class declare a unique index on Key and plain indexes on AuthenticationDomain and
 * RecycledBy.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.DBData.Primary.Model;

[Table("School")]
[Index("Key", Name = "AK_School_Key", IsUnique = true)]
[Index("AuthenticationDomain")]
[Index("RecycledBy", Name = "IX_School_RecycledBy")]
public partial class School
{
    /// <summary>
    /// Gives most collection navigations an empty HashSet, so children can be added to a new
    /// School, or its collections counted and enumerated, without null checks. EF Core fills these
    /// same sets when children are loaded. YearLevels, Areas, SchoolAttributes, SchoolSubjects and
    /// EXPORT_Files are not set here, so they stay null on a new instance until something assigns
    /// them.
    /// </summary>
    public School()
    {
        Campuses = new HashSet<Campus>();
        ArchiveGroups = new HashSet<ArchiveGroup>();
        Archive_TDs = new HashSet<Archive_TD>();
        Authentication_SchoolSecondFactors = new HashSet<Authentication_SchoolSecondFactor>();
        CM_CourseChanges = new HashSet<CM_CourseChange>();
        CM_Files = new HashSet<CM_File>();
        CM_Composites = new HashSet<CM_Composite>();
        Dashboards = new HashSet<Dashboard>();
        DOFs = new HashSet<DOF>();
        DO_Calendars = new HashSet<DO_Calendar>();
        DO_CancellationReasons = new HashSet<DO_CancellationReason>();
        DO_DOSettings = new HashSet<DO_DOSetting>();
        DO_EmergencyTeachers = new HashSet<DO_EmergencyTeacher>();
        DO_ReminderMessages = new HashSet<DO_ReminderMessage>();
        DO_RoomAvailabilityReasons = new HashSet<DO_RoomAvailabilityReason>();
        DO_TeacherDetails = new HashSet<DO_TeacherDetail>();
        EmailServers = new HashSet<EmailServer>();
        EmailTemplates = new HashSet<EmailTemplate>();
        Faculties = new HashSet<Faculty>();
        FileLocks = new HashSet<FileLock>();
        Folders = new HashSet<Folder>();
        LISSConsumptions = new HashSet<LISSConsumption>();
        OrganisationUnits = new HashSet<OrganisationUnit>();
        ProductSubscriptions = new HashSet<ProductSubscription>();
        Rooms = new HashSet<Room>();
        SAMLIdentityProviders = new HashSet<SAMLIdentityProvider>();
        SIFConsumptions = new HashSet<SIFConsumption>();
        SOFXes = new HashSet<SOFX>();
        SO_Files = new HashSet<SO_File>();
        ST_Files = new HashSet<ST_File>();
        SchoolAddresses = new HashSet<SchoolAddress>();
        SchoolContacts = new HashSet<SchoolContact>();
        SchoolEmailAddresses = new HashSet<SchoolEmailAddress>();
        SchoolNumbers = new HashSet<SchoolNumber>();
        SchoolPeople = new HashSet<SchoolPerson>();
        SchoolResources = new HashSet<SchoolResource>();
        SchoolFaculties = new HashSet<SchoolFaculty>();
        SchoolYearLevels = new HashSet<SchoolYearLevel>();
        SchoolStudents = new HashSet<SchoolStudent>();
        SchoolTeachers = new HashSet<SchoolTeacher>();
        SchoolRooms = new HashSet<SchoolRoom>();
        SchoolAreas = new HashSet<SchoolArea>();
        Subjects = new HashSet<Subject>();
        Subscriptions = new HashSet<Subscription>();
        SystemLogs = new HashSet<SystemLog>();
        TDFXes = new HashSet<TDFX>();
        TDSRooms = new HashSet<TDSRoom>();
        TT_Files = new HashSet<TT_File>();
        Tasks_Tasks = new HashSet<Tasks_Task>();
        UserSessions = new HashSet<UserSession>();
        UserSets = new HashSet<UserSet>();
        WP_Files = new HashSet<WP_File>();
        ReportShares = new HashSet<ReportShare>();
    }

    /// <summary>
    /// With DatabaseGeneratedOption.None the database does not assign this key, so the caller must
    /// set a unique ID before inserting. A value left at 0 is sent as it is, so a second such
    /// insert collides on the key.
    /// </summary>
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    public int ID { get; set; }

    /// <summary>
    /// Required makes the column non-nullable, and StringLength sets the column size to 500
    /// characters. DisplayName below is a separate column with the same limits.
    /// </summary>
    [Required]
    [StringLength(500)]
    public string Name { get; set; }

    [Required]
    [StringLength(500)]
    public string DisplayName { get; set; }

    public int ExpiryMonth { get; set; }

    public bool Status { get; set; }

    /// <summary>
    /// Raw bytes, nullable. Loading a School reads the whole array along with the other scalar
    /// columns unless the query projects it away.
    /// </summary>
    public byte[] LogoFile { get; set; }

    /// <summary>
    /// This column backs the unique index AK_School_Key, so no two schools may store the same Key.
    /// Unlike Name it is not Required, so it may be null.
    /// </summary>
    [StringLength(255)]
    public string Key { get; set; }

    /// <summary>
    /// Required, so a School with a null Timezone cannot be inserted. The string is stored as
    /// given, up to 255 characters.
    /// </summary>
    [Required]
    [StringLength(255)]
    public string Timezone { get; set; }

    public int AuthenticationMode { get; set; }

    /// <summary>
    /// The index on this column is not unique, so several schools may share a domain, and a lookup
    /// by domain can return more than one row.
    /// </summary>
    [StringLength(255)]
    public string AuthenticationDomain { get; set; }

    public bool AutoAccountCreation { get; set; }

    /// <summary>
    /// RecycledOn and RecycledBy are independent nullable columns, so nothing in this class keeps
    /// them set or cleared together. RecycledOn uses the datetime store type.
    /// </summary>
    [Column(TypeName = "datetime")]
    public DateTime? RecycledOn { get; set; }

    /// <summary>
    /// Foreign key to User through RecycledByNavigation, indexed as IX_School_RecycledBy. Null
    /// means no User is linked.
    /// </summary>
    public int? RecycledBy { get; set; }

    /// <summary>
    /// Paired with the Schools collection on User, so that collection holds the schools whose
    /// RecycledBy points at that user.
    /// </summary>
    [InverseProperty("Schools")]
    [ForeignKey("RecycledBy")]
    public virtual User RecycledByNavigation { get; set; }

    [InverseProperty("School")]
    public virtual DO_CalendarPublished DO_CalendarPublished { get; set; }

    /// <summary>
    /// One-to-one: SchoolInfo uses SchoolId as both its key and its foreign key to this school, so
    /// a school has at most one SchoolInfo row. This property is null when none exists or none was
    /// loaded.
    /// </summary>
    [InverseProperty("School")]
    public virtual SchoolInfo SchoolInfo { get; set; }

    /// <summary>
    /// In each collection below, the foreign key lives on the child type, and InverseProperty names
    /// that child's School navigation so EF Core maps the two as one relationship.
    /// </summary>
    [InverseProperty("School")]
    public virtual ICollection<Campus> Campuses { get; set; }

    /// <summary>
    /// The constructor does not create this collection, so it is null on a new School and must be
    /// assigned before items are added.
    /// </summary>
    [InverseProperty("School")]
    public virtual ICollection<YearLevel> YearLevels { get; set; }

    [InverseProperty("School")]
    public virtual ICollection<Dashboard> Dashboards { get; set; }

    [InverseProperty("School")]
    public virtual ICollection<ArchiveGroup> ArchiveGroups { get; set; }

    [InverseProperty("School")]
    public virtual ICollection<Archive_TD> Archive_TDs { get; set; }

    [InverseProperty("School")]
    public virtual ICollection<Authentication_SchoolSecondFactor> Authentication_SchoolSecondFactors { get; set; }

    [InverseProperty("School")]
    public virtual ICollection<CM_CourseChange> CM_CourseChanges { get; set; }

    [InverseProperty("School")]
    public virtual ICollection<CM_File> CM_Files { get; set; }

    [InverseProperty("School")]
    public virtual ICollection<CM_Composite> CM_Composites { get; set; }

    [InverseProperty("School")]
    public virtual ICollection<DOF> DOFs { get; set; }

    [InverseProperty("School")]
    public virtual ICollection<DO_Calendar> DO_Calendars { get; set; }

    [InverseProperty("School")]
    public virtual ICollection<DO_CancellationReason> DO_CancellationReasons { get; set; }

    [InverseProperty("School")]
    public virtual ICollection<DO_DOSetting> DO_DOSettings { get; set; }

    [InverseProperty("School")]
    public virtual ICollection<DO_EmergencyTeacher> DO_EmergencyTeachers { get; set; }

    [InverseProperty("School")]
    public virtual ICollection<DO_ReminderMessage> DO_ReminderMessages { get; set; }

    [InverseProperty("School")]
    public virtual ICollection<DO_RoomAvailabilityReason> DO_RoomAvailabilityReasons { get; set; }

    [InverseProperty("School")]
    public virtual ICollection<DO_TeacherDetail> DO_TeacherDetails { get; set; }

    [InverseProperty("School")]
    public virtual ICollection<EmailServer> EmailServers { get; set; }

    [InverseProperty("School")]
    public virtual ICollection<EmailTemplate> EmailTemplates { get; set; }

    [InverseProperty("School")]
    public virtual ICollection<Faculty> Faculties { get; set; }

    [InverseProperty("School")]
    public virtual ICollection<FileLock> FileLocks { get; set; }

    [InverseProperty("School")]
    public virtual ICollection<Folder> Folders { get; set; }

    [InverseProperty("School")]
    public virtual ICollection<LISSConsumption> LISSConsumptions { get; set; }

    [InverseProperty("School")]
    public virtual ICollection<OrganisationUnit> OrganisationUnits { get; set; }

    [InverseProperty("School")]
    public virtual ICollection<ProductSubscription> ProductSubscriptions { get; set; }

    [InverseProperty("School")]
    public virtual ICollection<Room> Rooms { get; set; }

    /// <summary>
    /// Also left null by the constructor.
    /// </summary>
    [InverseProperty("School")]
    public virtual ICollection<Area> Areas { get; set; }

    [InverseProperty("School")]
    public virtual ICollection<SAMLIdentityProvider> SAMLIdentityProviders { get; set; }

    [InverseProperty("School")]
    public virtual ICollection<SIFConsumption> SIFConsumptions { get; set; }

    [InverseProperty("School")]
    public virtual ICollection<SOFX> SOFXes { get; set; }

    [InverseProperty("School")]
    public virtual ICollection<SO_File> SO_Files { get; set; }

    [InverseProperty("School")]
    public virtual ICollection<ST_File> ST_Files { get; set; }

    /// <summary>
    /// Rows of the SchoolAddress link type. Each row has its own RecycledOn and RecycledBy,
    /// separate from this school's.
    /// </summary>
    [InverseProperty("School")]
    public virtual ICollection<SchoolAddress> SchoolAddresses { get; set; }

    /// <summary>
    /// Left null by the constructor. Rows are identified by SchoolID together with Name, so a
    /// school holds at most one attribute per Name.
    /// </summary>
    [InverseProperty("School")]
    public virtual ICollection<SchoolAttribute> SchoolAttributes { get; set; }

    [InverseProperty("School")]
    public virtual ICollection<SchoolContact> SchoolContacts { get; set; }

    [InverseProperty("School")]
    public virtual ICollection<SchoolEmailAddress> SchoolEmailAddresses { get; set; }

    [InverseProperty("School")]
    public virtual ICollection<SchoolNumber> SchoolNumbers { get; set; }

    [InverseProperty("School")]
    public virtual ICollection<SchoolPerson> SchoolPeople { get; set; }

    [InverseProperty("School")]
    public virtual ICollection<SchoolResource> SchoolResources { get; set; }

    [InverseProperty("School")]
    public virtual ICollection<SchoolFaculty> SchoolFaculties { get; set; }

    [InverseProperty("School")]
    public virtual ICollection<SchoolYearLevel> SchoolYearLevels { get; set; }

    [InverseProperty("School")]
    public virtual ICollection<SchoolStudent> SchoolStudents { get; set; }

    [InverseProperty("School")]
    public virtual ICollection<SchoolTeacher> SchoolTeachers { get; set; }

    /// <summary>
    /// Left null by the constructor as well.
    /// </summary>
    [InverseProperty("School")]
    public virtual ICollection<SchoolSubject> SchoolSubjects { get; set; }

    [InverseProperty("School")]
    public virtual ICollection<SchoolRoom> SchoolRooms { get; set; }

    [InverseProperty("School")]
    public virtual ICollection<SchoolArea> SchoolAreas { get; set; }

    [InverseProperty("School")]
    public virtual ICollection<Subject> Subjects { get; set; }

    [InverseProperty("School")]
    public virtual ICollection<Subscription> Subscriptions { get; set; }

    [InverseProperty("School")]
    public virtual ICollection<SystemLog> SystemLogs { get; set; }

    [InverseProperty("School")]
    public virtual ICollection<TDFX> TDFXes { get; set; }

    [InverseProperty("School")]
    public virtual ICollection<TDSRoom> TDSRooms { get; set; }

    [InverseProperty("School")]
    public virtual ICollection<TT_File> TT_Files { get; set; }

    [InverseProperty("School")]
    public virtual ICollection<Tasks_Task> Tasks_Tasks { get; set; }

    [InverseProperty("School")]
    public virtual ICollection<UserSession> UserSessions { get; set; }

    [InverseProperty("School")]
    public virtual ICollection<UserSet> UserSets { get; set; }

    [InverseProperty("School")]
    public virtual ICollection<WP_File> WP_Files { get; set; }

    /// <summary>
    /// Unlike the others, this collection pairs with a navigation named SchoolNavigation on
    /// EXPORT_File. The constructor also leaves it null.
    /// </summary>
    [InverseProperty("SchoolNavigation")]
    public virtual ICollection<EXPORT_File> EXPORT_Files { get; set; }

    [InverseProperty("School")]
    public virtual ICollection<ReportShare> ReportShares { get; set; }
}
