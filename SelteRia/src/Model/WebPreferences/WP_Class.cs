using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using detailData = SelteRia.DBData.Primary.Model;

namespace SelteRia.Model.WebPreferences;

/// <summary>
/// API model of a class in a preferences file, mirrored onto its database record.
/// </summary>
[DataContract]
public class WP_Class
{
    private detailData.WP_Class data;
    internal detailData.WP_Class Data
    {
        // Creates the record on first read, then copies every mapped field onto it; ID and
        // RestrictedStudents are not copied, because restrictions are stored as separate records.
        get
        {
            if (data == null) data = new();
            data.WP_FileID = FileID;
            data.WP_SubjectID = SubjectID;
            data.WP_LineID = LineID;
            data.Code = Code;
            data.LessonNumber = LessonNumber;
            data.Number = Number;
            data.MaxStudents = MaxStudents;
            data.TagLevel = TagLevel;
            data.SameLevel = SameLevel;
            data.Subgrid = Subgrid;
            data.TeacherCode = TeacherCode;
            data.RoomCode = RoomCode;
            data.CM_TeacherID = TeacherID;
            data.CM_RoomID = RoomID;
            data.CreatedOn = CreatedOn;
            data.CreatedBy = CreatedBy;
            data.EditedOn = EditedOn;
            data.EditedBy = EditedBy;
            data.RecycledOn = RecycledOn;
            data.RecycledBy = RecycledBy;
            return data;
        }
    }
    /// <summary>
    /// True once a database record is attached, either through the loading constructor or by
    /// reading Data.
    /// </summary>
    public bool HasData
    {
        get
        {
            return data != null;
        }
    }

    /// <summary>
    /// The unique ID of the class.
    /// </summary>
    [DataMember]
    public long ID { get; set; }
    /// <summary>
    /// The unique ID of the WP_File of the class.
    /// </summary>
    [DataMember]
    public int FileID { get; set; }
    /// <summary>
    /// The unique ID of the WP_Subject of the class.
    /// </summary>
    [DataMember]
    public long SubjectID { get; set; }
    /// <summary>
    /// The unique ID of the WP_Line of the class.
    /// </summary>
    [DataMember]
    public long LineID { get; set; }
    /// <summary>
    /// The code of the class used to uniquely identify in the context of the WP_Line.
    /// </summary>
    [DataMember]
    public string Code { get; set; }
    /// <summary>
    /// The number of the lesson for the class.
    /// </summary>
    [DataMember]
    public int LessonNumber { get; set; }
    /// <summary>
    /// The number of the class.
    /// </summary>
    [DataMember]
    public int Number { get; set; }
    /// <summary>
    /// The maximum number of students which the class can contain.
    /// </summary>
    [DataMember]
    public int MaxStudents { get; set; }
    /// <summary>
    /// The tagging level of the class.
    /// </summary>
    [DataMember]
    public int? TagLevel { get; set; }
    /// <summary>
    /// The same level.
    /// </summary>
    [DataMember]
    public int? SameLevel { get; set; }
    /// <summary>
    /// The subgrid style of the class.
    /// </summary>
    [DataMember]
    public int Subgrid { get; set; }
    /// <summary>
    /// The teacher code of the class.
    /// </summary>
    [DataMember]
    public string TeacherCode { get; set; }
    /// <summary>
    /// The room code of the class.
    /// </summary>
    [DataMember]
    public string RoomCode { get; set; }
    /// <summary>
    /// The unique ID of the Teacher of the class.
    /// </summary>
    [DataMember]
    public long? TeacherID { get; set; }
    /// <summary>
    /// The unique ID of the Room of the class.
    /// </summary>
    [DataMember]
    public long? RoomID { get; set; }
    /// <summary>
    /// The IDs of the students who are restricted from joining the class.
    /// </summary>
    [DataMember]
    public IEnumerable<long> RestrictedStudents { get; set; }

    /// <summary>
    /// The date-time on which the WP_Class was created.
    /// </summary>
    [DataMember]
    public DateTime CreatedOn { get; set; }
    /// <summary>
    /// The unique ID of the User who created the WP_Class.
    /// </summary>
    [DataMember]
    public int CreatedBy { get; set; }
    /// <summary>
    /// The date-time on which the WP_Class was last edited.
    /// </summary>
    [DataMember]
    public DateTime EditedOn { get; set; }
    /// <summary>
    /// The unique ID of the User who last edited the WP_Class.
    /// </summary>
    [DataMember]
    public int EditedBy { get; set; }
    /// <summary>
    /// The date-time on which the WP_Class was recycled.
    /// </summary>
    [DataMember]
    public DateTime? RecycledOn { get; set; }
    /// <summary>
    /// The unique ID of the User who recycled the WP_Class.
    /// </summary>
    [DataMember]
    public int? RecycledBy { get; set; }


    public WP_Class() { }
    /// <summary>
    /// Null restrictions leave RestrictedStudents null rather than empty; the Select is deferred
    /// until it is enumerated.
    /// </summary>
    public WP_Class(detailData.WP_Class data, IEnumerable<detailData.WP_RestrictedClass> restrictions)
    {
        ID = data.ID;
        FileID = data.WP_FileID;
        SubjectID = data.WP_SubjectID;
        LineID = data.WP_LineID;
        Code = data.Code;
        LessonNumber = data.LessonNumber;
        Number = data.Number;
        MaxStudents = data.MaxStudents;
        TagLevel = data.TagLevel;
        SameLevel = data.SameLevel;
        Subgrid = data.Subgrid;
        TeacherCode = data.TeacherCode;
        RoomCode = data.RoomCode;
        TeacherID = data.CM_TeacherID;
        RoomID = data.CM_RoomID;
        RestrictedStudents = restrictions != null ? restrictions.Select(a => a.WP_StudentID) : null;
        // Stored dates are marked as UTC so they serialize with that kind; the value itself does
        // not change.
        CreatedOn = DateTime.SpecifyKind(data.CreatedOn, DateTimeKind.Utc);
        CreatedBy = data.CreatedBy;
        EditedOn = DateTime.SpecifyKind(data.EditedOn, DateTimeKind.Utc);
        EditedBy = data.EditedBy;
        RecycledOn = data.RecycledOn.HasValue ? DateTime.SpecifyKind(data.RecycledOn.Value, DateTimeKind.Utc) : null;
        RecycledBy = data.RecycledBy;
        // Keeps the source record so Data updates the same entity and RefreshIDs can read its ID
        // back.
        this.data = data;
    }

    /// <summary>
    /// Copies the ID from the record after it is saved; throws if no record is attached.
    /// </summary>
    public void RefreshIDs()
    {
        ID = data.ID;
    }

    /// <summary>
    /// Adds the student of one more restriction row of this class; a null row adds nothing.
    /// </summary>
    public void AddRestrict(detailData.WP_RestrictedClass restriction)
    {
        if (restriction != null)
            RestrictedStudents = (RestrictedStudents ?? Enumerable.Empty<long>()).Append(restriction.WP_StudentID).ToArray();
    }
}
