/*
 * Carries one teacher clash found for a calendar activity on a given day and period, with the
 * clashing record ids, an activity flag and a message.
 */
using System.Runtime.Serialization;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Model.Daily
{
    [DataContract]
    public class CalendarActivityTeacherClash
    {
        [DataMember] public string TeacherCode { get; set; }
        [DataMember] public string DayCode { get; set; }
        [DataMember] public string PeriodCode { get; set; }
        [DataMember] public int ClashRecordID { get; set; }
        [DataMember] public int ClashDayRecordID { get; set; }
        [DataMember] public bool IsActivity { get; set; }
        [DataMember] public string Message { get; set; }
    }
}
