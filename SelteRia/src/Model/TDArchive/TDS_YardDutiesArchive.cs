/*
 * Holds an archived yard duty as a data contract bound to its database entity. The entity
 * constructor copies values in and keeps the entity. YardDutiesData writes the current values back
 * onto that entity, or onto a new one, and RefreshIds copies the entity's ID back.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Model.TDArchive
{
    [DataContract]
    public class TDS_YardDutiesArchive
    {
        private Archive_YardDuty yardDuties = null; //store any live data links
        /// <summary>
        /// ID is never written to the entity. TeacherID is nullable and passes through, so a duty
        /// without a teacher writes null.
        /// </summary>
        internal Archive_YardDuty YardDutiesData 
        { 
            get 
            {
                
                if (yardDuties == null)
                {
                    yardDuties = new Archive_YardDuty() { };
                }                
                yardDuties.Archive_TDID = TDArchiveID;
                yardDuties.YardDutySessionID = this.YardDutySessionID;
                yardDuties.YardDutyAreaID = this.YardDutyAreaID;
                yardDuties.TeacherID = this.TeacherID;
                yardDuties.Load = this.Load;
                yardDuties.Order = this.Order;
                return yardDuties;
            }
        }
        /// <summary>
        /// JsonProperty gives ID the name Id for Json.NET, while the data contract keeps the member
        /// name ID.
        /// </summary>
        [JsonProperty("Id")]
        [DataMember] public int ID { get; set; }
        [DataMember] public int TDArchiveID { get; set; }
        [DataMember] public int YardDutySessionID { get; set; }
        [DataMember] public int YardDutyAreaID { get; set; }
        [DataMember] public int? TeacherID { get; set; }
        [DataMember] public decimal Load { get; set; }
        [DataMember] public int Order { get; set; }
        public TDS_YardDutiesArchive() { }
        internal TDS_YardDutiesArchive(Archive_YardDuty yardDuties)
        {
            this.ID = yardDuties.ID;
            this.TDArchiveID = yardDuties.Archive_TDID;
            this.YardDutySessionID = yardDuties.YardDutySessionID;            
            this.YardDutyAreaID = yardDuties.YardDutyAreaID;
            this.TeacherID = yardDuties.TeacherID;
            this.Load = yardDuties.Load;
            this.Order = yardDuties.Order;
            this.yardDuties = yardDuties;
        }
        /// <summary>
        /// Throws a NullReferenceException if no entity is held yet, because it dereferences the
        /// field directly.
        /// </summary>
        internal void RefreshIds()
        {
            this.ID = this.yardDuties.ID;
        }
    }
}
