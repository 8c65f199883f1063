using System;
using System.Linq;
using System.Runtime.Serialization;
using SelteRia.DBData.Primary.Model;
using DbModel = SelteRia.DBData.Primary.Model;

namespace SelteRia.Model.Timetabling;

/// <summary>
/// Timetabling field on a Timetabling <see cref="TT_File"/>
/// </summary>
[DataContract]
public class TT_Field
{
    /// <summary>
    /// Timetabling <see cref="TT_Field"/> data
    /// </summary>
    private DbModel.TT_Field data;

    /// <summary>
    /// Copies properties onto the stored record, including ID, so a new field sends whatever ID was
    /// set here.
    /// </summary>
    internal DbModel.TT_Field Data
    {
        get
        {
            if (data == null)
                data = new DbModel.TT_Field();

            data.ID = ID;
            data.TT_FileID = FileID;
            data.Type = Type;
            data.Name = Name;
            data.CreatedOn = CreatedOn;
            data.CreatedBy = CreatedBy;
            data.EditedOn = EditedOn;
            data.EditedBy = EditedBy;
            data.RecycledBy = RecycledBy;
            // Dates go back with their current Kind; only loading marks them UTC.
            data.RecycledOn = RecycledOn;

            return data;
        }
    }

    public bool HasData => data != null;

    /// <summary>
    /// Gets the ID of the Timetabling <see cref="TT_Field"/>
    /// </summary>
    [DataMember]
    public long ID { get; set; }

    /// <summary>
    /// Gets or sets the <see cref="TT_File"/> ID
    /// </summary>
    [DataMember]
    public int FileID { get; set; }

    /// <summary>
    /// The type of field, see <see cref="FieldType"/> enum
    /// </summary>
    [DataMember]
    public int Type { get; set; }

    /// <summary>
    /// Gets or sets the name of the <see cref="TT_Field"/>
    /// </summary>
    [DataMember]
    public string Name { get; set; }

    #region "Metadata"

    /// <summary>
    /// Gets the date the <see cref="TT_Field"/> was created on.
    /// </summary>
    [DataMember]
    public DateTime CreatedOn { get; protected internal set; }

    /// <summary>
    /// Gets the ID of the staff member that created the <see cref="TT_Field"/>.
    /// </summary>
    [DataMember]
    public int CreatedBy { get; protected internal set; }

    /// <summary>
    /// Gets the date the <see cref="TT_Field"/> was last edited on.
    /// </summary>
    [DataMember]
    public DateTime EditedOn { get; protected internal set; }

    /// <summary>
    /// Gets the ID of the staff member that edited the <see cref="TT_Field"/> last.
    /// </summary>
    [DataMember]
    public int EditedBy { get; protected internal set; }

    /// <summary>
    /// Gets or sets the ID of the staff member that recycled the <see cref="TT_Field"/>.
    /// </summary>
    [DataMember]
    public int? RecycledBy { get; set; }

    /// <summary>
    /// Gets or sets the date the <see cref="TT_Field"/> was recycled on.
    /// </summary>
    [DataMember]
    public DateTime? RecycledOn { get; set; }

    #endregion

    public TT_Field() { }

    /// <summary>
    /// Initializes a new instance of <see cref="TT_Field"/> from a database model
    /// </summary>
    /// <param name="data"></param>
    internal TT_Field(DbModel.TT_Field data)
    {
        ID = data.ID;
        FileID = data.TT_FileID;
        Type = data.Type;
        // Leading and trailing spaces are trimmed on load, so a name such as "  Room " becomes
        // "Room"; Data then writes the trimmed value back on save. Null stays null.
        Name = data.Name != null ? data.Name.Trim() : data.Name;
        // Marked UTC because stored values come back with unspecified Kind.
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
        ID = data.ID;
    }

    /// <summary>
    /// Values of Type; Teacher is 1, and other numbers have no named member here.
    /// </summary>
    [DataContract]
    public enum FieldType
    {
        /// <summary>
        /// Teacher
        /// </summary>
        [EnumMember]Teacher = 1,
    }
}
