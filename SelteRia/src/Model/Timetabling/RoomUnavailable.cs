/*
 * Holds one room-unavailable entry as a serializable contract of link ID, period ID and reason,
 * built either empty or by copying a TT_RoomUnavailable record.
 */
using System.Runtime.Serialization;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Model.Timetabling;

[DataContract]
public class RoomUnavailable
{
    [DataMember]
    public long LinkID { get; protected internal set; }
    [DataMember]
    public long PeriodID { get; protected internal set; }
    [DataMember]
    public string Reason { get; protected internal set; }

    public RoomUnavailable()
    {
        LinkID = 0L;
        PeriodID = 0L;
        Reason = "";
    }
    public RoomUnavailable(TT_RoomUnavailable item)
    {
        // LinkID takes the record's own ID; the record is not kept, so later changes to it do not
        // reach this object.
        LinkID = item.ID;
        PeriodID = item.TT_PeriodID;
        Reason = item.Reason;
    }
}
