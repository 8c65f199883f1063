using System;
using System.Linq;
using System.Runtime.Serialization;
using SelteRia.DBData.Primary.Model;
using DbModel = SelteRia.DBData.Primary.Model;

namespace SelteRia.Model.Timetabling;

/// <summary>
/// Timetabling file
/// </summary>
[DataContract]
public class TT_File
{
    /// <summary>
    /// Timetabling file data
    /// </summary>
    private DbModel.TT_File data;

    /// <summary>
    /// Copies every property, ID included, onto the stored record before returning it; a new record
    /// is created on first access.
    /// </summary>
    internal DbModel.TT_File Data
    {
        get
        {
            if(data == null)
            {
                data = new DbModel.TT_File();
            }

            data.ID = ID;
            data.SchoolID = SchoolID;
            data.TDFID = TDFID;
            data.Key = Key;
            data.Name = Name;
            data.CycleLength = CycleLength;
            // Start and end dates are saved and loaded without any change of Kind, unlike the
            // audit dates.
            data.StartDate = StartDate;
            data.EndDate = EndDate;
            data.CreatedOn = CreatedOn;
            data.CreatedBy = CreatedBy;
            data.EditedOn = EditedOn;
            data.EditedBy = EditedBy;
            data.RecycledBy = RecycledBy;
            data.RecycledOn = RecycledOn;

            return data;
        }
    }

    /// <summary>
    /// False for a file built in memory until Data is read.
    /// </summary>
    public bool HasData => data != null;

    /// <summary>
    /// Gets the ID of the Timetabling <see cref="TT_File"/>
    /// </summary>
    [DataMember]
    public int ID { get; set; }

    /// <summary>
    /// Gets or sets the SchoolAdmin school ID. Same as TDFID. Use for loading.
    /// </summary>
    [DataMember]
    public int SchoolID { get; set; }

    /// <summary>
    /// Gets or sets the TDF ID. Same as SchoolID. Use for visualisation.
    /// </summary>
    /// <remarks>
    /// <list type="bullet">
    /// <item><description>Use this for any TDF calls</description></item>
    /// <item><description>TDF calls should get TDFID from this (not SchoolID)</description></item>
    /// </list>
    /// </remarks>
    [DataMember]
    public int? TDFID { get; set; }

    /// <summary>
    /// Gets or sets the Timetabling <see cref="TT_File"/> key
    /// </summary>
    [DataMember]
    public Guid Key { get; set; }

    /// <summary>
    /// Gets or sets the name of the <see cref="TT_File"/>
    /// </summary>
    [DataMember]
    public string Name { get; set; }

    /// <summary>
    /// The length of the SDD cycle for this timetable file - use this as the 'CycleLength' argument when interacting with AdvancedDataService
    /// </summary>
    [DataMember]
    public int CycleLength { get; set; }

    /// <summary>
    /// The start date of the SDD timetabling cycle.
    /// </summary>
    [DataMember]
    public DateTime StartDate { get; set; }

    /// <summary>
    /// The end date of the SDD timetabling cycle.
    /// </summary>
    [DataMember]
    public DateTime EndDate { get; set; }

    /// <summary>
    /// Gets the date the <see cref="TT_File"/> was created on.
    /// </summary>
    [DataMember]
    public DateTime CreatedOn { get; protected internal set; }

    /// <summary>
    /// Gets the ID of the staff member that created the <see cref="TT_File"/>.
    /// </summary>
    [DataMember]
    public int CreatedBy { get; protected internal set; }

    /// <summary>
    /// Gets the date the <see cref="TT_File"/> was last edited on.
    /// </summary>
    [DataMember]
    public DateTime EditedOn { get; protected internal set; }

    /// <summary>
    /// Gets the ID of the staff member that edited the <see cref="TT_File"/> last.
    /// </summary>
    [DataMember]
    public int EditedBy { get; protected internal set; }

    /// <summary>
    /// Gets or sets the ID of the staff member that recycled the <see cref="TT_File"/>.
    /// </summary>
    [DataMember]
    public int? RecycledBy { get; set; }

    /// <summary>
    /// Gets or sets the date the <see cref="TT_File"/> was recycled on.
    /// </summary>
    [DataMember]
    public DateTime? RecycledOn { get; set; }

    public TT_File() { }

    /// <summary>
    /// Initializes a new instance of <see cref="TT_File"/> from a database model
    /// </summary>
    /// <param name="data"></param>
    internal TT_File(DbModel.TT_File data)
    {
        ID = data.ID;
        SchoolID = data.SchoolID;
        TDFID = data.TDFID;
        Key = data.Key;
        Name = data.Name;
        CycleLength = data.CycleLength;
        StartDate = data.StartDate;
        EndDate = data.EndDate;
        // Audit dates are marked UTC because the store returns unspecified Kind.
        CreatedOn = DateTime.SpecifyKind(data.CreatedOn, DateTimeKind.Utc);
        CreatedBy = data.CreatedBy;
        EditedOn = DateTime.SpecifyKind(data.EditedOn, DateTimeKind.Utc);
        EditedBy = data.EditedBy;
        RecycledBy = data.RecycledBy;
        RecycledOn = data.RecycledOn.HasValue ? DateTime.SpecifyKind(data.RecycledOn.Value, DateTimeKind.Utc) : null;

        // Store raw database object
        this.data = data; 
    }

    /// <summary>
    /// Updates the linked data model IDs
    /// </summary>
    internal void RefreshIds()
    {
        // Throws if data is null, meaning the file was neither loaded nor read through Data.
        ID = data.ID;
    }
}
