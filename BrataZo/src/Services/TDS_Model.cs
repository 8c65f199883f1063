namespace BrataZo.Services
{
	using System;
	using Newtonsoft.Json;
	using Newtonsoft.Json.Converters;

	[System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
	public class TDS_TeachersArchive 
	{
		[JsonProperty("id", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
		public int Id { get; set; }

		[JsonProperty("tdArchiveID", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
		public int TdArchiveID { get; set; }

		[JsonProperty("teacherID", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
		public int TeacherID { get; set; }

		[JsonProperty("personID", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
		public int PersonID { get; set; }

        [JsonProperty("code", Required = Newtonsoft.Json.Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public string? Code { get; set; }

		[JsonProperty("proposedLoad", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
		public double ProposedLoad { get; set; }

		[JsonProperty("proposedAllotment", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
		public int ProposedAllotment { get; set; }

		[JsonProperty("daysUnavailable", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
		public int DaysUnavailable { get; set; }

		[JsonProperty("periodsUnavailable", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
		public int PeriodsUnavailable { get; set; }

		[JsonProperty("maxYDLoad", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
		public double MaxYDLoad { get; set; }

		[JsonProperty("actualLoad", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
		public double ActualLoad { get; set; }

		[JsonProperty("finalLoad", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
		public double FinalLoad { get; set; }

		[JsonProperty("periodsOff", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
		public bool PeriodsOff { get; set; }

		[JsonProperty("priority", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
		public int Priority { get; set; }

		[JsonProperty("consecutivePeriods", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
		public bool ConsecutivePeriods { get; set; }

		[JsonProperty("uncounted", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
		public double Uncounted { get; set; }

        [JsonProperty("cycleLimit", Required = Newtonsoft.Json.Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public double? CycleLimit { get; set; }

        [JsonProperty("overallLimit", Required = Newtonsoft.Json.Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public double? OverallLimit { get; set; }

		[JsonProperty("order", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
		public int Order { get; set; }

        [JsonProperty("spareField1", Required = Newtonsoft.Json.Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public string? SpareField1 { get; set; }

        [JsonProperty("spareField2", Required = Newtonsoft.Json.Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public string? SpareField2 { get; set; }

        [JsonProperty("spareField3", Required = Newtonsoft.Json.Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public string? SpareField3 { get; set; }

		[JsonProperty("eligible", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
		public bool Eligible { get; set; }

        [JsonProperty("userID", Required = Newtonsoft.Json.Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public int? UserID { get; set; }

		[JsonProperty("createdOn", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
		public System.DateTimeOffset CreatedOn { get; set; }

		[JsonProperty("createdBy", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
		public int CreatedBy { get; set; }

		[JsonProperty("editedOn", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
		public System.DateTimeOffset EditedOn { get; set; }

		[JsonProperty("editedBy", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
		public int EditedBy { get; set; }

        [JsonProperty("recycledBy", Required = Newtonsoft.Json.Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public int? RecycledBy { get; set; }

        [JsonProperty("recycledOn", Required = Newtonsoft.Json.Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public System.DateTimeOffset? RecycledOn { get; set; }

        [JsonProperty("title", Required = Newtonsoft.Json.Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public string? Title { get; set; }

        [JsonProperty("firstName", Required = Newtonsoft.Json.Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public string? FirstName { get; set; }

        [JsonProperty("lastName", Required = Newtonsoft.Json.Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public string? LastName { get; set; }

        [JsonProperty("preferredName", Required = Newtonsoft.Json.Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public string? PreferredName { get; set; }

        [JsonProperty("middleName", Required = Newtonsoft.Json.Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public string? MiddleName { get; set; }

        [JsonProperty("email", Required = Newtonsoft.Json.Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public string? Email { get; set; }

        [JsonProperty("phone", Required = Newtonsoft.Json.Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public string? Phone { get; set; }

        [JsonProperty("mobile", Required = Newtonsoft.Json.Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public string? Mobile { get; set; }

        [JsonProperty("fullName", Required = Newtonsoft.Json.Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public string? FullName { get; set; }

        [JsonProperty("gender", Required = Newtonsoft.Json.Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public string? Gender { get; set; }

        [JsonProperty("profilePictureFile", Required = Newtonsoft.Json.Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public byte[]? ProfilePictureFile { get; set; }

		[JsonProperty("status", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
		public bool Status { get; set; }
	}

	[System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
	public class TDS_TimetableEditsArchive 
	{
		[JsonProperty("id", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
		public int Id { get; set; }

		[JsonProperty("tdArchiveID", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
		public int TdArchiveID { get; set; }

		[JsonProperty("periodID", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
		public int PeriodID { get; set; }

		[JsonProperty("classGroupID", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
		public int ClassGroupID { get; set; }

        [JsonProperty("type", Required = Newtonsoft.Json.Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public string? Type { get; set; }

		[JsonProperty("row", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
		public int Row { get; set; }

        [JsonProperty("code", Required = Newtonsoft.Json.Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public string? Code { get; set; }
	}

	[System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
	public class TDS_TimetablesArchive 
	{
		[JsonProperty("id", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
		public int Id { get; set; }

		[JsonProperty("tdArchiveID", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
		public int TdArchiveID { get; set; }

		[JsonProperty("periodID", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
		public int PeriodID { get; set; }

		[JsonProperty("rollClassID", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
		public int RollClassID { get; set; }

        [JsonProperty("classID", Required = Newtonsoft.Json.Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public int? ClassID { get; set; }

        [JsonProperty("roomID", Required = Newtonsoft.Json.Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public int? RoomID { get; set; }

        [JsonProperty("teacherID", Required = Newtonsoft.Json.Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public int? TeacherID { get; set; }

        [JsonProperty("groupRowID", Required = Newtonsoft.Json.Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public string? GroupRowID { get; set; }
	}

	[System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
	public class TDS_UnscheduledDutiesArchive 
	{
		[JsonProperty("id", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
		public int Id { get; set; }

		[JsonProperty("tdArchiveID", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
		public int TdArchiveID { get; set; }

		[JsonProperty("teacherID", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
		public int TeacherID { get; set; }

        [JsonProperty("code", Required = Newtonsoft.Json.Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public string? Code { get; set; }

        [JsonProperty("name", Required = Newtonsoft.Json.Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public string? Name { get; set; }

		[JsonProperty("load", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
		public double Load { get; set; }

		[JsonProperty("order", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
		public int Order { get; set; }
	}

	/// <summary>
	/// Count of rows affected during an upsert archive operation
	/// </summary>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
	public class TDS_UpsertCount 
	{
        [JsonProperty("name", Required = Newtonsoft.Json.Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public string? Name { get; set; }

		[JsonProperty("archiveCount", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
		public int ArchiveCount { get; set; }

		[JsonProperty("updateCount", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
		public int UpdateCount { get; set; }

		[JsonProperty("insertCount", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
		public int InsertCount { get; set; }
	}

	[System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
	public class TDS_UserGroup 
	{
		[JsonProperty("id", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
		public int Id { get; set; }

		[JsonProperty("schoolID", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
		public int SchoolID { get; set; }

        [JsonProperty("groupName", Required = Newtonsoft.Json.Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public string? GroupName { get; set; }

		[JsonProperty("readSinglePermissions", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
		public long ReadSinglePermissions { get; set; }

		[JsonProperty("readMultiPermissions", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
		public long ReadMultiPermissions { get; set; }

		[JsonProperty("readAdminPermissions", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
		public long ReadAdminPermissions { get; set; }

		[JsonProperty("writeSinglePermissions", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
		public long WriteSinglePermissions { get; set; }

		[JsonProperty("writeMultiPermissions", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
		public long WriteMultiPermissions { get; set; }

		[JsonProperty("writeAdminPermissions", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
		public long WriteAdminPermissions { get; set; }

		[JsonProperty("standard", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
		public bool Standard { get; set; }

        [JsonProperty("recycledBy", Required = Newtonsoft.Json.Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public int? RecycledBy { get; set; }

        [JsonProperty("recycledOn", Required = Newtonsoft.Json.Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public System.DateTimeOffset? RecycledOn { get; set; }
	}

	[System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
	public class TDS_UserSchool 
	{
        [JsonProperty("address", Required = Newtonsoft.Json.Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public TDS_UserSchoolAddress? Address { get; set; }

		[JsonProperty("id", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
		public int Id { get; set; }

        [JsonProperty("name", Required = Newtonsoft.Json.Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public string? Name { get; set; }

        [JsonProperty("displayName", Required = Newtonsoft.Json.Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public string? DisplayName { get; set; }

		[JsonProperty("expiryMonth", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
		public int ExpiryMonth { get; set; }

		[JsonProperty("status", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
		public bool Status { get; set; }

        [JsonProperty("logoFile", Required = Newtonsoft.Json.Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public byte[]? LogoFile { get; set; }

        [JsonProperty("key", Required = Newtonsoft.Json.Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public string? Key { get; set; }

		[JsonProperty("authenticationMode", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
		[JsonConverter(typeof(StringEnumConverter))]
		public AuthenticationModes AuthenticationMode { get; set; }

        [JsonProperty("authenticationDomain", Required = Newtonsoft.Json.Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public string? AuthenticationDomain { get; set; }

		[JsonProperty("autoAccountCreation", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
		public bool AutoAccountCreation { get; set; }

        [JsonProperty("timezone", Required = Newtonsoft.Json.Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public string? Timezone { get; set; }

		[JsonProperty("requireTwoFactor", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
		public bool RequireTwoFactor { get; set; }

		[JsonProperty("requireTwoFactorFido2", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
		public bool RequireTwoFactorFido2 { get; set; }

        [JsonProperty("recycledBy", Required = Newtonsoft.Json.Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public int? RecycledBy { get; set; }

        [JsonProperty("recycledOn", Required = Newtonsoft.Json.Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public System.DateTimeOffset? RecycledOn { get; set; }
	}

	[System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
	public class TDS_UserSchoolAddress 
	{
        [JsonProperty("city", Required = Newtonsoft.Json.Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public string? City { get; set; }

        [JsonProperty("state", Required = Newtonsoft.Json.Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public string? State { get; set; }

        [JsonProperty("country", Required = Newtonsoft.Json.Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public string? Country { get; set; }
	}

	[System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
	public class TDS_YardDutiesArchive 
	{
		[JsonProperty("Id", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
		public int Id { get; set; }

		[JsonProperty("tdArchiveID", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
		public int TdArchiveID { get; set; }

		[JsonProperty("yardDutySessionID", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
		public int YardDutySessionID { get; set; }

		[JsonProperty("yardDutyAreaID", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
		public int YardDutyAreaID { get; set; }

        [JsonProperty("teacherID", Required = Newtonsoft.Json.Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public int? TeacherID { get; set; }

		[JsonProperty("load", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
		public double Load { get; set; }

		[JsonProperty("order", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
		public int Order { get; set; }
	}

	[System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
	public class TDS_YardDutyAreaUnavailablesArchive 
	{
		[JsonProperty("teacherID", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
		public int TeacherID { get; set; }

		[JsonProperty("yardDutyAreaID", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
		public int YardDutyAreaID { get; set; }
	}
}
