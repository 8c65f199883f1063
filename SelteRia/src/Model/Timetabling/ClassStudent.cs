/*
 * Serializable copy of a TT_ClassStudent record: the record's own ID becomes LinkID, and its
 * student ID, lesson type and lesson priority are copied as they are, while the parameterless
 * constructor gives zeros and empty strings.
 */
using System.Runtime.Serialization;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Model.Timetabling;

[DataContract]
public class ClassStudent
{
    [DataMember]
    public long LinkID { get; protected internal set; }
    /// <summary>
    /// The setter is only protected, unlike the other properties here, so from outside the class
    /// and its subclasses the value can come only from a constructor.
    /// </summary>
    [DataMember]
    public long StudentID { get; protected set; }
    [DataMember]
    public string LessonType { get; protected internal set; }
    [DataMember]
    public string LessonPriority { get; protected internal set; }

    public ClassStudent()
    {
        this.LinkID = 0;
        this.StudentID = 0;
        this.LessonType = "";
        this.LessonPriority = "";
    }

    public ClassStudent(TT_ClassStudent item)
    {
        this.LinkID = item.ID;
        this.StudentID = item.TT_StudentID;
        this.LessonType = item.LessonType;
        this.LessonPriority = item.LessonPriority;
    }
}
