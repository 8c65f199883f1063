/*
 * Holds one teacher-unavailable entry as a serializable contract of link ID, period ID and reason,
 * copied from a TT_TeacherUnavailable record.
 */
using System.Runtime.Serialization;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Model.Timetabling;

[DataContract]
public class TeacherUnavailable
{
    [DataMember]
    public long LinkID { get; protected internal set; }
    [DataMember]
    public long PeriodID { get; protected internal set; }
    [DataMember]
    public string Reason { get; protected internal set; }

    /// <summary>
    /// Zero IDs and an empty, non-null reason mark an unfilled entry.
    /// </summary>
    public TeacherUnavailable()
    {
        LinkID = 0L;
        PeriodID = 0L;
        Reason = "";
    }
    public TeacherUnavailable(TT_TeacherUnavailable item)
    {
        LinkID = item.ID;
        PeriodID = item.TT_PeriodID;
        Reason = item.Reason;
    }
}
