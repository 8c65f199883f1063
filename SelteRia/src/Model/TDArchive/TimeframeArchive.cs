/*
 * Models one slot of an archived day, either a period or a yard duty session, as a data contract
 * bound to its database entity. TimeframeArchive is built from the entity and its day, period and
 * session, either by its constructor or by the LoadData query expression. It exposes the code and
 * name of whichever nested record is present. TimeframePeriod places a period between the sessions
 * before and after it and produces consecutively ordered TimeframeArchive items.
 */
using Microsoft.EntityFrameworkCore.Proxies.Internal;
using Newtonsoft.Json;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Model.TDArchive
{
    [DataContract]
    public class TimeframeArchive
    {
        private Archive_Timeframe timeframe = null; //store any live data links
        /// <summary>
        /// Writes back only the scalar keys and Load. The nested Period, YardDutySession
        /// and Day objects are never copied onto the entity.
        /// </summary>
        internal Archive_Timeframe TimeframeData 
        { 
            // Creates the entity on first read if none was passed in, then overwrites its columns
            // from this object. ID is not written, so a new entity keeps its default ID.
            get 
            {
                
                if (timeframe == null)
                {
                    timeframe = new Archive_Timeframe() { };
                }
                timeframe.Archive_TDID = TDArchiveID;
                timeframe.DayID = this.DayID;
                timeframe.Order = this.Order;
                timeframe.PeriodId = this.PeriodId;
                timeframe.YardDutySessionId = this.YardDutySessionId;
                timeframe.Load = this.Load;
                return timeframe;
            }
        }
        [JsonProperty("Id")]
        [DataMember] public int ID { get; set; }
        [DataMember] public int DayID { get; set; }
        [DataMember] public int TDArchiveID { get; set; }
        [DataMember] public int Order { get; set; }
        [DataMember] public int? PeriodId { get; set; }
        [DataMember] public decimal Load { get; set; }
        [DataMember] public int? YardDutySessionId { get; set; }
        /// <summary>
        /// The nested Period, YardDutySession and Day records are filled only by the entity
        /// constructor or LoadData, never by BuildList. Code and Name therefore return empty
        /// strings for BuildList items.
        /// </summary>
        [DataMember] public TDS_PeriodsArchive Period { get; set; }
        [DataMember] public TDS_YardDutySessionsArchive YardDutySession { get; set; }
        [DataMember] public TDS_DaysArchive Day { get; set; }
        public TimeframeArchive() { }
        /// <summary>
        /// Load starts from the timeframe's own column. It is replaced by the period's load when a
        /// period is passed, then by the session's load when a session is passed. For example, own
        /// 0, period 2.0 and session 0.5 give 0.5.
        /// </summary>
        internal TimeframeArchive(Archive_Timeframe timeframe, Archive_Day day, Archive_Period period,  Archive_YardDutySession session)
        {
            this.ID = timeframe.Id;
            this.TDArchiveID = timeframe.Archive_TDID;
            this.Order = timeframe.Order;
            this.DayID = timeframe.DayID;
            this.PeriodId = timeframe.PeriodId;
            this.YardDutySessionId = timeframe.YardDutySessionId;
            this.Load = timeframe.Load;
            this.timeframe = timeframe;
            // Day is built only inside the period or session branch, so a timeframe with neither
            // keeps Day null even when a day argument is supplied.
            if (period != null)
            {
                using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
                {
                    this.Period = new TDS_PeriodsArchive(period);
                    this.Load = this.Period.Load;
                    this.Day = new TDS_DaysArchive(day);
                }

            }
            if (session != null)
            {
                using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
                {
                    this.YardDutySession = new TDS_YardDutySessionsArchive(session);
                    this.Load = this.YardDutySession.Load;
                    this.Day = new TDS_DaysArchive(day);
                }
            }
        }
        /// <summary>
        /// Expression for Select over Archive_Timeframe rows, so a query provider can translate the
        /// navigation reads. Load prefers the period's load, then the session's, then the row's own
        /// column. A row with period load 2.0 and session load 0.5 therefore yields 2.0.
        /// </summary>
        public static Expression<Func<Archive_Timeframe,TimeframeArchive>> LoadData
        {
            get
            {
                // Nested records get only the fields listed here. DayCode falls back to an empty
                // string when the row has no Day, and the period's DayID comes from the row's
                // DayID.
                return a => new TimeframeArchive()
                {
                    ID = a.Id,
                    TDArchiveID = a.Archive_TDID,
                    Order = a.Order,
                    DayID = a.DayID,
                    PeriodId = a.PeriodId,
                    YardDutySessionId = a.YardDutySessionId,
                    Load = a.Period != null ? a.Period.Load : a.YardDutySession != null ? a.YardDutySession.Load : a.Load,
                    Day = a.Day != null ? new TDS_DaysArchive()
                    {
                        ID = a.Day.ID,
                        Code = a.Day.Code,
                        Name = a.Day.Name,
                        Order = a.Day.Order
                    } : null,
                    Period = a.Period != null ? new TDS_PeriodsArchive()
                    {
                        ID = a.Period.ID,
                        Code = a.Period.Code,
                        DayCode = a.Day != null ? a.Day.Code : "",
                        DayID = a.DayID,
                        Name = a.Period.Name,
                        Order = a.Period.Order,
                        Load = a.Period.Load
                    } : null,
                    YardDutySession = a.YardDutySession != null ? new TDS_YardDutySessionsArchive()
                    {
                        ID = a.YardDutySession.ID,
                        Code = a.YardDutySession.Code,
                        DayCode = a.Day != null ? a.Day.Code : "",
                        PeriodID = a.YardDutySession.PeriodID,
                        Name = a.YardDutySession.Name,
                        Order = a.YardDutySession.Order,
                        Load = a.YardDutySession.Load
                    } : null
                };
            }
        }
        /// <summary>
        /// Dereferences the held entity, so it needs the entity constructor or a prior
        /// TimeframeData read first.
        /// </summary>
        internal void RefreshIds()
        {
            this.ID = this.timeframe.Id;
        }
        /// <summary>
        /// Returns the period's code if there is a period, otherwise the session's code, and an
        /// empty string when neither nested record is present; Name follows the same rule.
        /// </summary>
        public string Code()
        {
            if(Period == null && YardDutySession == null)
            {
                return "";
            }
            return Period != null ? Period.Code : YardDutySession.Code;
        }
        public string Name()
        {
            if (Period == null && YardDutySession == null)
            {
                return "";
            }
            return Period != null ? Period.Name : YardDutySession.Name;
        }
        /// <summary>
        /// Checks the IDs rather than the nested records. It is true only when PeriodId has a value
        /// and YardDutySessionId is null, so an item carrying both IDs returns false.
        /// </summary>
        public bool IsAPeriod()
        {
            return PeriodId != null && YardDutySessionId  == null;
        }
    }

    /// <summary>
    /// Pairs a yard duty session ID with its load; BuildList turns each pair into a session
    /// timeframe.
    /// </summary>
    public class TimeframeData
    {
        public int ID { get; set; }
        public decimal Load { get; set; }
    }
    /// <summary>
    /// Collects one period of a day, with the sessions before it in PreList and the sessions after
    /// it in PostList.
    /// </summary>
    public class TimeframePeriod
    {        
        public TimeframePeriod(int dayId, int periodId, int tdArchiveId, decimal load)
        {
            DayId = dayId;
            PeriodId = periodId;
            TDArchiveId = tdArchiveId;
            Load = load;
            // Both lists start empty, so with no sessions added BuildList yields only the period.
            PreList = new List<TimeframeData>();
            PostList = new List<TimeframeData>();
        }

        public int DayId { get; set; }
        public int PeriodId { get; set; }
        public decimal Load { get; set; }
        public int TDArchiveId { get; set; }
        public List<TimeframeData> PreList { get; protected internal set; }
        public List<TimeframeData> PostList { get; protected internal set; }
        /// <summary>
        /// Emits the PreList sessions, then the period, then the PostList sessions, numbering Order
        /// up by one from startOrder. With startOrder 5, two pre sessions and one post session, the
        /// orders are 5, 6, 7 for the period, then 8. The list has PreList.Count + PostList.Count +
        /// 1 items. startOrder is passed by value, so the next free order is startOrder plus the
        /// list's count.
        /// </summary>
        public List<TimeframeArchive> BuildList(int startOrder)
        {
            List<TimeframeArchive> list = new List<TimeframeArchive>();
            foreach (TimeframeData t in PreList)
            {
                // Session items set YardDutySessionId from the data's ID and leave PeriodId null
                // and ID at 0, so IsAPeriod returns false for them.
                list.Add(new TimeframeArchive()
                {
                    DayID = DayId,
                    TDArchiveID = TDArchiveId,
                    Order = startOrder,
                    YardDutySessionId = t.ID,
                    Load = t.Load,
                });
                startOrder++;
            }
            // The period item carries PeriodId with no session ID, so IsAPeriod returns true for
            // it.
            list.Add(new TimeframeArchive()
            {
                DayID = DayId,
                TDArchiveID = TDArchiveId,
                Order = startOrder,
                PeriodId = PeriodId,
                Load = Load,
            });
            startOrder++;
            foreach (TimeframeData t in PostList)
            {
                list.Add(new TimeframeArchive()
                {
                    DayID = DayId,
                    TDArchiveID = TDArchiveId,
                    Order = startOrder,
                    YardDutySessionId = t.ID,
                    Load = t.Load,
                });
                startOrder++;
            }
            return list;
        }
    }
    
}
