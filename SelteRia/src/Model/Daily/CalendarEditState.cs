using System;
using System.Runtime.Serialization;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Model.Daily
{
    /// <summary>
    /// LastEdit and NumberOfRecords together describe the edit state of a calendar.
    /// </summary>
    [DataContract]
    public class CalendarEditState
    {
        [DataMember] public DateTime LastEdit { get; set; }
        [DataMember] public int NumberOfRecords { get; set; }
    }
}
