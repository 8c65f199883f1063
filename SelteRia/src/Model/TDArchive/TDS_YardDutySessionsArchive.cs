/*
 * Holds an archived yard duty session as a data contract bound to its database entity. The entity
 * constructor copies the entity's columns in and keeps the entity. It also reads the day and
 * period codes through the Period and Period.Day navigations when those are loaded.
 * YardDutySessionData writes the editable columns back onto the held entity or a new one, and
 * RefreshIds copies the entity's ID back.
 */
using Microsoft.EntityFrameworkCore.Proxies.Internal;
using Newtonsoft.Json;
using System.Runtime.Serialization;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Model.TDArchive
{
    [DataContract]
    public class TDS_YardDutySessionsArchive
    {
        private Archive_YardDutySession yardDutySession = null; //store any live data links
        /// <summary>
        /// SessionKey is written to the entity's Key. DayCode, PeriodCode and ID are never written
        /// back.
        /// </summary>
        internal Archive_YardDutySession YardDutySessionData 
        { 
            get 
            {
                
                if (yardDutySession == null)
                {
                    yardDutySession = new Archive_YardDutySession() { };
                }
               
                yardDutySession.Archive_TDID = TDArchiveID;
                yardDutySession.PeriodID = this.PeriodID;
                yardDutySession.Code = this.Code;
                yardDutySession.Name = this.Name;
                yardDutySession.SessionNo = this.SessionNo;
                yardDutySession.Precedes = this.Precedes;
                yardDutySession.Load = this.Load;
                yardDutySession.Key = this.SessionKey;
                yardDutySession.Order = this.Order;
                yardDutySession.StartTime = this.StartTime;
                yardDutySession.EndTime = this.EndTime;
                return yardDutySession;
            }
        }
        [JsonProperty("Id")]
        [DataMember] public int ID { get; set; }
        [DataMember] public int TDArchiveID { get; set; }
        [DataMember] public int PeriodID { get; set; }
        [DataMember] public string Code { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public int SessionNo { get; set; }
        [DataMember] public bool Precedes { get; set; }
        [DataMember] public decimal Load { get; set; }
        [DataMember] public Guid? SessionKey { get; set; }
        [DataMember] public int Order { get; set; }        
        /// <summary>
        /// DayCode and PeriodCode are set only from navigation properties. They stay null when
        /// those navigations were not loaded, or when the object was built another way.
        /// </summary>
        [DataMember] public string? DayCode { get; set; }
        [DataMember] public string? PeriodCode { get; set; }
        [DataMember] public TimeSpan? StartTime { get; set; }
        [DataMember] public TimeSpan? EndTime { get; set; }
        public TDS_YardDutySessionsArchive() { }
        internal TDS_YardDutySessionsArchive(Archive_YardDutySession yardDutySession)
        {
            this.ID = yardDutySession.ID;
            this.TDArchiveID = yardDutySession.Archive_TDID;
            this.PeriodID = yardDutySession.PeriodID;
            this.Code = yardDutySession.Code;
            this.Name = yardDutySession.Name;
            this.SessionNo = yardDutySession.SessionNo;
            this.Precedes = yardDutySession.Precedes;
            this.Load = yardDutySession.Load;
            this.SessionKey = yardDutySession.Key;
            this.Order = yardDutySession.Order;
            this.StartTime = yardDutySession.StartTime;
            this.EndTime = yardDutySession.EndTime;
            // PeriodCode needs a loaded Period, and DayCode also needs Period.Day. A session whose
            // period is loaded without its day gets a period code but a null day code.
            if (yardDutySession.Period != null)
            {
                this.PeriodCode = yardDutySession.Period.Code;
                if(yardDutySession.Period.Day != null)
                {
                    this.DayCode = yardDutySession.Period.Day.Code;
                }
            }
            this.yardDutySession = yardDutySession;
        }
        /// <summary>
        /// Needs the entity field to be set, either by the entity constructor or by a prior
        /// YardDutySessionData read.
        /// </summary>
        internal void RefreshIds()
        {
            this.ID = yardDutySession.ID;
        }
    }
}
