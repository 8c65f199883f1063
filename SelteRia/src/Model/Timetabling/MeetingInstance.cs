/*
 * Serializable copy of a TT_MeetingInstance record: its own ID becomes LinkID, and its period ID
 * and its nullable room ID are copied as they are, so a record with no room keeps RoomID null,
 * which is also the default.
 */
using System.Runtime.Serialization;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Model.Timetabling;

[DataContract]
public class MeetingInstance
{
    [DataMember]
    public long LinkID { get; protected internal set; }
    [DataMember]
    public long PeriodID { get; protected internal set; }
    [DataMember]
    public long? RoomID { get; protected internal set; }

    public MeetingInstance()
    {
        this.LinkID = 0;
        this.PeriodID = 0;
        this.RoomID = null;
    }

    public MeetingInstance(TT_MeetingInstance item)
    {
        this.LinkID = item.ID;
        this.PeriodID = item.TT_PeriodID;
        this.RoomID = item.TT_RoomID;
    }
}
