using System;
using System.Linq;
using System.Runtime.Serialization;
using SelteRia.DBData.Primary.Model;
using DbModel = SelteRia.DBData.Primary.Model;

namespace SelteRia.Model.Timetabling;

/// <summary>
/// Timetabling line on a Timetabling <see cref="TT_File"/>
/// </summary>
[DataContract]
public class TT_Line
{
    /// <summary>
    /// Timetabling <see cref="TT_Line"/> data
    /// </summary>
    private DbModel.TT_Line data;

    /// <summary>
    /// Reading Data on a line made with the parameterless constructor creates a new
    /// database object.
    /// </summary>
    internal DbModel.TT_Line Data
    {
        get
        {
            data ??= new DbModel.TT_Line();
            data.TT_FileID = FileID;
            data.Number = Number;
            data.Name = Name;
            data.Subgrid = Subgrid;
            data.Tag = Tag;
            data.Key = Key;

            return data;
        }
    }

    /// <summary>
    /// Only true for lines built from a stored record or whose Data has been read.
    /// </summary>
    public bool HasData => data != null;

    /// <summary>
    /// Gets the ID of the line - corresponds to <see cref="ClassLine.LineID"/>
    /// </summary>
    [DataMember]
    public long ID { get; protected internal set; }

    /// <summary>
    /// Gets or sets the <see cref="TT_File"/> ID
    /// </summary>
    [DataMember]
    public int FileID { get; set; }

    [DataMember]
    public string Name { get; set; }
    [DataMember]
    public int Number { get; set; }
    [DataMember]
    public int Subgrid { get; set; }
    [DataMember]
    public int Tag { get; set; }

    /// <summary>
    /// Gets or sets the <see cref="TT_Line"/> key
    /// </summary>
    public Guid? Key { get; set; }

    public TT_Line() { }

    /// <summary>
    /// Initializes a new instance of <see cref="TT_Line"/> from a database model
    /// </summary>
    /// <param name="data"></param>
    internal TT_Line(DbModel.TT_Line data)
    {
        ID = data.ID;
        FileID = data.TT_FileID;
        Number = data.Number;
        Name = data.Name;
        Subgrid = data.Subgrid;
        Tag = data.Tag;
        Key = data.Key;

        // Store raw database object
        this.data = data; 
    }
    /// <summary>
    /// Updates the linked data model IDs
    /// </summary>
    internal void RefreshIds()
    {
        // Takes the ID assigned to the stored record after saving.
        ID = data.ID;
    }
}
