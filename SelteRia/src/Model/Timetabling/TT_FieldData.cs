using System;
using System.Linq;
using System.Runtime.Serialization;
using SelteRia.DBData.Primary.Model;
using DbModel = SelteRia.DBData.Primary.Model;

namespace SelteRia.Model.Timetabling;

/// <summary>
/// Timetabling field data on a Timetabling <see cref="TT_File"/>
/// </summary>
[DataContract]
public class TT_FieldData
{
    /// <summary>
    /// Timetabling <see cref="TT_FieldData"/> data
    /// </summary>
    private DbModel.TT_FieldData data;

    /// <summary>
    /// Only FieldID, ParentID and Value are written back; Type and Name are display values and are
    /// never saved.
    /// </summary>
    internal DbModel.TT_FieldData Data
    {
        get
        {
            if (data == null)
            {
                data = new DbModel.TT_FieldData();
            }

            data.FieldID = FieldID;
            // The ID of the item the value belongs to, for example a teacher when the field type
            // is Teacher.
            data.ParentID = ParentID;
            data.Value = Value;

            return data;
        }
    }
    public bool HasData => data != null;

    /// <summary>
    /// Gets or sets the Timetabling <see cref="TT_Field"/> ID
    /// </summary>
    [DataMember]
    public long FieldID { get; set; }

    /// <summary>
    /// Gets or sets the parent ID
    /// </summary>
    [DataMember]
    public long ParentID { get; set; }

    /// <summary>
    /// Gets or sets the Timetabling value of the <see cref="TT_Field"/>
    /// </summary>
    [DataMember]
    public string Value { get; set; }

    /// <summary>
    /// Gets or sets the type of the <see cref="TT_Field"/>
    /// </summary>
    [DataMember]
    public int Type { get; set; }

    /// <summary>
    /// Gets or sets the name of the <see cref="TT_Field"/>
    /// </summary>
    [DataMember]
    public string Name { get; set; }

    public TT_FieldData() { }

    /// <summary>
    /// Initializes a new instance of <see cref="TT_FieldData"/> from a database model
    /// </summary>
    /// <param name="data"></param>
    internal TT_FieldData(DbModel.TT_FieldData data)
    {
        // Type and Name stay at their defaults here.
        FieldID = data.FieldID;
        ParentID = data.ParentID;
        Value = data.Value;

        // Store raw database object
        this.data = data; 
    }
}
