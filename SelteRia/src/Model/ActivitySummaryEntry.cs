/*
 * Declares data-only serializable shapes for activity summaries: per-user lists of systems with an
 * Active flag, aggregate integer values keyed by client system, location, platform, browser, state
 * and log time, and per-file publishing status. The types hold no behaviour; whatever builds a
 * summary fills them and the serializer sends them as they stand.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;


namespace SelteRia.Model
{
    [DataContract]
    public class ActivitySummaryEntry
    {
        [DataMember]
        public int SchoolID { set; get; }

        [DataMember]
        public int UserID { set; get; }

        /// <summary>
        /// Each entry pairs a system ID with an Active flag for this school and user.
        /// </summary>
        [DataMember]
        public IEnumerable<ActivitySummarySystem> Systems { set; get; }
        public ActivitySummaryEntry()
        {
            
        }
    }

    public class ActivitySummaryEntry_Aggregate
    {
        [DataMember]
        public IDictionary<string, int> ClientSystems { set; get; }

        [DataMember]
        public IDictionary<string, int> Locations { set; get; }

        [DataMember]
        public IDictionary<string, int> Platforms { set; get; }

        [DataMember]
        public IDictionary<string, int> Browsers { set; get; }

        [DataMember]
        public IDictionary<string, int> States { set; get; }

        /// <summary>
        /// DateTime keys compare by ticks and ignore Kind, so 09:00 UTC and 09:00 local fall into
        /// one entry.
        /// </summary>
        [DataMember]
        public IDictionary<DateTime, int> Logged { set; get; }

        public ActivitySummaryEntry_Aggregate()
        {
            
        }
    }

    [DataContract]
    public class ActivitySummarySystem
    {
        [DataMember]
        public int SystemID { set; get; }

        [DataMember]
        public bool Active { set; get; }

        public ActivitySummarySystem()
        {
            
        }
    }

    [DataContract]
    public class ActivitySummaryEntry_Publishing
    {
        [DataMember]
        public TDS_SystemFileDetails.SystemFileType Type { set; get; }

        [DataMember]
        public long ID { set; get; }

        [DataMember]
        public int SchoolID { set; get; }

        [DataMember]
        public string School { set; get; }

        [DataMember]
        public string FileName { set; get; }

        [DataMember]
        public int Status { set; get; }

        /// <summary>
        /// Nullable, unlike Status, so null can be sent where a file has no publish status.
        /// </summary>
        [DataMember]
        public int? PublishStatus { set; get; }

        [DataMember]
        public string StatusMessage { set; get; }

        [DataMember]
        public DateTime LastActivity { set; get; }
        public ActivitySummaryEntry_Publishing()
        {
            
        }
    }

}
