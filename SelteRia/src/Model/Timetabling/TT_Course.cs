using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using SelteRia.DBData.Primary.Model;
using DbModel = SelteRia.DBData.Primary.Model;

namespace SelteRia.Model.Timetabling;

/// <summary>
/// Timetabling course on a Timetabling <see cref="TT_File"/>
/// </summary>
[DataContract]
public class TT_Course
{
    /// <summary>
    /// Timetabling <see cref="TT_Course"/> data
    /// </summary>
    private DbModel.TT_Course data;

    /// <summary>
    /// Copies the editable properties onto the stored record before returning it, and creates a new
    /// record when none was loaded.
    /// </summary>
    internal DbModel.TT_Course Data
    {
        get
        {
            if (data == null)
            {
                data = new DbModel.TT_Course();
            }

            // A null key gets a fresh Guid on every access while Key stays null, so two reads of
            // Data can write different keys; set Key first if it must be stable.
            data.Key = Key ?? Guid.NewGuid();
            data.TT_FileID = FileID;
            data.TT_ClassID = ClassID;
            data.TT_RollClassGroupID = RollClassGroupID;
            data.ShareTeachers = ShareTeachers;
            data.ShareRooms = ShareRooms;
            data.Row = Row;
            data.RecycledOn = RecycledOn;
            data.RecycledBy = RecycledBy;

            return data;
        }
    }

    /// <summary>
    /// Whether or not this <see cref="TT_Course"/> has data attached to it
    /// </summary>
    public bool HasData => data != null;

    /// <summary>
    /// Gets the ID the <see cref="TT_Course"/>
    /// </summary>
    [DataMember]
    public long ID { get; protected internal set; }

    /// <summary>
    /// Gets or sets the <see cref="TT_File"/> ID
    /// </summary>
    [DataMember]
    public int FileID { get; set; }

    /// <summary>
    /// Gets or sets the <see cref="TT_Class"/> ID
    /// </summary>
    [DataMember]
    public long? ClassID { get; set; }

    /// <summary>
    /// Not nullable, so every course must belong to a roll class group, while ClassID may be null.
    /// </summary>
    [DataMember]
    public long RollClassGroupID { get; set; }
    [DataMember]
    public bool ShareTeachers { get; set; }
    [DataMember]
    public bool ShareRooms { get; set; }
    [DataMember]
    public int Row { get; set; }

    /// <summary>
    /// Gets or sets the <see cref="TT_Course"/> key
    /// </summary>
    public Guid? Key { get; set; }
    [DataMember]
    public DateTime? RecycledOn { get; protected internal set; }
    [DataMember]
    public int? RecycledBy { get; protected internal set; }

    #region "Links to other Data Models"

    /// <summary>
    /// Gets the collection of <see cref="CourseInstance"/> assigned to this <see cref="TT_Course"/>
    /// </summary>
    [DataMember]
    public List<CourseInstance> Instances { get; protected internal set; }
    /// <summary>
    /// Gets the collection of <see cref="CourseTeacher"/> assigned to this <see cref="TT_Course"/>
    /// </summary>
    [DataMember]
    public List<CourseTeacher> Teachers { get; protected internal set; }
    /// <summary>
    /// Gets the collection of <see cref="CourseRoom"/> assigned to this <see cref="TT_Course"/>
    /// </summary>
    [DataMember]
    public List<CourseRoom> Rooms { get; protected internal set; }
    #endregion

    /// <summary>
    /// Empty lists so new courses can take instances, teachers and rooms without null checks.
    /// </summary>
    public TT_Course() : base()
    {
        Instances = new List<CourseInstance>();
        Teachers = new List<CourseTeacher>();
        Rooms = new List<CourseRoom>();
    }

    /// <summary>
    /// Initializes a new instance of <see cref="TT_Course"/> from a database model
    /// </summary>
    /// <param name="data"></param>
    /// <param name="instances"></param>
    /// <param name="teachers"></param>
    /// <param name="rooms"></param>
    internal TT_Course(DbModel.TT_Course data, IEnumerable<TT_CourseInstance> instances, IEnumerable<TT_CourseTeacher> teachers, IEnumerable<TT_CourseRoom> rooms)
    {
        Instances = new List<CourseInstance>();
        Teachers = new List<CourseTeacher>();
        Rooms = new List<CourseRoom>();

        ID = data.ID;
        FileID = data.TT_FileID;
        ClassID = data.TT_ClassID;
        RollClassGroupID = data.TT_RollClassGroupID;
        ShareTeachers = data.ShareTeachers;
        ShareRooms = data.ShareRooms;
        Row = data.Row;
        Key = data.Key;
        // Marked UTC because the store returns DateTime values with unspecified Kind.
        RecycledOn = data.RecycledOn.HasValue ? DateTime.SpecifyKind(data.RecycledOn.Value, DateTimeKind.Utc) : null;
        RecycledBy = data.RecycledBy;

        foreach (var instance in instances)
            Instances.Add(new CourseInstance(instance));

        foreach (var teacher in teachers)
            Teachers.Add(new CourseTeacher(teacher));

        foreach (var room in rooms)
            Rooms.Add(new CourseRoom(room));

        // Store raw database object
        this.data = data; 
    }

    /// <summary>
    /// Updates the linked data model IDs
    /// </summary>
    internal void RefreshIds()
    {
        // Only ID is refreshed; FileID stays as set before saving.
        ID = data.ID;
    }
}
