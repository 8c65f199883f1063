/*
 * Two-way mapping between a serializable LISS consumption record and its database row. The
 * constructor copies every column, marking the sync, created, edited and recycled timestamps as
 * UTC, and keeps the row. LISSConsumptionData and its public wrapper GetLISSConsumptionData write
 * all properties back onto that same row, or onto a new one when none is held. RefreshIds then
 * pulls the row's ID back after a database write.
 */
using System;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Model;

[DataContract]
public class LISSConsumption
{
	/// <summary>
	/// Row this model writes into; set by the constructor or created by the first
	/// LISSConsumptionData read, and required by RefreshIds.
	/// </summary>
	private SelteRia.DBData.Primary.Model.LISSConsumption _consumption;

	internal SelteRia.DBData.Primary.Model.LISSConsumption LISSConsumptionData
	{
		get
		{
			// The parameterless constructor holds no row, so the first read creates a blank one
			// and later reads reuse it.
			if (_consumption == null)
			{
				_consumption = new SelteRia.DBData.Primary.Model.LISSConsumption();
			}

			_consumption.ID 						= ID;
			_consumption.SchoolID 					= SchoolID;
			_consumption.CampusID 					= CampusID;
			_consumption.TermDatesID 				= TermDatesID;
			_consumption.SchoolName 				= SchoolName;
			// The names differ in case here: ProviderUrl maps to the ProviderURL column.
			_consumption.ProviderURL				= ProviderUrl;
			_consumption.UserName 					= UserName;
			_consumption.Password 					= Password;
			_consumption.UserAgent 					= UserAgent;
			_consumption.ClientId 					= ClientId;
			_consumption.ClientSecret 				= ClientSecret;
			_consumption.ImmediateSync 				= ImmediateSync;
			// Timestamps are written back as they are; the UTC marking applied on load is not
			// undone.
			_consumption.LastSync 					= LastSync;
			_consumption.CreatedOn 					= CreatedOn;
			_consumption.CreatedBy 					= CreatedBy;
			_consumption.EditedOn 					= EditedOn;
			_consumption.EditedBy 					= EditedBy;
			_consumption.RecycledOn 				= RecycledOn;
			_consumption.RecycledBy 				= RecycledBy;
			_consumption.SyncAtTime 				= SyncAtTime;
			_consumption.TT_FileID 					= TT_FileID;
			_consumption.Active 					= Active;
			_consumption.Schema 					= Schema;
			_consumption.TT_StartDate 				= TT_StartDate;
			_consumption.TT_EndDate 				= TT_EndDate;
			_consumption.TtStructure 				= TtStructure;
			_consumption.DO_PastHorizon 			= DO_PastHorizon;
			_consumption.DO_Horizon 				= DO_Horizon;
			_consumption.Compass_StartDate 			= Compass_StartDate;
			_consumption.Compass_EndDate 			= Compass_EndDate;
			// Every read overwrites all of these columns, credential fields included, with
			// whatever the model holds at that moment, so a partly filled model blanks the rest of
			// the row.
			_consumption.SyncFailed                 = SyncFailed;
			_consumption.RunValidation              = RunValidation;
			_consumption.TargetSyncDate             = TargetSyncDate;
			_consumption.IsTtStructureSupported     = IsTtStructureSupported;
			_consumption.Status                     = Status;

			return _consumption;
		}
	}

