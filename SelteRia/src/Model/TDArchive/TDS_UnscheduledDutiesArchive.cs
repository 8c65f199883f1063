/*
 * Holds an archived unscheduled duty as a data contract and keeps the database entity it is bound
 * to. The entity constructor copies values in and keeps that entity. The UnscheduledDutiesData
 * getter writes the current values back onto it, creating an entity if none is held. RefreshIds
 * reads the entity's ID back.
 */
using System.Runtime.Serialization;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Model.TDArchive
{
    [DataContract]
    public class TDS_UnscheduledDutiesArchive
    {
        private Archive_UnscheduledDuty unscheduledDuties = null; //store any live data links
        /// <summary>
        /// Copies every value except ID and Key, so later edits reach the entity only on the next
        /// read. A newly created entity keeps its default ID.
        /// </summary>
        internal Archive_UnscheduledDuty UnscheduledDutiesData 
        { 
            get 
            {
                
                if (unscheduledDuties == null)
                {
                    unscheduledDuties = new Archive_UnscheduledDuty() { };
                }
                unscheduledDuties.Archive_TDID = TDArchiveID;
                unscheduledDuties.TeacherID = TeacherID;
                unscheduledDuties.Code = this.Code;
                unscheduledDuties.Name = this.Name;
                unscheduledDuties.Load = this.Load;
                unscheduledDuties.Order = this.Order;
                return unscheduledDuties;
            }
        }
        /// <summary>
        /// Key has no DataMember attribute, so serializers that honour the data contract skip it.
        /// It is also never copied to the entity.
        /// </summary>
        public Guid Key { get; set; }
        [DataMember]
        public int ID { get; protected internal set; }
        [DataMember]
        public int TDArchiveID { get; set; }
        [DataMember]
        public int TeacherID { get; set; }
        [DataMember]
        public string Code { get; set; }
        [DataMember]
        public string Name { get; set; }   
        [DataMember]
        public decimal Load { get; set; }        
        [DataMember]
        public int Order { get; set; }
        public TDS_UnscheduledDutiesArchive() { }
        internal TDS_UnscheduledDutiesArchive(Archive_UnscheduledDuty unscheduledDuties)
        {
            this.ID = unscheduledDuties.ID;
            this.TDArchiveID = unscheduledDuties.Archive_TDID;
            this.TeacherID = unscheduledDuties.TeacherID;
            this.Code = unscheduledDuties.Code;
            this.Name = unscheduledDuties.Name;            
            this.Load = unscheduledDuties.Load;
            this.Order = unscheduledDuties.Order;
            this.unscheduledDuties = unscheduledDuties;
        }
        /// <summary>
        /// Needs the entity field to be set, either by the entity constructor or by a prior
        /// UnscheduledDutiesData read.
        /// </summary>
        internal void RefreshIds()
        {
            this.ID = unscheduledDuties.ID;
        }
    }
}
