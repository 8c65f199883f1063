/*
 * Holds one archived period row as a serializable contract. The internal constructor copies every
 * period column and, when the Day navigation is loaded, the day's code. PeriodData writes the
 * columns back onto the kept entity, or onto a new one after parameterless construction, and
 * returns it. RefreshIds then copies the stored ID back, so PeriodData has to be read or the
 * entity constructor used before RefreshIds is called.
 */
using System;
using System.Runtime.Serialization;
using SelteRia.DBData.Primary.Model;
using ZenvaFen;
using Newtonsoft.Json;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.Model.TDArchive
{
    [DataContract]
    public class TDS_PeriodsArchive
    {
        Archive_Period period;

        /// <summary>
        /// PeriodNo has no DataMember and is not set here, so it is not serialized and stays 0
        /// unless a caller assigns it.
        /// </summary>
        public int PeriodNo { get; set; }

        /// <summary>
        /// Json.NET writes this as "Id", while the data-contract serializer keeps the name ID.
        /// </summary>
        [DataMember, JsonProperty("Id")]
        public int ID { get; set; }
        [DataMember]
        public int TDArchiveID { get; set; }
        [DataMember]
        public int DayID { get; set; }
        [DataMember]
        public string Code { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public System.TimeSpan StartTime { get; set; }
        [DataMember]
        public System.TimeSpan EndTime { get; set; }
        [DataMember]
        public int Doubles { get; set; }
        [DataMember]
        public int Triples { get; set; }
        [DataMember]
        public int Quadruples { get; set; }
        [DataMember]
        public bool SiteMove { get; set; }
        [DataMember]
        public int DayNo { get; set; }
        [DataMember]
        public int DayOrder { get; set; }
        [DataMember]
        public int Number { get; set; }
        [DataMember]
        public decimal Load { get; set; }
        [DataMember]
        public int Order { get; set; }
        /// <summary>
        /// Nullable, so null passes through in both directions.
        /// </summary>
        [DataMember]
        public Nullable<System.Guid> PeriodKey { get; set; }
        /// <summary>
        /// Read-only copy of the related day's code: it is filled only from a loaded Day and is
        /// never written back, and DayID is the only day link PeriodData stores.
        /// </summary>
        [DataMember]
        public string DayCode { get; set; }
        public TDS_PeriodsArchive() { }

        internal TDS_PeriodsArchive(Archive_Period period)
        {
            this.ID = period.ID;
            this.TDArchiveID = period.Archive_TDID;
            this.DayID = period.DayID;
            this.Code = period.Code;
            this.Name = period.Name;
            this.StartTime = period.StartTime;
            this.EndTime = period.EndTime;
            this.Doubles = period.Doubles;
            this.Triples = period.Triples;
            this.Quadruples = period.Quadruples;
            this.SiteMove = period.SiteMove;
            this.DayNo = period.DayNo;
            this.DayOrder = period.DayOrder;
            this.Number = period.Number;
            this.Load = period.Load;
            this.Order = period.Order;
            this.PeriodKey = period.PeriodKey;
            // Day is a navigation that may not be loaded; when it is null, DayCode stays null
            // instead of the read throwing.
            if (period.Day != null)
                this.DayCode = period.Day.Code;
            this.period = period;
        }

        /// <summary>
        /// ID and DayCode are not written here; a new entity keeps ID 0 until it is stored.
        /// </summary>
        internal Archive_Period PeriodData
        {
            get
            {
                if (this.period == null)
                {
                    this.period = new Archive_Period();
                }
                this.period.Archive_TDID = this.TDArchiveID;
                this.period.DayID = this.DayID;
                this.period.Code = this.Code;
                this.period.Name = this.Name;
                this.period.StartTime = this.StartTime;
                this.period.EndTime = this.EndTime;
                this.period.Doubles = this.Doubles;
                this.period.Triples = this.Triples;
                this.period.Quadruples = this.Quadruples;
                this.period.SiteMove = this.SiteMove;
                this.period.DayNo = this.DayNo;
                this.period.DayOrder = this.DayOrder;
                this.period.Number = this.Number;
                this.period.Load = this.Load;
                this.period.Order = this.Order;
                this.period.PeriodKey = this.PeriodKey;
                return this.period;
            }
        }
        /// <summary>
        /// Throws NullReferenceException if period is still null, meaning neither the entity
        /// constructor nor PeriodData has run.
        /// </summary>
        internal void RefreshIds()
        {
            this.ID = this.period.ID;
        }
    }
}
