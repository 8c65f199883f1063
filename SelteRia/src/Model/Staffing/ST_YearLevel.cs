/*
 * Maps a year level in a staffing file to and from an ST_YearLevel row. The constructor keeps the
 * row, and Data copies the current values, ID included, back onto it or onto a new row. Audit
 * dates are copied as read, without the UTC relabelling used by the other models.
 */
using System;
using System.Runtime.Serialization;
using DB = SelteRia.DBData.Primary.Model;

namespace SelteRia.Model.Staffing;

[DataContract]
public class ST_YearLevel
{
    /// <summary>
    /// Declared nullable but never returns null, since a missing row is created. It also writes ID,
    /// so a model made with the parameterless constructor puts key 0 on its new row.
    /// </summary>
    internal DB.ST_YearLevel? Data
    {
        get
        {
            if (item is null)
                item = new();

            item.ID = ID;
            item.Code = Code;
            item.Order = Order;
            item.ST_FileID = ST_FileID;

            item.CreatedOn = CreatedOn;
            item.CreatedBy = CreatedBy;
            item.EditedOn = EditedOn;
            item.EditedBy = EditedBy;
            item.RecycledOn = RecycledOn;
            item.RecycledBy = RecycledBy;

            return item;
        }
    }
    public bool HasData => item is not null;
    [DataMember]
    public long ID { get; protected internal set; }
    [DataMember]
    public int ST_FileID { get; protected internal set; }
    [DataMember]
    public string? Code { get; set; }
    [DataMember]
    public int Order { get; set; }

    [DataMember]
    public DateTime CreatedOn { get; protected internal set; }
    [DataMember]
    public int CreatedBy { get; protected internal set; }
    [DataMember]
    public DateTime EditedOn { get; protected internal set; }
    [DataMember]
    public int EditedBy { get; protected internal set; }
    [DataMember]
    public DateTime? RecycledOn { get; protected internal set; }
    [DataMember]
    public int? RecycledBy { get; protected internal set; }

    private DB.ST_YearLevel? item;
    public ST_YearLevel()
    {
    }
    public ST_YearLevel(DB.ST_YearLevel item)
    {
        ID = item.ID;
        Code = item.Code;
        Order = item.Order;
        ST_FileID = item.ST_FileID;

        // Dates keep the Kind they were read with.
        CreatedOn = item.CreatedOn;
        CreatedBy = item.CreatedBy;
        EditedOn = item.EditedOn;
        EditedBy = item.EditedBy;
        RecycledOn = item.RecycledOn;
        RecycledBy = item.RecycledBy;

        this.item = item;
    }
    /// <summary>
    /// Needs the kept row, from the constructor or Data; otherwise the null-forgiving dereference
    /// throws.
    /// </summary>
    public void RefreshIDs()
    {
        ID = item!.ID;
    }
}
