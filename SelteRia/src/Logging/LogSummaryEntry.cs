/*
 * One display line of the log summary: when an action happened, who took it, a ready-made message,
 * a numeric DataID, and two flags that stay false unless set.
 */
using System;
using System.Runtime.Serialization;

namespace SelteRia.Logging
{
    [DataContract]
    public class LogSummaryEntry
    {
        [DataMember]
        public DateTime ActionDate { get; set; }
        [DataMember]
        public String Username { get; set; }
        [DataMember]
        public Boolean IsNew { get; set; }
        [DataMember]
        public Boolean IsDeleted { get; set; }
        [DataMember]
        public long DataID {get; set;}
        [DataMember]
        public String Message { get; set; }

        public LogSummaryEntry()
        {
            IsNew = false;
            IsDeleted = false;
        }
    }
}
