/*
 * Column selectors, one enum per entity list, each a DataContract with explicit contiguous values
 * starting at zero, so numbers stay fixed even if members are reordered. Same-named members differ
 * across enums, for example Status is 3, 15, 9, 16 and 5 in the school, student, subject, teacher
 * and user enums, and Gender is 7, 7, 14 and 4, so values must never be cast or compared between
 * these enums.
 */
using System.Runtime.Serialization;

namespace SelteRia.SortingAndFiltering
{

    /// <summary>
    /// Change log columns; Date is the default value (0), so an unset selector picks Date.
    /// </summary>
    [DataContract]
    public enum ChangeLogColumns
    {
        [EnumMember]
        Date = 0,
        [EnumMember]
        User = 1
    }

    [DataContract]
    public enum SchoolColumns
	{
		[EnumMember]
		ID = 0,
		[EnumMember]
		Name = 1,
		[EnumMember]
		ExpiryMonth = 2,
		[EnumMember]
		Status = 3
	}

	/// <summary>
	/// Student columns run 0 to 17, ending with the Status, EditedOn and EditedBy trio.
	/// </summary>
	[DataContract]
	public enum StudentColumns
	{
		[EnumMember]
		StudentID = 0,
		[EnumMember]
		Code = 1,
		[EnumMember]
		BOSCode = 2,
		[EnumMember]
		FirstName = 3,
		[EnumMember]
		MiddleName = 4,
		[EnumMember]
		LastName = 5,
		[EnumMember]
		PreferredName = 6,
        [EnumMember]
        Gender = 7,
        [EnumMember]
		UnitCutoff = 8,
		[EnumMember]
		RollClass = 9,
		[EnumMember]
		YearLevel = 10,
		[EnumMember]
		House = 11,
		[EnumMember]
		HomeGroup = 12,
		[EnumMember]
		Set = 13,
		[EnumMember]
		Email = 14,
		[EnumMember]
		Status = 15,
		[EnumMember]
		EditedOn = 16,
		[EnumMember]
		EditedBy = 17
	}

	/// <summary>
	/// Subject columns run 0 to 11; Gender shares 7 with StudentColumns, which is coincidence, not
	/// a mapping.
	/// </summary>
	[DataContract]
	public enum SubjectColumns
	{
		[EnumMember]
		SubjectID = 0,
		[EnumMember]
		Code = 1,
		[EnumMember]
		BOSCode = 2,
		[EnumMember]
		Name = 3,
		[EnumMember]
		NoOfSubgrids = 4,
		[EnumMember]
		UnitValue = 5,
		[EnumMember]
		SubjectValue = 6,
		[EnumMember]
		Gender = 7,
		[EnumMember]
		MaxClass = 8,
		[EnumMember]
		Status = 9,
		[EnumMember]
		EditedOn = 10,
		[EnumMember]
		EditedBy = 11
	}

	/// <summary>
	/// Task columns run 0 to 6 and, unlike the people lists, have no Status or edit columns.
	/// </summary>
	[DataContract]
	public enum TaskColumns
	{
		[EnumMember]
		ID = 0,
		[EnumMember]
		Name = 1,
		[EnumMember]
		Description = 2,
        [EnumMember]
        Type = 3,
		[EnumMember]
		Repeating = 4,
		[EnumMember]
		ActionCount = 5,
		[EnumMember]
		NextExecution = 6
	}

	/// <summary>
	/// Largest set, 0 to 18; load and availability columns sit between 6 and 13.
	/// </summary>
	[DataContract]
	public enum TeacherColumns
	{
		[EnumMember]
		TeacherID = 0,
		[EnumMember]
		Code = 1,
		[EnumMember]
		Title = 2,
		[EnumMember]
		FirstName = 3,
		[EnumMember]
		MiddleName = 4,
		[EnumMember]
		LastName = 5,
		[EnumMember]
		ProposedLoad = 6,
		[EnumMember]
		ProposedAllotment = 7,
		[EnumMember]
		DaysUnavailable = 8,
		[EnumMember]
		PeriodsUnavailable = 9,
		[EnumMember]
		MaxYDLoad = 10,
		[EnumMember]
		ActualLoad = 11,
		[EnumMember]
		FinalLoad = 12,
		[EnumMember]
		PeriodsOff = 13,
		[EnumMember]
		Gender = 14,
		[EnumMember]
		Email = 15,
		[EnumMember]
		Status = 16,
		[EnumMember]
		EditedOn = 17,
		[EnumMember]
		EditedBy = 18
	}

	/// <summary>
	/// User columns run 0 to 7, again closing with Status, EditedOn and EditedBy.
	/// </summary>
	[DataContract]
	public enum UserColumns
	{
		[EnumMember]
		UserID = 0,
		[EnumMember]
		Username = 1,
		[EnumMember]
		FirstName = 2,
		[EnumMember]
		LastName = 3,
		[EnumMember]
		Gender = 4,
		[EnumMember]
		Status = 5,
		[EnumMember]
		EditedOn = 6,
		[EnumMember]
		EditedBy = 7
	}
}
