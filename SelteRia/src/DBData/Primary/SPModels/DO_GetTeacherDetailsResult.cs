/*
 * Holds one result row as a flat class of settable properties with no key, index or navigation.
 * Unlike the emergency-teacher row it has IsEmergency, IsDeleted and User_PersonID and no address
 * fields. Being partial, it can gain members in another file.
 */
namespace SelteRia.DBData.Primary.SPModels;

/// <summary>
/// A row of DO_GetTeacherDetails: a teacher of a calendar with the teacher's person, contact and load details.
/// </summary>
public partial class DO_GetTeacherDetailsResult
{
    public int Id { get; set; }
    public int SchoolID { get; set; }
    public int CalendarID { get; set; }
    public int TeacherID { get; set; }
    public int PersonID { get; set; }
    /// <summary>
    /// Nullable, so a teacher row need not carry an archive id.
    /// </summary>
    public int? ArchiveId { get; set; }
    public string Title { get; set; }
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public string OtherNames { get; set; }
    public string MiddleName { get; set; }
    public string Gender { get; set; }
    public string Code { get; set; }
    public bool Eligible { get; set; }
    public int Priority { get; set; }
    public decimal Uncounted { get; set; }
    public decimal? CycleLimit { get; set; }
    public decimal? OverallLimit { get; set; }
    public int ProposedAllotment { get; set; }
    public decimal ProposedLoad { get; set; }
    public int DaysUnavailable { get; set; }
    public int PeriodsUnavailable { get; set; }
    public bool ConsecutivePeriods { get; set; }
    public decimal MaxYDLoad { get; set; }
    public decimal ActualLoad { get; set; }
    public decimal FinalLoad { get; set; }
    public bool PeriodsOff { get; set; }
    public int Number { get; set; }
    public int Order { get; set; }
    /// <summary>
    /// A nullable bool, so a row can hold true, false or no value.
    /// </summary>
    public bool? IsEmergency { get; set; }
    public string PhoneNumber { get; set; }
    public string MobileNumber { get; set; }
    public string OtherNumber { get; set; }
    public string EmailAddress { get; set; }
    public string SpareField1 { get; set; }
    public string SpareField2 { get; set; }
    public string SpareField3 { get; set; }
    /// <summary>
    /// CreatedOn and EditedOn are non-nullable, so each row needs both; RecycledOn and RecycledBy
    /// may be null.
    /// </summary>
    public DateTime CreatedOn { get; set; }
    public int CreatedBy { get; set; }
    public DateTime EditedOn { get; set; }
    public int EditedBy { get; set; }
    public DateTime? RecycledOn { get; set; }
    public int? RecycledBy { get; set; }
    public string PreferredName { get; set; }
    public string Phone { get; set; }
    public string Mobile { get; set; }
    public string OtherPhone { get; set; }
    public string Email { get; set; }
    /// <summary>
    /// A non-nullable int kept apart from PersonID, so every row must carry it.
    /// </summary>
    public int User_PersonID { get; set; }
    /// <summary>Set when the teacher has been deleted; such rows are left out of the lists.</summary>
    public bool IsDeleted { get; set; }
}
