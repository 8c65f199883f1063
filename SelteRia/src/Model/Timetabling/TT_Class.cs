using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using SelteRia.DBData.Primary.Model;
using DbModel = SelteRia.DBData.Primary.Model;

namespace SelteRia.Model.Timetabling;

/// <summary>
/// Timetabling class on a Timetabling <see cref="TT_File"/>
/// </summary>
[DataContract]
public class TT_Class
{
    /// <summary>
    /// Timetabling <see cref="TT_Class"/> data
    /// </summary>
    private DbModel.TT_Class data;

    /// <summary>
    /// Copies every editable property onto the stored record before returning it, so changes made
    /// here reach the record on save. A new record is created on first access when none was loaded.
    /// </summary>
    internal DbModel.TT_Class Data
    {
        get
        {
            if(data == null)
            {
                data = new DbModel.TT_Class();
            }

            // ID is not copied back, so a new record keeps its default ID until the store assigns
            // one.
            data.TT_FileID = FileID;
            data.TT_SubjectID = SubjectID;
            data.Key = Key;
            data.Code = Code;
            data.Name = Name;
            data.BOSCode1 = BOSCode1;
            data.BOSCode2 = BOSCode2;
            data.BOSCode3 = BOSCode3;
            data.Order = Order;
            data.RecycledBy = RecycledBy;
            // RecycledOn is written back with whatever Kind it holds; the UTC marking happens only
            // on load.
            data.RecycledOn = RecycledOn;

            return data;
        }
    }

    /// <summary>
    /// False until Data is read or a stored record is passed in, so it separates loaded or
    /// materialised items from purely new ones.
    /// </summary>
    public bool HasData => data != null;

    /// <summary>
    /// Gets the ID the <see cref="TT_Class"/>
    /// </summary>
    [DataMember]
    public long ID { get; protected internal set; }

    /// <summary>
    /// Gets or sets the <see cref="TT_File"/> ID
    /// </summary>
    [DataMember]
    public int FileID { get; set; }

    /// <summary>
    /// Gets or sets the <see cref="TT_Subject"/> ID
    /// </summary>
    [DataMember]
    public long SubjectID { get; set; }

    [DataMember]
    public string Code { get; set; }
    [DataMember]
    public string Name { get; set; }
    [DataMember]
    public string BOSCode1 { get; set; }
    [DataMember]
    public string BOSCode2 { get; set; }
    [DataMember]
    public string BOSCode3 { get; set; }
    [DataMember]
    public int Order { get; set; }

    /// <summary>
    /// Gets or sets the <see cref="TT_Class"/> key
    /// </summary>
    public Guid? Key { get; set; }

    [DataMember]
    public int? RecycledBy { get; internal set; }
    [DataMember]
    public DateTime? RecycledOn { get; internal set; }

    #region "Links to other Data Models"

    /// <summary>
    /// Gets the collection of <see cref="ClassStudent"/> assigned to this <see cref="TT_Class"/>
    /// </summary>
    [DataMember]
    public List<ClassStudent> Students { get; protected internal set; }
    /// <summary>
    /// Gets the collection of <see cref="ClassLine"/> assigned to this <see cref="TT_Class"/>
    /// </summary>
    [DataMember]
    public List<ClassLine> Lines { get; protected internal set; }

    #endregion

    /// <summary>
    /// Lists start empty so callers can add students and lines without null checks.
    /// </summary>
    public TT_Class() : base()
    {
        Students = new List<ClassStudent>();
        Lines = new List<ClassLine>();
    }

    /// <summary>
    /// Initializes a new instance of <see cref="TT_Class"/> from a database model
    /// </summary>
    /// <param name="data"></param>
    /// <param name="students"></param>
    /// <param name="lines"></param>
    internal TT_Class(DbModel.TT_Class data, IEnumerable<TT_ClassStudent> students, IEnumerable<TT_ClassLine> lines) : this()
    {
        // The chained constructor already created these lists; they are recreated here with the
        // same empty result.
        Students = new List<ClassStudent>();
        Lines = new List<ClassLine>();

        Key = data.Key;
        ID = data.ID;
        FileID = data.TT_FileID;
        SubjectID = data.TT_SubjectID;
        Code = data.Code;
        Name = data.Name;
        BOSCode1 = data.BOSCode1;
        BOSCode2 = data.BOSCode2;
        BOSCode3 = data.BOSCode3;
        Order = data.Order;
        RecycledBy = data.RecycledBy;
        // The store returns DateTime values with unspecified Kind; marking them UTC keeps
        // consumers from treating them as local time.
        RecycledOn = data.RecycledOn.HasValue ? DateTime.SpecifyKind(data.RecycledOn.Value, DateTimeKind.Utc) : null;

        foreach (var student in students)
            Students.Add(new ClassStudent(student));

        foreach (var line in lines)
            Lines.Add(new ClassLine(line));

        // Store raw database object
        this.data = data;
    }

    /// <summary>
    /// Initializes a new instance of <see cref="TT_Class"/> from a database model
    /// </summary>
    /// <param name="data"></param>
    internal TT_Class(DbModel.TT_Class data) : this()
    {
        Key = data.Key;
        ID = data.ID;
        FileID = data.TT_FileID;
        SubjectID = data.TT_SubjectID;
        Code = data.Code;
        Name = data.Name;
        BOSCode1 = data.BOSCode1;
        BOSCode2 = data.BOSCode2;
        BOSCode3 = data.BOSCode3;
        Order = data.Order;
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
        // FileID is refreshed too, since a class saved together with a new file only learns the
        // file's ID after saving.
        ID = data.ID;
        FileID = data.TT_FileID;
    }
}
