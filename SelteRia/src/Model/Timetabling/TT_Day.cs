using System;
using System.Linq;
using System.Runtime.Serialization;
using SelteRia.DBData.Primary.Model;
using DbModel = SelteRia.DBData.Primary.Model;

namespace SelteRia.Model.Timetabling;

/// <summary>
/// Timetabling day on a Timetabling <see cref="TT_File"/>
/// </summary>
[DataContract]
public class TT_Day
{
    /// <summary>
    /// Timetabling <see cref="TT_Day"/> data
    /// </summary>
    private DbModel.TT_Day data;

    /// <summary>
    /// Copies the editable properties onto the stored record before returning it; ID is left for
    /// the store to assign.
    /// </summary>
    internal DbModel.TT_Day Data
    {
        get
        {
            if (data == null)
            {
                data = new DbModel.TT_Day();
            }

            data.Key = Key;
            data.TT_FileID = FileID;
            data.Number = Number;
            data.Name = Name;
            data.Code = Code;

            return data;
        }
    }

    /// <summary>
    /// False for a day built with the parameterless constructor until Data is first read.
    /// </summary>
    public bool HasData => data != null;

    /// <summary>
    /// Gets the ID of the <see cref="TT_Day"/>
    /// </summary>
    [DataMember]
    public long ID { get; protected internal set; }

    /// <summary>
    /// Gets or sets the <see cref="TT_File"/> ID
    /// </summary>
    [DataMember]
    public int FileID { get; set; }

    [DataMember]
    public string Code { get; set; }
    [DataMember]
    public string Name { get; set; }
    [DataMember]
    public int Number { get; set; }

    /// <summary>
    /// Gets or sets the <see cref="TT_Day"/> key
    /// </summary>
    public Guid Key { get; set; }

    public TT_Day() { }

    /// <summary>
    /// Initializes a new instance of <see cref="TT_Day"/> from a database model
    /// </summary>
    /// <param name="data"></param>
    internal TT_Day(DbModel.TT_Day data)
    {
        ID = data.ID;
        FileID = data.TT_FileID;
        Number = data.Number;
        Name = data.Name;
        Code = data.Code;
        Key = data.Key;

        // Store raw database object
        this.data = data; 
    }

    /// <summary>
    /// Updates the linked data model IDs
    /// </summary>
    internal void RefreshIds()
    {
        // Throws if called before Data has been read on a new instance, because data is still
        // null.
        ID = data.ID;
    }
}
