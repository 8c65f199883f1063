/*
 * Carries one calendar day with its calendar and archive ids, its order number, its date, the
 * start and end of its cycle, and its day code.
 */
using Newtonsoft.Json;
using System;
using System.Runtime.Serialization;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Model.Daily
{
    [DataContract]
    public class CalendarDay
    {
        [DataMember] public int CalendarID { get; set; }
        [DataMember] public int ArchiveID { get; set; }
        [DataMember] public int DayOrderNo { get; set; }
        [DataMember] public DateTime Date { get; set; }
        [DataMember] public DateTime CycleStart { get; set; }
        [DataMember] public DateTime CycleEnd { get; set; }
        [DataMember] public string DayCode { get; set; }
    }
}