	[DataMember]
	public int ID { get; set; }
	[DataMember]
	public int SchoolID { get; set; }
	[DataMember]
	public int? CampusID { get; set; }
	[DataMember]
	public int? TermDatesID { get; set; }
	[DataMember]
	public string SchoolName { get; set; }
	[DataMember]
	public string ProviderUrl { get; set; }
	[DataMember]
	public string UserName { get; set; }
	[DataMember]
	public string Password { get; set; }
	[DataMember]
	public string UserAgent { get; set; }
	[DataMember]
	public string ClientId { get; set; }
	[DataMember]
	public string ClientSecret { get; set; }
	[DataMember]
	public bool ImmediateSync { get; set; }
	[DataMember]
	public DateTime? LastSync { get; set; }
	[DataMember]
	public DateTime CreatedOn { get; set; }
	[DataMember]
	public int CreatedBy { get; set; }
	[DataMember]
	public DateTime EditedOn { get; set; }
	[DataMember]
	public int EditedBy { get; set; }
	[DataMember]
	public DateTime? RecycledOn { get; set; }
	[DataMember]
	public int? RecycledBy { get; set; }
	[DataMember]
	public TimeSpan? SyncAtTime { get; set; }
	[DataMember]
	public int? TT_FileID { get; set; }
	[DataMember]
	public bool Active { get; set; }
	[DataMember]
	public string Schema { get; set; }
	[DataMember]
	public DateTime? TT_StartDate { get; set; }
	[DataMember]
	public DateTime? TT_EndDate { get; set; }
	[DataMember]
	public string TtStructure { get; set; }
	[DataMember]
	public int? DO_PastHorizon { get; set; }
	[DataMember]
	public int? DO_Horizon { get; set; }
	[DataMember]
	public DateTime? Compass_StartDate { get; set; }
	[DataMember]
	public DateTime? Compass_EndDate { get; set; }
	[DataMember]
	public int? SyncFailed { get; set; }
	[DataMember]
	public bool RunValidation { get; set; }
	[DataMember]
	public DateTime? TargetSyncDate { get; set; }
	[DataMember]
	public bool? IsTtStructureSupported { get; set; }
	[DataMember]
	public SelteRia.DBData.Primary.Model.LISSConsumption.ProviderStatus? Status { get; set; }

	public LISSConsumption() { }

	/// <summary>
	/// Copies each column one to one, apart from the ProviderURL rename and the UTC marking of four
	/// timestamp columns.
	/// </summary>
	public LISSConsumption(SelteRia.DBData.Primary.Model.LISSConsumption consumption)
	{
		ID = consumption.ID;
		SchoolID = consumption.SchoolID;
		CampusID = consumption.CampusID;
		TermDatesID = consumption.TermDatesID;
		SchoolName = consumption.SchoolName;
		ProviderUrl = consumption.ProviderURL;
		UserName = consumption.UserName;
		Password = consumption.Password;
		UserAgent = consumption.UserAgent;
		ClientId = consumption.ClientId;
		ClientSecret = consumption.ClientSecret;
		ImmediateSync = consumption.ImmediateSync;
		// SpecifyKind relabels without shifting the time: a stored 09:00 of unspecified kind stays
		// 09:00, now of UTC kind; nulls stay null.
		LastSync = consumption.LastSync == null ? null : DateTime.SpecifyKind(consumption.LastSync.Value, DateTimeKind.Utc);
		CreatedOn = DateTime.SpecifyKind(consumption.CreatedOn, DateTimeKind.Utc);
		CreatedBy = consumption.CreatedBy;
		EditedOn = DateTime.SpecifyKind(consumption.EditedOn, DateTimeKind.Utc);
		EditedBy = consumption.EditedBy;
		RecycledOn = consumption.RecycledOn == null ? null : DateTime.SpecifyKind(consumption.RecycledOn.Value, DateTimeKind.Utc);
		RecycledBy = consumption.RecycledBy;
		// SyncAtTime and the TT, Compass and target dates are copied without any kind marking.
		SyncAtTime = consumption.SyncAtTime;
		TT_FileID = consumption.TT_FileID;
		Active = consumption.Active;
		Schema = consumption.Schema;
		TT_StartDate = consumption.TT_StartDate;
		TT_EndDate = consumption.TT_EndDate;
		TtStructure = consumption.TtStructure;
		DO_PastHorizon = consumption.DO_PastHorizon;
		DO_Horizon = consumption.DO_Horizon;
		Compass_StartDate = consumption.Compass_StartDate;
		Compass_EndDate = consumption.Compass_EndDate;
		SyncFailed = consumption.SyncFailed;
		RunValidation = consumption.RunValidation;
		TargetSyncDate = consumption.TargetSyncDate;
		IsTtStructureSupported = consumption.IsTtStructureSupported;
		Status = consumption.Status;
		// Kept so that writes through LISSConsumptionData and the ID refresh act on this same row
		// instance.
		_consumption = consumption;
	}
	// lissConsumptionID can be retrieved only from service generated DB records so the value will be updated when data is inserted or updated to DB
	internal void RefreshIds()
	{
		// Throws if no row is held, so call it only after the constructor or a LISSConsumptionData
		// read.
		ID = _consumption.ID;
	}

	/// <summary>
	/// Each call re-copies every property onto the held row before returning it, so the caller gets
	/// the row in its current state.
	/// </summary>
	public SelteRia.DBData.Primary.Model.LISSConsumption GetLISSConsumptionData()
	{
		return LISSConsumptionData;
	}
}
