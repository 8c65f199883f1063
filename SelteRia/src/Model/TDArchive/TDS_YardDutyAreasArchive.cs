/*
 * Holds an archived yard duty area as a data contract bound to its database entity. It follows the
 * same flow as the other archive records: values come in through the entity constructor, are
 * written back through YardDutyAreasData, and the ID is read back with RefreshIds.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Model.TDArchive
{
    [DataContract]
    public class TDS_YardDutyAreasArchive
    {
        private Archive_YardDutyArea yardDutyArea = null; //store any live data links
        /// <summary>
        /// Writes the archive ID, code, name, site and order. ID and Key are not written, so a
        /// newly created entity keeps its default ID.
        /// </summary>
        internal Archive_YardDutyArea YardDutyAreasData 
        { 
            get 
            {
                
                if (yardDutyArea == null)
                {
                    yardDutyArea = new Archive_YardDutyArea() { };
                }
               
                yardDutyArea.Archive_TDID = TDArchiveID;
                yardDutyArea.Code = this.Code;
                yardDutyArea.Name = this.Name;
                yardDutyArea.Site = this.Site;
                yardDutyArea.Order = this.Order;
                return yardDutyArea;
            }
        }
        /// <summary>
        /// Key lacks DataMember and is never copied to the entity, so it exists only on this
        /// object.
        /// </summary>
        public Guid Key { get; set; }
        [JsonProperty("Id")]
        [DataMember] public int ID { get; set; }
        [DataMember] public int TDArchiveID { get; set; }
        [DataMember] public string Code { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public int Site { get; set; }
        [DataMember] public int Order { get; set; }
        public TDS_YardDutyAreasArchive() { }
        internal TDS_YardDutyAreasArchive(Archive_YardDutyArea yardDutyArea)
        {
            this.ID = yardDutyArea.ID;
            this.TDArchiveID = yardDutyArea.Archive_TDID;
            this.Code = yardDutyArea.Code;
            this.Name = yardDutyArea.Name;
            this.Site = yardDutyArea.Site;
            this.Order = yardDutyArea.Order;
            this.yardDutyArea = yardDutyArea;
        }
        internal void RefreshIds()
        {
            this.ID = yardDutyArea.ID;
        }
    }
}
