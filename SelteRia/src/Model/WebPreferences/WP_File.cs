/*
 * Wraps one stored file record as a serializable view that adds child counts, with three ways to
 * build it. The entity constructor copies the settings, counts the children in memory and keeps
 * the entity. The list-result constructor takes counts that are already computed. The Projection
 * expression lets the query compute the counts. The FileData getter goes the other way and writes
 * the view's persisted settings onto the kept entity, creating one if none exists. RefreshIDs
 * reads the ID back from that same entity, so it needs one to be present.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;

using SelteRia.DBData.Primary.Model;

namespace SelteRia.Model.WebPreferences
{
  using Model = SelteRia.DBData.Primary.Model;

  /// <summary>
  /// Only [DataMember] properties are serialized, so the wrapped entity, FileData and HasData never
  /// leave the process; clients see settings and counts only.
  /// </summary>
  [DataContract]
  public class WP_File
  {
    #region Properties
    /// <summary>
    /// The wrapped entity. It is set by the entity constructor or lazily by FileData, and stays
    /// null for instances built from a list result or by Projection until FileData is read.
    /// </summary>
    private Model.WP_File file;
    /// <summary>
    /// Each read copies the current setting and audit values onto the entity, overwriting anything
    /// changed on the entity directly. None of the count properties are written back. Mode is
    /// stored as its int value.
    /// </summary>
    internal Model.WP_File FileData
    {
      get
      {
        // Lets instances that were not built from an entity still produce one; after this first
        // read HasData turns true.
        if (file == null) {
          file = new Model.WP_File();
  }
        // ID is copied as well, so a default-constructed view yields an entity with ID 0.
        file.ID = ID;
        file.SchoolID = SchoolID;
        file.Code = Code;
        file.Name = Name;
        file.Mode = (int)Mode;
        file.SubgridName = SubgridName;
        file.MinUnitCutoff = MinUnitCutoff;
        file.MaxUnitCutoff = MaxUnitCutoff;
        file.MaxSubmissions = MaxSubmissions;
        file.SubjectDisplayMode = SubjectDisplayMode;
        file.SignatureRequiredMode = SignatureRequiredMode;
        file.AllowPrereqBreach = AllowPrereqBreach;
        file.AllowGenderBreach = AllowGenderBreach;
        file.AllowUnitCtBreach = AllowUnitCtBreach;
        file.AllowMinPrfBreach = AllowMinPrfBreach;
        file.DisplayCompleted = DisplayCompleted;
        file.EnableGrouping = EnableGrouping;
        file.MaintainOrder = MaintainOrder;
        file.DisplayGroupTitle = DisplayGroupTitle;
        file.CalculateUnitTotal = CalculateUnitTotal;
        file.DisplayDescription = DisplayDescription;
        file.UseSubjectValues = UseSubjectValues;
        file.ViewInstructions = ViewInstructions;
        file.ManagerOverride = ManagerOverride;
        file.SelectionInstructions = SelectionInstructions;
        file.AdditionalInstructions = AdditionalInstructions;
        file.ReceiptInstructions = ReceiptInstructions;
        file.OfflineInstructions = OfflineInstructions;
        file.Status = Status;
        file.ReloadPreferences = ReloadPreferences;
        // The audit fields are written back as held; their setters are protected internal, so only
        // code in this assembly or subclasses can alter them before they reach the entity.
        file.CreatedOn = CreatedOn;
        file.CreatedBy = CreatedBy;
        file.EditedOn = EditedOn;
        file.EditedBy = EditedBy;
        file.RecycledOn = RecycledOn;
        file.RecycledBy = RecycledBy;
        return file;
  }
    }
    /// <summary>
    /// True for instances from the entity constructor, and for any other instance once FileData has
    /// been read.
    /// </summary>
    public bool HasData
    {
      get
      {
        return file != null;
  }
    }
    #region File
    /// <summary>
    /// Identifier.
    /// </summary>
    [DataMember]
    public int ID
    {
      get;
      // Set by the constructors, by Projection and by RefreshIDs; callers outside the assembly
      // cannot reassign it.
      protected internal set;
    }
    /// <summary>
    /// School this file belongs to.
    /// </summary>
    [DataMember]
    public int SchoolID
    {
      get;
      set;
    }
    /// <summary>
    /// Code of this file. Used to link with external systems.
    /// </summary>
    [DataMember]
    public string Code
    {
      get;
      set;
    }
    /// <summary>
    /// File's mode.
    /// </summary>
    [DataMember]
    public FileMode Mode
    {
      get;
      set;
    }

    #region Elective Name
    /// <summary>
    /// Name of this file.
    /// </summary>
    [DataMember]
    public string Name
    {
      get;
      set;
    }
    /// <summary>
    /// Subgrid Name of this file.
    /// </summary>
    [DataMember]
    public string SubgridName
    {
      get;
      set;
    }
    #endregion

    #region Limits
    /// <summary>
    /// The limits are copied verbatim in both directions; nothing here checks MinUnitCutoff against
    /// MaxUnitCutoff or rejects negative values.
    /// </summary>
    [DataMember]
    public int MinUnitCutoff
    {
      get;
      set;
    }
    [DataMember]
    public int MaxUnitCutoff
    {
      get;
      set;
    }
    [DataMember]
    public int MaxSubmissions
    {
      get;
      set;
    }
    #endregion

    #region Rules
    /// <summary>
    /// Determines how subjects in this file are displayed.
    /// </summary>
    [DataMember]
    public int SubjectDisplayMode
    {
      get;
      set;
    }
    /// <summary>
    /// Determines the requirement of signatures for this file's submissions.
    /// </summary>
    [DataMember]
    public int SignatureRequiredMode
    {
      get;
      set;
    }
    /// <summary>
    /// Indication if this File allowes prereq breach. 
    /// </summary>
    [DataMember]
    public bool AllowPrereqBreach
    {
      get;
      set;
    }
    /// <summary>
    /// Indication if this File allowes gender breach.
    /// </summary>
    [DataMember]
    public bool AllowGenderBreach
    {
      get;
      set;
    }
    /// <summary>
    /// Indication if this File allowed unit total breach. 
    /// </summary>
    [DataMember]
    public bool AllowUnitCtBreach
    {
      get;
      set;
    }
    /// <summary>
    /// Indication if this File erquires students to meet mininum preferences. 
    /// </summary>
    [DataMember]
    public bool AllowMinPrfBreach
    {
      get;
      set;
    }
    [DataMember]
    public bool DisplayCompleted
    {
      get;
      set;
    }
    [DataMember]
    public bool EnableGrouping
    {
      get;
      set;
    }
    [DataMember]
    public bool MaintainOrder
    {
      get;
      set;
    }
    [DataMember]
    public bool DisplayGroupTitle
    {
      get;
      set;
    }
    [DataMember]
    public bool CalculateUnitTotal
    {
      get;
      set;
    }
    [DataMember]
    public bool DisplayDescription
    {
      get;
      set;
    }
    /// <summary>
    /// Indication if this file should use subject values during preference rule calculations.
    /// </summary>
    [DataMember]
    public bool UseSubjectValues
    {
      get;
      set;
    }
    [DataMember]
    public bool ViewInstructions
    {
      get;
      set;
    }
    [DataMember]
    public bool ManagerOverride
    {
      get;
      set;
    }
    #endregion

    #region Instructions
    [DataMember]
    public string SelectionInstructions
    {
      get;
      set;
    }
    [DataMember]
    public string AdditionalInstructions
    {
      get;
      set;
    }
    [DataMember]
    public string ReceiptInstructions
    {
      get;
      set;
    }
    [DataMember]
    public string OfflineInstructions
    {
      get;
      set;
    }
    #endregion

    /// <summary>
    /// Indication if this file is enabled/disabled.
    /// </summary>
    [DataMember]
    public bool Status
    {
      get;
      set;
    }
    /// <summary>
    /// Nullable, and passed through unchanged by every constructor, by Projection and by FileData.
    /// </summary>
    [DataMember]
    public bool? ReloadPreferences
    {
      get;
      set;
    }

    /// <summary>
    /// Number of receipt submissions for this file.
    /// </summary>
    [DataMember]
    public int SubmissionCount
    {
      get;
      set;
    }

    #region Child Counts
    /// <summary>
    /// The counts in this region come only from the constructors and Projection and are never
    /// written back. ClassCount, WithoutPrefs, IncompletePrefs, HasReserves, IncompleteCourse and
    /// AssignedReserves are set only by the list-result constructor and stay 0 on the other paths.
    /// </summary>
    [DataMember]
    public int ActiveStudents
    {
      get;
      set;
    }
    [DataMember]
    public int InactiveStudents
    {
      get;
      set;
    }
    [DataMember]
    public int ActiveSubjects
    {
      get;
      set;
    }
    [DataMember]
    public int InactiveSubjects
    {
      get;
      set;
    }
    [DataMember]
    public int GroupCount
    {
      get;
      set;
    }
    [DataMember]
    public int StreamCount
    {
      get;
      set;
    }
    [DataMember]
    public int TaskCount
    {
      get;
      set;
    }
    [DataMember]
    public int ClassCount
    {
      get;
      set;
    }
    /// <summary>
    /// Number of students without preferences.
    /// </summary>
    [DataMember]
    public int WithoutPrefs
    {
      get;
      set;
    }
    /// <summary>
    /// Number of students with incomplete preferences.
    /// </summary>
    [DataMember]
    public int IncompletePrefs
    {
      get;
      set;
    }
    /// <summary>
    /// Number of students with reserves.
    /// </summary>
    [DataMember]
    public int HasReserves
    {
      get;
      set;
    }
    /// <summary>
    /// Number of students with incomplete courses.
    /// </summary>
    [DataMember]
    public int IncompleteCourse
    {
      get;
      set;
    }
    /// <summary>
    /// Number of students with assigned reserves.
    /// </summary>
    [DataMember]
    public int AssignedReserves
    {
      get;
      set;
    }
    #endregion

    #region System Fields
    /// <summary>
    /// Creation date.
    /// </summary>
    [DataMember]
    public DateTime CreatedOn
    {
      // Every source marks the stored value as UTC; FileData writes it back unchanged.
      get;
      protected internal set;
    }
    /// <summary>
    /// ID of the teacher who created this file.
    /// </summary>
    [DataMember]
    public int CreatedBy
    {
      get;
      protected internal set;
    }
    /// <summary>
    /// Last edit date.
    /// </summary>
    [DataMember]
    public DateTime EditedOn
    {
      get;
      protected internal set;
    }
    /// <summary>
    /// ID of the teacher who edited this file.
    /// </summary>
    [DataMember]
    public int EditedBy
    {
      get;
      protected internal set;
    }
    /// <summary>
    /// Recycle date.
    /// </summary>
    [DataMember]
    public DateTime? RecycledOn
    {
      get;
      protected internal set;
    }
    /// <summary>
    /// ID of the teacher who recycled this file.
    /// </summary>
    [DataMember]
    public int? RecycledBy
    {
      get;
      protected internal set;
    }
    #endregion
    #endregion
    #endregion

    /// <summary>
    /// Constructor
    /// </summary>
    public WP_File()
      : base()
    {
    }
    /// <summary>
    /// Expression for Entity Framework Core to translate into SQL, so the counts are computed in
    /// the query rather than by loading child collections. It may only use members the provider can
    /// translate. Mode is copied from the stored record.
    /// </summary>
    public static System.Linq.Expressions.Expression<Func<Model.WP_File, WP_File>> Projection(FileMode mode)
    {
      // The mode argument, not the record's own mode, chooses how students and subjects are split.
      // For PreferencesManager they are split by status. For any other mode all of them count as
      // active and the inactive counts are 0. Example: 10 students with 3 of status false gives 7
      // and 3 under PreferencesManager, and 10 and 0 otherwise. SubmissionCount takes the distinct
      // WP_StudentID values of each student's preference receipts and counts them across students.
      // TaskCount counts the school's tasks that are linked to this file as WebPreferences and
      // have not been recycled. SpecifyKind only relabels the dates as UTC and does not shift the
      // time.
      return
        f => new WP_File
        {
          // Base
          ID = f.ID,
          SchoolID = f.SchoolID,
          Code = f.Code,
          Name = f.Name,
          Mode = (FileMode)f.Mode,
          SubgridName = f.SubgridName,
          MinUnitCutoff = f.MinUnitCutoff,
          MaxUnitCutoff = f.MaxUnitCutoff,
          MaxSubmissions = f.MaxSubmissions,
          SubjectDisplayMode = f.SubjectDisplayMode,
          SignatureRequiredMode = f.SignatureRequiredMode,
          AllowPrereqBreach = f.AllowPrereqBreach,
          AllowGenderBreach = f.AllowGenderBreach,
          AllowUnitCtBreach = f.AllowUnitCtBreach,
          AllowMinPrfBreach = f.AllowMinPrfBreach,
          DisplayCompleted = f.DisplayCompleted,
          EnableGrouping = f.EnableGrouping,
          MaintainOrder = f.MaintainOrder,
          DisplayGroupTitle = f.DisplayGroupTitle,
          CalculateUnitTotal = f.CalculateUnitTotal,
          DisplayDescription = f.DisplayDescription,
          UseSubjectValues = f.UseSubjectValues,
          ViewInstructions = f.ViewInstructions,
          ManagerOverride = f.ManagerOverride,
          SelectionInstructions = f.SelectionInstructions,
          AdditionalInstructions = f.AdditionalInstructions,
          ReceiptInstructions = f.ReceiptInstructions,
          OfflineInstructions = f.OfflineInstructions,
          Status = f.Status,
          ReloadPreferences = f.ReloadPreferences,
          CreatedOn = DateTime.SpecifyKind(f.CreatedOn, DateTimeKind.Utc),
          CreatedBy = f.CreatedBy,
          EditedOn = DateTime.SpecifyKind(f.EditedOn, DateTimeKind.Utc),
          EditedBy = f.EditedBy,
          RecycledOn = f.RecycledOn == null ? null : DateTime.SpecifyKind(f.RecycledOn.Value, DateTimeKind.Utc),
          RecycledBy = f.RecycledBy,
          // Advanced
          SubmissionCount = f.WP_Students.SelectMany(a => a.WP_Receipts.Where(b => b.Type == (byte)WP_Receipt.ReceiptTypes.Preference).Select(s => s.WP_StudentID).Distinct()).Count(),
          ActiveStudents = f.WP_Students.Count(a => mode != WP_File.FileMode.PreferencesManager || a.Student.Person.Status == true),
          InactiveStudents = f.WP_Students.Count(a => mode == WP_File.FileMode.PreferencesManager && a.Student.Person.Status == false),
          ActiveSubjects = f.WP_Subjects.Count(a => mode != WP_File.FileMode.PreferencesManager || a.Status == true),
          InactiveSubjects = f.WP_Subjects.Count(a => mode == WP_File.FileMode.PreferencesManager && a.Status == false),
          GroupCount = f.WP_Groups.Count(),
          StreamCount = f.WP_Streams.Count(),
          TaskCount = f.School.Tasks_Tasks.Where(a => a.LinkType == (int)SelteRia.Model.ScheduledTasks.Task.LinkTypes.WebPreferences && a.LinkID == f.ID && a.RecycledBy == null).Count(),
        }
      ;
    }
    /// <summary>
    /// Counts are computed in memory from the navigation collections, so WP_Students (with each
    /// Student.Person and WP_Receipts), WP_Subjects, WP_Groups and WP_Streams must be loaded; a
    /// null collection makes the LINQ calls throw. TaskCount is not derived here but taken from the
    /// caller, and defaults to 0.
    /// </summary>
    public WP_File(Model.WP_File file, int taskCount = 0)
      : this()
    {
      this.ID = file.ID;

      this.SchoolID = file.SchoolID;
      this.Code = file.Code;
      this.Name = file.Name;
      // A stored int that matches no FileMode member is cast without error and kept as an unnamed
      // value.
      this.Mode = (FileMode)file.Mode;
      
      this.SubgridName = file.SubgridName;

      this.MinUnitCutoff = file.MinUnitCutoff;
      this.MaxUnitCutoff = file.MaxUnitCutoff;
      this.MaxSubmissions = file.MaxSubmissions;
      
      this.SubjectDisplayMode = file.SubjectDisplayMode;
      this.SignatureRequiredMode = file.SignatureRequiredMode;
      this.AllowPrereqBreach = file.AllowPrereqBreach;
      this.AllowGenderBreach = file.AllowGenderBreach;
      this.AllowUnitCtBreach = file.AllowUnitCtBreach;
      this.AllowMinPrfBreach = file.AllowMinPrfBreach;
      this.DisplayCompleted = file.DisplayCompleted;
      this.EnableGrouping = file.EnableGrouping;
      this.MaintainOrder = file.MaintainOrder;
      this.DisplayGroupTitle = file.DisplayGroupTitle;
      this.CalculateUnitTotal = file.CalculateUnitTotal;
      this.DisplayDescription = file.DisplayDescription;
      this.UseSubjectValues = file.UseSubjectValues;
      this.ViewInstructions = file.ViewInstructions;
      this.ManagerOverride = file.ManagerOverride;

      this.SelectionInstructions = file.SelectionInstructions;
      this.AdditionalInstructions = file.AdditionalInstructions;
      this.ReceiptInstructions = file.ReceiptInstructions;
      this.OfflineInstructions = file.OfflineInstructions;

      this.Status = file.Status;
      this.ReloadPreferences = file.ReloadPreferences;

      // SpecifyKind marks the stored value as UTC without converting it.
      this.CreatedOn = DateTime.SpecifyKind(file.CreatedOn, DateTimeKind.Utc);
      this.CreatedBy = file.CreatedBy;
      this.EditedOn = DateTime.SpecifyKind(file.EditedOn, DateTimeKind.Utc);
      this.EditedBy = file.EditedBy;
      this.RecycledOn = file.RecycledOn == null ? null : DateTime.SpecifyKind(file.RecycledOn.Value, DateTimeKind.Utc);
      this.RecycledBy = file.RecycledBy;

      // Within each student, distinct (student ID, type) pairs are taken over preference receipts
      // only, then counted and summed. Because the type is fixed, each distinct WP_StudentID adds
      // 1. Example: two students, each with three preference receipts carrying their own ID, give
      // 2, the same result Projection gives.
      this.SubmissionCount = file.WP_Students.Select(a => a.WP_Receipts.Where(b => b.Type == (byte)WP_Receipt.ReceiptTypes.Preference).Select(s => new { StudentID = s.WP_StudentID, Type = s.Type }).Distinct()).Sum(a => a.Count(b => b.Type == (byte)WP_Receipt.ReceiptTypes.Preference));

      // Unlike Projection, this split by status does not depend on the mode.
      this.ActiveStudents = file.WP_Students.Count(a => a.Student.Person.Status == true);
      this.InactiveStudents = file.WP_Students.Count(a => a.Student.Person.Status == false);

      this.ActiveSubjects = file.WP_Subjects.Count(a => a.Status == true);
      this.InactiveSubjects = file.WP_Subjects.Count(a => a.Status == false);

      this.GroupCount = file.WP_Groups.Count();
      this.StreamCount = file.WP_Streams.Count();
      this.TaskCount = taskCount;

      // Keeping the entity means FileData updates this same instance and RefreshIDs can later read
      // the ID assigned to it.
      this.file = file;
    }
    /// <summary>
    /// Builds from a list row whose counts are already computed; this is the only path that fills
    /// ClassCount and the preference and reserve counts. The entity is not kept, so HasData stays
    /// false and FileData creates a new entity.
    /// </summary>
    public WP_File(SelteRia.DBData.Primary.SPModels.WP_FileListResult file)
      : this()
    {
      this.ID = file.ID;

      this.SchoolID = file.SchoolID;
      this.Code = file.Code;
      this.Name = file.Name;
      this.Mode = (FileMode)file.Mode;

      this.SubgridName = file.SubgridName;

      this.MinUnitCutoff = file.MinUnitCutoff;
      this.MaxUnitCutoff = file.MaxUnitCutoff;
      this.MaxSubmissions = file.MaxSubmissions;

      this.SubjectDisplayMode = file.SubjectDisplayMode;
      this.SignatureRequiredMode = file.SignatureRequiredMode;
      this.AllowPrereqBreach = file.AllowPrereqBreach;
      this.AllowGenderBreach = file.AllowGenderBreach;
      this.AllowUnitCtBreach = file.AllowUnitCtBreach;
      this.AllowMinPrfBreach = file.AllowMinPrfBreach;
      this.DisplayCompleted = file.DisplayCompleted;
      this.EnableGrouping = file.EnableGrouping;
      this.MaintainOrder = file.MaintainOrder;
      this.DisplayGroupTitle = file.DisplayGroupTitle;
      this.CalculateUnitTotal = file.CalculateUnitTotal;
      this.DisplayDescription = file.DisplayDescription;
      this.UseSubjectValues = file.UseSubjectValues;
      this.ViewInstructions = file.ViewInstructions;
      this.ManagerOverride = file.ManagerOverride;

      this.SelectionInstructions = file.SelectionInstructions;
      this.AdditionalInstructions = file.AdditionalInstructions;
      this.ReceiptInstructions = file.ReceiptInstructions;
      this.OfflineInstructions = file.OfflineInstructions;

      this.Status = file.Status;
      this.ReloadPreferences = file.ReloadPreferences;

      this.CreatedOn = DateTime.SpecifyKind(file.CreatedOn, DateTimeKind.Utc);
      this.CreatedBy = file.CreatedBy;
      this.EditedOn = DateTime.SpecifyKind(file.EditedOn, DateTimeKind.Utc);
      this.EditedBy = file.EditedBy;
      this.RecycledOn = file.RecycledOn == null ? null : DateTime.SpecifyKind(file.RecycledOn.Value, DateTimeKind.Utc);
      this.RecycledBy = file.RecycledBy;

      this.SubmissionCount = file.ReceiptCount;

      this.ActiveStudents = file.ActiveStudentCount;
      this.InactiveStudents = file.InactiveStudentCount;

      this.ActiveSubjects = file.ActiveSubjectCount;
      this.InactiveSubjects = file.InactiveSubjectCount;

      this.GroupCount = file.GroupCount;
      this.StreamCount = file.StreamCount;
      this.TaskCount = file.TaskCount;

      this.ClassCount = file.ClassCount;

      this.WithoutPrefs = file.WithoutPreferenceCount;
      this.IncompletePrefs = file.IncompletePreferenceCount;
      this.HasReserves = file.ReserveCount;
      this.IncompleteCourse = file.IncompleteCourseCount;
      this.AssignedReserves = file.AssignedReserveCount;
    }
    
    /// <summary>
    /// Copies the ID back from the wrapped entity, for example once it has been saved and given its
    /// ID. If no entity is held, because the view came from a list result or Projection and
    /// FileData was never read, file is null and this throws a NullReferenceException.
    /// </summary>
    internal void RefreshIDs() 
    {
      this.ID = file.ID;
    }

    /// <summary>
    /// Modes a file can operate in.
    /// </summary>
    public enum FileMode : int
    {
      /// <summary>
      /// PreferencesManager is the only mode for which Projection counts students and subjects by
      /// status.
      /// </summary>
      PreferencesManager = 0,
      CourseManager = 1,
      CourseManagerImporting = 2,
    }
  }
}
