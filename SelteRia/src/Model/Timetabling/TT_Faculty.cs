using System;
using System.Linq;
using System.Runtime.Serialization;
using SelteRia.DBData.Primary.Model;
using DbModel = SelteRia.DBData.Primary.Model;

namespace SelteRia.Model.Timetabling;

/// <summary>
/// Timetabling faculty on a Timetabling <see cref="TT_File"/>
/// </summary>
[DataContract]
public class TT_Faculty : NORLAVEX_Faculty
{
    /// <summary>
    /// Timetabling <see cref="TT_Faculty"/> data
    /// </summary>
    private DbModel.TT_Faculty data;

    /// <summary>
    /// Unlike most items, ID is copied back onto the record, so a new faculty sends its current ID,
    /// which is 0 unless set.
    /// </summary>
    internal DbModel.TT_Faculty Data
    {
        get
        {
            if (data == null)
            {
                data = new DbModel.TT_Faculty();
            }

            data.ID = ID;
            data.TT_FileID = FileID;
            data.TT_FacultyID = ParentID;
            data.CreatedOn = CreatedOn;
            data.CreatedBy = CreatedBy;
            data.EditedOn = EditedOn;
            data.EditedBy = EditedBy;
            data.RecycledOn = RecycledOn;
            data.RecycledBy = RecycledBy;
            // The base faculty data is attached to the record so both are saved together.
            data.Faculty = FacultyData;

            return data;
        }
    }

    /// <summary>
    /// False until Data is read or a stored record is passed in.
    /// </summary>
    public bool HasData => data != null;

    /// <summary>
    /// Gets the ID the <see cref="TT_Faculty"/>
    /// </summary>
    [DataMember]
    public long ID { get; protected internal set; }

    /// <summary>
    /// Gets or sets the <see cref="NORLAVEX_Faculty"/> ID
    /// </summary>
    [DataMember]
    public int FacultyID { get; set; }

    /// <summary>
    /// Gets or sets the parent <see cref="TT_Faculty"/> ID
    /// </summary>
    [DataMember]
    public long? ParentID { get; set; }

    /// <summary>
    /// Gets or sets the <see cref="TT_File"/> ID
    /// </summary>
    [DataMember]
    public int FileID { get; set; }

    #region "Metadata"

    [DataMember]
    public override DateTime CreatedOn { get; set; }
    [DataMember]
    public override int CreatedBy { get; set; }
    [DataMember]
    public override DateTime EditedOn { get; set; }
    [DataMember]
    public override int EditedBy { get; set; }

    [DataMember]
    public override DateTime? RecycledOn { get; internal set; }
    [DataMember]
    public override int? RecycledBy { get; internal set; }

    #endregion

    public TT_Faculty() { }

    /// <summary>
    /// Initializes a new instance of <see cref="TT_Faculty"/> from a database model
    /// </summary>
    /// <param name="data"></param>
    public TT_Faculty(DbModel.TT_Faculty data) : base(data.Faculty)
    {
        ID = data.ID;
        FacultyID = data.Faculty.ID;
        FileID = data.TT_FileID;
        ParentID = data.TT_FacultyID;

        // Created and edited dates are marked UTC because the store returns unspecified Kind.
        CreatedOn = DateTime.SpecifyKind(data.CreatedOn, DateTimeKind.Utc);
        CreatedBy = data.CreatedBy;
        EditedOn = DateTime.SpecifyKind(data.EditedOn, DateTimeKind.Utc);
        EditedBy = data.EditedBy;
        RecycledOn = data.RecycledOn.HasValue ? DateTime.SpecifyKind(data.RecycledOn.Value, DateTimeKind.Utc) : null;
        RecycledBy = data.RecycledBy;

        // Store raw database object
        this.data = data; 
    }

    /// <summary>
    /// Updates the linked data model IDs
    /// </summary>
    internal void RefreshIDs()
    {
        // The base refresh runs first, then this class reads its own record and the faculty ID
        // assigned on save.
        RefreshIds();
        ID = data.ID;
        FacultyID = data.Faculty.ID;
    }
}
