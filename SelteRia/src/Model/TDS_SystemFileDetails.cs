/*
 * Turns folders, student options files, timetable files, daily organiser files and archived
 * timetables into one flat serializable record. Every record has the same shape whatever its
 * source. Each source entity has two ways in: a constructor that copies from an object already in
 * memory, and a static expression property that builds the same record inside a LINQ `Select`.
 * FileType records which source produced the record. Fields that a source has no data for are set
 * to zero, an empty string or Unknown. Stored times are tagged as UTC as they are copied.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using SelteRia.DBData.Primary.Model;
using static SelteRia.DBData.Primary.Model.TDFX;
using static SelteRia.DBData.Primary.Model.SOFX;

namespace SelteRia.Model
{
    /// <summary>
    /// `DataContractSerializer` is opt-in, so only members marked `[DataMember]` below are written
    /// or read.
    /// </summary>
    [DataContract]
    public class TDS_SystemFileDetails
    {
        [DataMember] public int SchoolId { get; set; }
        /// <summary>
        /// ID and FileId get the same value in every constructor and projection here. For archive
        /// records both hold the archive's own ID, not the linked timetable file's ID.
        /// </summary>
        [DataMember] public int ID { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public int FileId { get; set; }
        /// <summary>
        /// For files this is the containing folder's ID. For folders it is the parent folder's ID,
        /// or 0 when there is no parent. The Archive_TD constructor leaves it at 0.
        /// </summary>
        [DataMember] public int FolderId { get; set; }
        [DataMember] public string FileName { get; set; }
        [DataMember] public bool Published { get; set; }
        [DataMember] public bool Archived { get; set; }
        [DataMember] public bool Recycled { get; set; }
        /// <summary>
        /// Only the four `WithoutData...Load` projections fill this. None of the constructors set
        /// it, so records built from a loaded entity have null here.
        /// </summary>
        [DataMember] public Guid? StorageToken { get; set; }
        [DataMember] public DateTime? PublishDate { get; set; }
        [DataMember] public DateTime EditedOn { get; set; }
        /// <summary>
        /// Status and Version are cast straight from stored integers. A stored number with no
        /// matching member is kept as an unnamed enum value rather than rejected.
        /// </summary>
        [DataMember] public Stateful.CurrentStatus Status { get; set; }
        [DataMember] public FileVersion Version { get; set; }
        [DataMember] public string Message { get; set; }
        /// <summary>
        /// These counts are non-zero only for folders, where they count direct child folders and
        /// each kind of child file. ChildArchiveCount is not assigned anywhere in this class, so it
        /// stays 0.
        /// </summary>
        [DataMember] public int ChildFolderCount { get; set; }
        [DataMember] public int ChildSOFCount { get; set; }
        [DataMember] public int ChildTDFCount { get; set; }
        [DataMember] public int ChildDOFCount { get; set; }
        [DataMember] public int ChildArchiveCount { get; set; }

        /// <summary>
        /// Every constructor and projection here sets these three totals to 0.
        /// </summary>
        [DataMember] public int StudentTotalField { get; set; }
        [DataMember] public int SubjectTotalField { get; set; }
        [DataMember] public int ClassTotalField { get; set; }
        /// <summary>
        /// Only the SOFX constructor derives a real value for this. Everything else sets it to 0.
        /// </summary>
        [DataMember] public int TimetableFileId { get; set; }

        /// <summary>
        /// Constructors always create this list, and only the DOF constructor can fill it. The
        /// expression projections never assign it, so records from them carry null.
        /// </summary>
        [DataMember] public List<string> LinkedFiles { get; set; }

        /// <summary>
        /// With a `protected internal` setter, only code in this assembly or in derived types can
        /// assign the kind. Outside consumers can only read it.
        /// </summary>
        [DataMember] public SystemFileType FileType { get; protected internal set; }

        [DataMember] public SystemFileType ParentFileType { get; protected internal set; }

        /// <summary>
        /// Internal setters limit writes to this assembly, which in this class means the
        /// constructors and projections.
        /// </summary>
        [DataMember] public int? RecycledBy { get; internal set; }

        [DataMember] public DateTime? RecycledOn { get; internal set; }

        [DataMember] public string FileHash { get; internal set; }

        /// <summary>
        /// `StringEnumConverter` makes Json.NET write member names such as "TimetableFile" instead
        /// of numbers, and accept those names when reading.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public enum SystemFileType
        {
            Unknown,
            TimetableFile,
            StudentOptionsFile,
            Folder,
            DailyOrganiserFile,
            ArchiveFolder,
            ArchiveFile
        }

        [JsonConverter(typeof(StringEnumConverter))]
        public enum FileVersion
        {
            /// <summary>
            /// Numbering starts at 1, so `default(FileVersion)`, which is 0, matches no member. A
            /// stored value of 2 casts to V9.
            /// </summary>
            V8 = 1,
            V9 = 2,
            V10 = 3
        }

        /// <summary>
        /// Leaves every property at its default, including a null LinkedFiles. The expression
        /// projections use this constructor together with an object initializer.
        /// </summary>
        public TDS_SystemFileDetails()
        {
        }

        /// <summary>
        /// Chains to the two-argument form with no publish date.
        /// </summary>
        public TDS_SystemFileDetails(SOFX sofx) : this(sofx, null)
        {
        }

        /// <summary>
        /// Reads `sofx.Folder` and `sofx.SO_Files` directly, so both must already be loaded. A null
        /// Folder throws.
        /// </summary>
        public TDS_SystemFileDetails(SOFX sofx, DateTime? publishDate)
        {
            LinkedFiles = new List<string>();
            SchoolId = sofx.SchoolID;
            ID = sofx.ID;
            Name = sofx.DisplayName;
            FileId = sofx.ID;
            FileName = sofx.DisplayName;
            // `SpecifyKind` only relabels the time as UTC and does not shift its ticks. A value
            // read as 09:00 stays 09:00 but now serializes as UTC.
            EditedOn = DateTime.SpecifyKind(sofx.EditedOn, DateTimeKind.Utc);
            RecycledBy = sofx.RecycledBy;
            // A null recycle time stays null. Otherwise it gets the same UTC relabelling as
            // EditedOn.
            RecycledOn = sofx.RecycledOn == null ? sofx.RecycledOn : DateTime.SpecifyKind(sofx.RecycledOn.Value, DateTimeKind.Utc);
            Published = sofx.Folder.Published;
            // `ToUniversalTime` does shift the value: a Local or Unspecified time is converted
            // from the machine's zone, and a Utc time is left as is. The other constructors store
            // `publishDate` as given.
            PublishDate = publishDate?.ToUniversalTime();
            ChildFolderCount = 0;
            ChildSOFCount = 0;
            ChildTDFCount = 0;
            ChildDOFCount = 0;
            // Walks from the first options sub-file, to its first timetable link, to that link's
            // timetable file, and takes its TDFID. If there is no sub-file, no link or no
            // timetable file, the result is 0.
            TimetableFileId = sofx.SO_Files.FirstOrDefault()?.TT_SOLinks.FirstOrDefault()?.TT_File?.TDFID ?? 0;
            FolderId = sofx.FolderID;
            FileType = SystemFileType.StudentOptionsFile;
            // Student options files are the only records here whose parent kind is TimetableFile.
            // All others use Unknown.
            ParentFileType = SystemFileType.TimetableFile;
            Status = (Stateful.CurrentStatus)sofx.Status;
            Version = (FileVersion) sofx.Version;
            // A null status message becomes an empty string, so consumers never see null here.
            Message = sofx.StatusMessage ?? string.Empty;
            StudentTotalField = 0;
            SubjectTotalField = 0;
            ClassTotalField = 0;
            FileHash = sofx.FileHash;
        }


        /// <summary>
        /// Chains to the two-argument form with no publish date.
        /// </summary>
        public TDS_SystemFileDetails(TDFX tdfx) : this(tdfx, null)
        {
        }

        public TDS_SystemFileDetails(TDFX tdfx, DateTime? publishDate)
        {
            LinkedFiles = new List<string>();
            SchoolId = tdfx.SchoolID;
            ID = tdfx.ID;
            Name = tdfx.DisplayName;
            FileId = tdfx.ID;
            FileName = tdfx.DisplayName;
            EditedOn = DateTime.SpecifyKind(tdfx.EditedOn, DateTimeKind.Utc);
            RecycledBy = tdfx.RecycledBy;
            RecycledOn = tdfx.RecycledOn == null ? tdfx.RecycledOn : DateTime.SpecifyKind(tdfx.RecycledOn.Value, DateTimeKind.Utc);
            TimetableFileId = 0;
            Published = tdfx.Folder.Published;
            PublishDate = publishDate;
            ChildFolderCount = 0;
            ChildSOFCount = 0;
            ChildTDFCount = 0;
            ChildDOFCount = 0;
            FolderId = tdfx.FolderID;
            FileType = SystemFileType.TimetableFile;
            ParentFileType = SystemFileType.Unknown;
            Status = (Stateful.CurrentStatus)tdfx.Status;
            Version = (FileVersion) tdfx.Version;
            Message = tdfx.StatusMessage ?? string.Empty;
            StudentTotalField = 0;
            SubjectTotalField = 0;
            ClassTotalField = 0;
            FileHash = tdfx.FileHash;
        }

        /// <summary>
        /// Chains down to the three-argument form with no publish date and no linked files.
        /// </summary>
        public TDS_SystemFileDetails(DBData.Primary.Model.DOF dof) : this(dof, null)
        {
        }

        public TDS_SystemFileDetails(DBData.Primary.Model.DOF dof, DateTime? publishDate) : this(dof, publishDate, null)
        {
        }

        /// <summary>
        /// The linked file names are copied into a fresh list, so later changes to the caller's
        /// array do not reach this record. A null array leaves the list empty.
        /// </summary>
        public TDS_SystemFileDetails(DBData.Primary.Model.DOF dof, DateTime? publishDate, string[] linkedFiles)
        {
            LinkedFiles = new List<string>();
            if (linkedFiles != null)
            {
                LinkedFiles.AddRange(linkedFiles);
            }
            SchoolId = dof.SchoolID;
            ID = dof.ID;
            Name = dof.DisplayName;
            FileId = dof.ID;
            FileName = dof.DisplayName;
            EditedOn = DateTime.SpecifyKind(dof.EditedOn, DateTimeKind.Utc);
            RecycledBy = dof.RecycledBy;
            RecycledOn = dof.RecycledOn == null ? dof.RecycledOn : DateTime.SpecifyKind(dof.RecycledOn.Value, DateTimeKind.Utc);
            Published = dof.Folder.Published;
            PublishDate = publishDate;
            ChildFolderCount = 0;
            ChildSOFCount = 0;
            ChildTDFCount = 0;
            ChildDOFCount = 0;
            TimetableFileId = 0;
            FolderId = dof.FolderID;
            FileType = SystemFileType.DailyOrganiserFile;
            ParentFileType = SystemFileType.Unknown;
            Status = (Stateful.CurrentStatus)dof.Status;
            Version = (FileVersion) dof.Version;
            Message = dof.StatusMessage ?? string.Empty;
            StudentTotalField = 0;
            SubjectTotalField = 0;
            ClassTotalField = 0;
            FileHash = dof.FileHash;
        }


        /// <summary>
        /// Counts children by enumerating the navigation collections InverseParent, SOFXes, TDFXes
        /// and DOFs. These must be loaded for the counts to be meaningful.
        /// </summary>
        public TDS_SystemFileDetails(Folder folder)
        {
            LinkedFiles = new List<string>();
            ID = folder.ID;
            Name = folder.Name;
            FileId = folder.ID;
            FileName = folder.Name;
            // A top-level folder has no ParentID and gets 0.
            FolderId = folder.ParentID ?? 0;
            EditedOn = DateTime.SpecifyKind(folder.EditedOn, DateTimeKind.Utc);
            RecycledBy = folder.RecycledBy;
            RecycledOn = folder.RecycledOn == null ? folder.RecycledOn : DateTime.SpecifyKind(folder.RecycledOn.Value, DateTimeKind.Utc);
            TimetableFileId = 0;
            Published = folder.Published;
            Archived = folder.Archive;
            Recycled = folder.Recycled;
            ChildFolderCount = folder.InverseParent.Count();
            ChildSOFCount = folder.SOFXes.Count();
            ChildTDFCount = folder.TDFXes.Count();
            ChildDOFCount = folder.DOFs.Count();
            FileType = SystemFileType.Folder;
            ParentFileType = SystemFileType.Unknown;
            // Folders have no status, version, message or hash of their own, so they get Normal,
            // V8 and empty strings.
            Status = Stateful.CurrentStatus.Normal;
            Version = FileVersion.V8;
            Message = string.Empty;
            StudentTotalField = 0;
            SubjectTotalField = 0;
            ClassTotalField = 0;
            FileHash = string.Empty;
        }

        /// <summary>
        /// Chains to the two-argument form with no publish date.
        /// </summary>
        public TDS_SystemFileDetails(Archive_TD archive) : this(archive, null)
        {
            LinkedFiles = new List<string>();
        }

        /// <summary>
        /// File name, times, publish flag, status, version and message all come from `archive.TDF`,
        /// the linked timetable file. Only SchoolId, ID and FileId come from the archive row.
        /// </summary>
        public TDS_SystemFileDetails(Archive_TD archive, DateTime? publishDate)
        {
            LinkedFiles = new List<string>();
            SchoolId = archive.SchoolID;
            ID = archive.ID;
            FileId = archive.ID;
            FileName = archive.TDF.DisplayName;
            // Unlike the other constructors, these times are copied without `SpecifyKind`, so they
            // keep whatever Kind they had when read.
            EditedOn = archive.TDF.EditedOn;
            RecycledBy = archive.TDF.RecycledBy;
            RecycledOn = archive.TDF.RecycledOn;
            Published = archive.TDF.Folder.Published;
            PublishDate = publishDate;
            ChildFolderCount = 0;
            ChildSOFCount = 0;
            ChildTDFCount = 0;
            ChildDOFCount = 0;
            TimetableFileId = 0;
            FileType = SystemFileType.ArchiveFile;
            ParentFileType = SystemFileType.Unknown;
            Status = (Stateful.CurrentStatus)archive.TDF.Status;
            Version = (FileVersion) archive.TDF.Version;
            Message = archive.TDF.StatusMessage ?? string.Empty;
            StudentTotalField = 0;
            SubjectTotalField = 0;
            ClassTotalField = 0;
            FileHash = string.Empty;
        }

        /// <summary>
        /// This is an expression tree, not a compiled delegate, so a LINQ provider can translate
        /// the projection, including the child `Count()` calls, into the query itself.
        /// </summary>
        public static System.Linq.Expressions.Expression<Func<Folder, TDS_SystemFileDetails>> FolderLoad
        {
            get
            {
                // Expression trees cannot contain the `?.` operator, so the nullable recycle time
                // is handled with a conditional instead. Archived, Recycled and LinkedFiles are
                // not assigned here and keep their defaults.
                return a => new TDS_SystemFileDetails
                {
                    SchoolId = a.SchoolID,
                    ID = a.ID,
                    Name = a.Name,
                    FileId = a.ID,
                    FileName = a.Name,
                    EditedOn = DateTime.SpecifyKind(a.EditedOn, DateTimeKind.Utc),
                    RecycledBy = a.RecycledBy,
                    RecycledOn = a.RecycledOn == null ? a.RecycledOn : DateTime.SpecifyKind(a.RecycledOn.Value, DateTimeKind.Utc),
                    Published = a.Published,
                    ChildFolderCount = a.InverseParent.Count(),
                    ChildSOFCount = a.SOFXes.Count(),
                    ChildTDFCount = a.TDFXes.Count(),
                    ChildDOFCount = a.DOFs.Count(),
                    TimetableFileId = 0,
                    FolderId = a.ParentID ?? 0,
                    FileType = SystemFileType.Folder,
                    ParentFileType = SystemFileType.Unknown,
                    Status = Stateful.CurrentStatus.Normal,
                    Version = FileVersion.V8,
                    Message = string.Empty,
                    StudentTotalField = 0,
                    SubjectTotalField = 0,
                    ClassTotalField = 0,
                    FileHash = string.Empty,
                };
            }
        }

        /// <summary>
        /// Projects a timetable file row straight into a record and includes StorageToken, which
        /// the TDFX constructor does not set.
        /// </summary>
        public static System.Linq.Expressions.Expression<Func<TDFX, TDS_SystemFileDetails>> WithoutDataTDFLoad
        {
            get
            {
                // Lambdas that become expression trees allow only expression bodies, so the whole
                // record is built in one object initializer.
                return query => new TDS_SystemFileDetails
                {
                    SchoolId = query.SchoolID,
                    ID = query.ID,
                    Name = query.DisplayName,
                    FileId = query.ID,
                    FileName = query.DisplayName,
                    EditedOn = DateTime.SpecifyKind(query.EditedOn, DateTimeKind.Utc),
                    RecycledBy = query.RecycledBy,
                    RecycledOn = query.RecycledOn == null ? query.RecycledOn : DateTime.SpecifyKind(query.RecycledOn.Value, DateTimeKind.Utc),
                    Published = query.Folder.Published,
                    ChildFolderCount = 0,
                    ChildSOFCount = 0,
                    ChildTDFCount = 0,
                    ChildDOFCount = 0,
                    TimetableFileId = 0,
                    FolderId = query.FolderID,
                    FileType = SystemFileType.TimetableFile,
                    ParentFileType = SystemFileType.Unknown,
                    Status = (Stateful.CurrentStatus)query.Status,
                    Version = (FileVersion) query.Version,
                    Message = query.StatusMessage ?? string.Empty,
                    StorageToken = query.StorageToken,
                    StudentTotalField = 0,
                    SubjectTotalField = 0,
                    ClassTotalField = 0,
                    FileHash = query.FileHash,
                };
            }
        }

        /// <summary>
        /// Projects a student options row. Unlike the SOFX constructor, it sets ParentFileType to
        /// Unknown and TimetableFileId to 0, without following the timetable links.
        /// </summary>
        public static System.Linq.Expressions.Expression<Func<SOFX, TDS_SystemFileDetails>> WithoutDataSOFLoad
        {
            get
            {
                return query => new TDS_SystemFileDetails
                {
                    SchoolId = query.SchoolID,
                    ID = query.ID,
                    Name = query.DisplayName,
                    FileId = query.ID,
                    FileName = query.DisplayName,
                    EditedOn = DateTime.SpecifyKind(query.EditedOn, DateTimeKind.Utc),
                    RecycledBy = query.RecycledBy,
                    RecycledOn = query.RecycledOn == null ? query.RecycledOn : DateTime.SpecifyKind(query.RecycledOn.Value, DateTimeKind.Utc),
                    Published = query.Folder.Published,
                    ChildFolderCount = 0,
                    ChildSOFCount = 0,
                    ChildTDFCount = 0,
                    ChildDOFCount = 0,
                    TimetableFileId = 0,
                    FolderId = query.FolderID,
                    FileType = SystemFileType.StudentOptionsFile,
                    ParentFileType = SystemFileType.Unknown,
                    Status = (Stateful.CurrentStatus)query.Status,
                    Version = (FileVersion) query.Version,
                    Message = query.StatusMessage ?? string.Empty,
                    StorageToken = query.StorageToken,
                    StudentTotalField = 0,
                    SubjectTotalField = 0,
                    ClassTotalField = 0,
                    FileHash = query.FileHash,
                };
            }
        }

        /// <summary>
        /// Projects a daily organiser row. LinkedFiles stays null because the projection has no
        /// linked names to supply.
        /// </summary>
        public static System.Linq.Expressions.Expression<Func<DBData.Primary.Model.DOF, TDS_SystemFileDetails>> WithoutDataDOFLoad
        {
            get
            {
                return query => new TDS_SystemFileDetails
                {
                    SchoolId = query.SchoolID,
                    ID = query.ID,
                    Name = query.DisplayName,
                    FileId = query.ID,
                    FileName = query.DisplayName,
                    EditedOn = DateTime.SpecifyKind(query.EditedOn, DateTimeKind.Utc),
                    RecycledBy = query.RecycledBy,
                    RecycledOn = query.RecycledOn == null ? query.RecycledOn : DateTime.SpecifyKind(query.RecycledOn.Value, DateTimeKind.Utc),
                    Published = query.Folder.Published,
                    ChildFolderCount = 0,
                    ChildSOFCount = 0,
                    ChildTDFCount = 0,
                    ChildDOFCount = 0,
                    TimetableFileId = 0,
                    FolderId = query.FolderID,
                    FileType = SystemFileType.DailyOrganiserFile,
                    ParentFileType = SystemFileType.Unknown,
                    Status = (Stateful.CurrentStatus)query.Status,
                    Version = (FileVersion) query.Version,
                    Message = query.StatusMessage ?? string.Empty,
                    StorageToken = query.StorageToken,
                    StudentTotalField = 0,
                    SubjectTotalField = 0,
                    ClassTotalField = 0,
                    FileHash = query.FileHash,
                };
            }
        }

        /// <summary>
        /// Projects an archive row. The identity comes from the archive, while every file detail is
        /// read through its linked TDF.
        /// </summary>
        public static System.Linq.Expressions.Expression<Func<Archive_TD, TDS_SystemFileDetails>> WithoutDataPTLoad
        {
            get
            {
                // Name uses `TDF.Name` while FileName uses `TDF.DisplayName`, so the two can
                // differ for archive records.
                return query => new TDS_SystemFileDetails
                {
                    SchoolId = query.SchoolID,
                    ID = query.ID,
                    Name = query.TDF.Name,
                    FileId = query.ID,
                    FileName = query.TDF.DisplayName,
                    EditedOn = DateTime.SpecifyKind(query.TDF.EditedOn, DateTimeKind.Utc),
                    RecycledBy = query.TDF.RecycledBy,
                    RecycledOn = query.TDF.RecycledOn == null ? query.TDF.RecycledOn : DateTime.SpecifyKind(query.TDF.RecycledOn.Value, DateTimeKind.Utc),
                    Published = query.TDF.Folder.Published,
                    ChildFolderCount = 0,
                    ChildSOFCount = 0,
                    ChildTDFCount = 0,
                    ChildDOFCount = 0,
                    TimetableFileId = 0,
                    FolderId = query.TDF.FolderID,
                    FileType = SystemFileType.ArchiveFile,
                    ParentFileType = SystemFileType.Unknown,
                    Status = (Stateful.CurrentStatus)query.TDF.Status,
                    Version = (FileVersion) query.TDF.Version,
                    Message = query.TDF.StatusMessage ?? string.Empty,
                    StorageToken = query.TDF.StorageToken,
                    StudentTotalField = 0,
                    SubjectTotalField = 0,
                    ClassTotalField = 0,
                    FileHash = query.TDF.FileHash,
                };
            }
        }
    }
}
