/*
 * Holds an archived year level as a data contract bound to its database entity. The entity
 * constructor copies the archive ID, code and order in and keeps the entity. YearLevelData writes
 * them back onto that entity or a new one, and RefreshIds copies the entity's ID back.
 */
using System.Runtime.Serialization;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Model.TDArchive
{
    [DataContract]
    public class TDS_YearLevelArchive
    {
        private Archive_YearLevel yearLevel = null; //store any live data links
        internal Archive_YearLevel YearLevelData 
        { 
            get 
            {
                
                if (yearLevel == null)
                {
                    yearLevel = new Archive_YearLevel() { };
                }
               
                yearLevel.Archive_TDID = TDArchiveID;
                yearLevel.Code = this.Code;
                yearLevel.Order = this.Order;
                return yearLevel;
            }
        }
        public Guid Key { get; set; }
        /// <summary>
        /// ID can be set only within this assembly or by derived types. Other code gets it from the
        /// entity, through the constructor or RefreshIds.
        /// </summary>
        [DataMember] public int ID { get; protected internal set; }
        [DataMember] public int TDArchiveID { get; set; }
        [DataMember] public string Code { get; set; }
        [DataMember] public int Order { get; set; }
        public TDS_YearLevelArchive() { }
        internal TDS_YearLevelArchive(Archive_YearLevel yearLevel)
        {
            this.ID = yearLevel.ID;
            this.TDArchiveID = yearLevel.Archive_TDID;
            this.Code = yearLevel.Code;
            this.Order = yearLevel.Order;
            this.yearLevel = yearLevel;
        }
        internal void RefreshIds()
        {
            this.ID = yearLevel.ID;
        }
    }
}
