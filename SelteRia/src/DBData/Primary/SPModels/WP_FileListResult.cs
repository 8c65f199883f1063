/*
 * Property-only type holding one file's settings together with its computed counts. It has mode
 * ints, cutoff and submission limits, many bool switches, four instruction texts, audit columns,
 * and tallies of students, subjects, groups and preferences.
 */
using System;

namespace SelteRia.DBData.Primary.SPModels;

public partial class WP_FileListResult
{
    public int ID { get; set; }

    public int SchoolID { get; set; }

    public int Mode { get; set; }

    public string Code { get; set; }

    public string Name { get; set; }

    public string SubgridName { get; set; }

    /// <summary>
    /// MinUnitCutoff, MaxUnitCutoff and MaxSubmissions are non-nullable ints, so a missing limit
    /// cannot be told apart from a value.
    /// </summary>
    public int MinUnitCutoff { get; set; }

    public int MaxUnitCutoff { get; set; }

    public int MaxSubmissions { get; set; }

    public int SubjectDisplayMode { get; set; }

    public int SignatureRequiredMode { get; set; }

    /// <summary>
    /// The four Allow...Breach flags and the bools after them are non-nullable and always hold true
    /// or false.
    /// </summary>
    public bool AllowPrereqBreach { get; set; }

    public bool AllowGenderBreach { get; set; }

    public bool AllowUnitCtBreach { get; set; }

    public bool AllowMinPrfBreach { get; set; }

    public bool EnableGrouping { get; set; }

    public bool MaintainOrder { get; set; }

    public bool DisplayGroupTitle { get; set; }

    public bool CalculateUnitTotal { get; set; }

    public bool DisplayDescription { get; set; }

    public bool DisplayCompleted { get; set; }

    public bool UseSubjectValues { get; set; }

    public bool ViewInstructions { get; set; }

    public bool ManagerOverride { get; set; }

    public bool Status { get; set; }

    /// <summary>
    /// ReloadPreferences is the only nullable bool here, so it has a third, unset state.
    /// </summary>
    public bool? ReloadPreferences { get; set; }

    public string SelectionInstructions { get; set; }

    public string AdditionalInstructions { get; set; }

    public string ReceiptInstructions { get; set; }

    public string OfflineInstructions { get; set; }

    public DateTime CreatedOn { get; set; }

    public int CreatedBy { get; set; }

    public DateTime EditedOn { get; set; }

    public int EditedBy { get; set; }

    /// <summary>
    /// RecycledOn and RecycledBy are nullable, as on Address, while the created and edited pairs
    /// are always set.
    /// </summary>
    public DateTime? RecycledOn { get; set; }

    public int? RecycledBy { get; set; }

    /// <summary>
    /// From here on, every member is a non-nullable int count.
    /// </summary>
    public int ReceiptCount { get; set; }

    public int ActiveStudentCount { get; set; }

    public int InactiveStudentCount { get; set; }

    public int ActiveSubjectCount { get; set; }

    public int InactiveSubjectCount { get; set; }

    public int GroupCount { get; set; }

    public int StreamCount { get; set; }

    public int TaskCount { get; set; }

    public int ClassCount { get; set; }

    public int WithoutPreferenceCount { get; set; }

    public int IncompletePreferenceCount { get; set; }

    public int ReserveCount { get; set; }

    public int IncompleteCourseCount { get; set; }

    public int AssignedReserveCount { get; set; }
}
