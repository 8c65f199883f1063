/*
 * Holds one archived roll-class row as a serializable contract: the internal constructor copies
 * its columns and keeps the entity, RollClassesData writes the columns back onto that entity (or a
 * new one) and returns it, and RefreshIds copies the stored ID back afterwards.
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
    public class TDS_RollClassesArchive
    {
        Archive_RollClass rollClasses;
        /// <summary>
        /// Key has no DataMember, so it is not serialized, and nothing here sets it.
        /// </summary>
        public System.Guid Key { get; set; }

        /// <summary>
        /// YearLevelCode has no DataMember and is neither filled from nor written to the entity, so
        /// it holds only what a caller assigns.
        /// </summary>
        public string YearLevelCode { get; set; }

        [DataMember, JsonProperty("Id")]
        public int ID { get; set; }
        [DataMember]
        public int TDArchiveID { get; set; }
        /// <summary>
        /// Nullable; null passes unchanged both ways.
        /// </summary>
        [DataMember]
        public Nullable<int> YearLevelID { get; set; }
        [DataMember]
        public string Code { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public int Order { get; set; }
        public TDS_RollClassesArchive() { }

        internal TDS_RollClassesArchive(Archive_RollClass rollClasses)
        {
            this.ID = rollClasses.ID;
            this.TDArchiveID = rollClasses.Archive_TDID;
            this.YearLevelID = rollClasses.YearLevelID;
            this.Code = rollClasses.Code;
            this.Name = rollClasses.Name;
            this.Order = rollClasses.Order;
            this.rollClasses = rollClasses;
        }

        /// <summary>
        /// Every column except ID is rewritten on each read.
        /// </summary>
        internal Archive_RollClass RollClassesData
        {
            get
            {
                if (this.rollClasses == null)
                {
                    this.rollClasses = new Archive_RollClass();
                }
                this.rollClasses.Archive_TDID = this.TDArchiveID;
                this.rollClasses.YearLevelID = this.YearLevelID;
                this.rollClasses.Code = this.Code;
                this.rollClasses.Name = this.Name;
                this.rollClasses.Order = this.Order;
                return this.rollClasses;
            }
        }

        /// <summary>
        /// Needs rollClasses set first, through the entity constructor or a RollClassesData read,
        /// or it throws NullReferenceException.
        /// </summary>
        internal void RefreshIds()
        {
            this.ID = this.rollClasses.ID;
        }
    }
}
