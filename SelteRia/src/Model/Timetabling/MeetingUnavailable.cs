/*
 * Serializable copy of a TT_MeetingUnavailable record: its own ID becomes LinkID, and its period
 * ID and reason text are copied as they are, while the parameterless constructor gives zero IDs
 * and an empty reason.
 */
using System.Runtime.Serialization;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Model.Timetabling;

[DataContract]
public class MeetingUnavailable
{
    [DataMember]
    public long LinkID { get; protected internal set; }
    [DataMember]
    public long PeriodID { get; protected internal set; }
    [DataMember]
    public string Reason { get; protected internal set; }

    public MeetingUnavailable()
    {
        this.LinkID = 0;
        this.PeriodID = 0;
        this.Reason = "";
    }

    public MeetingUnavailable(TT_MeetingUnavailable item)
    {
        this.LinkID = item.ID;
        this.PeriodID = item.TT_PeriodID;
        this.Reason = item.Reason;
    }
}
