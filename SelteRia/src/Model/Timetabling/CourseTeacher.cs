/*
 * Serializable pair of IDs: LinkID takes a TT_CourseTeacher record's own ID and TeacherID takes
 * its TT_TeacherID, while the parameterless constructor sets both to zero.
 */
using System.Runtime.Serialization;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Model.Timetabling;

[DataContract]
public class CourseTeacher
{
    [DataMember]
    public long LinkID { get; protected internal set; }
    [DataMember]
    public long TeacherID { get; protected internal set; }

    public CourseTeacher()
    {
        this.LinkID = 0;
        this.TeacherID = 0;
    }

    public CourseTeacher(TT_CourseTeacher item)
    {
        this.LinkID = item.ID;
        this.TeacherID = item.TT_TeacherID;
    }
}
