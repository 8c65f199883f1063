/*
 * Serializable copy of a TT_CourseRoom record: its own ID becomes LinkID, and its room ID and
 * lesson priority string are copied as they are, while the parameterless constructor gives zeros
 * and an empty priority.
 */
using System.Runtime.Serialization;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Model.Timetabling;

[DataContract]
public class CourseRoom
{
    [DataMember]
    public long LinkID { get; protected internal set; }
    [DataMember]
    public long RoomID { get; protected internal set; }
    [DataMember]
    public string LessonPriority { get; protected internal set; }

    public CourseRoom()
    {
        this.LinkID = 0;
        this.RoomID = 0;
        this.LessonPriority = "";
    }

    public CourseRoom(TT_CourseRoom item)
    {
        this.LinkID = item.ID;
        this.RoomID = item.TT_RoomID;
        this.LessonPriority = item.LessonPriority;
    }
}
