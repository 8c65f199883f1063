/*
 * Holds one archived Archive_MRCG row as a serializable contract: the internal constructor copies
 * the entity's columns into the public properties and keeps the entity, MRCGData writes edited
 * properties back onto that same entity (or a new one), and RefreshIds reads the stored ID back
 * afterwards.
 */
using System.Runtime.Serialization;
using SelteRia.DBData.Primary.Model;
using ZenvaFen;
using Newtonsoft.Json;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.Model.TDArchive
{
    [DataContract]
    public class TDS_MRCGArchive
    {
        /// <summary>
        /// The entity this wrapper was built from, or the one MRCGData created; MRCGData hands back
        /// this same instance every time.
        /// </summary>
        Archive_MRCG course;
        /// <summary>
        /// Key has no DataMember, so with the class-level DataContract neither the data-contract
        /// serializer nor Json.NET writes it, and nothing here fills it.
        /// </summary>
        public System.Guid Key { get; set; }

        [DataMember, JsonProperty("Id")]
        public int ID { get; set; }
        [DataMember]
        public int TDArchiveID { get; set; }
        [DataMember]
        public string Code { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public string DefaultCode { get; set; }

        [DataMember]
        public int Order { get; set; }
        public TDS_MRCGArchive() { }

        internal TDS_MRCGArchive(Archive_MRCG course)
        {
            this.ID = course.ID;
            this.TDArchiveID = course.Archive_TDID;
            this.Code = course.Code;
            this.Name = course.Name;
            this.DefaultCode = course.DefaultCode;
            this.Order = course.Order;
            this.course = course;
        }

        /// <summary>
        /// ID is not written onto the entity, so a newly created entity keeps its default ID of 0
        /// until it is stored.
        /// </summary>
        internal Archive_MRCG MRCGData
        {
            get
            {
                if (this.course == null)
                {
                    this.course = new Archive_MRCG();
                }
                this.course.Archive_TDID = this.TDArchiveID;
                this.course.Code = this.Code;
                this.course.Name = this.Name;
                this.course.DefaultCode = this.DefaultCode;

                this.course.Order = this.Order;
                return this.course;
            }
        }

        /// <summary>
        /// course must already be set, by the entity constructor or an earlier MRCGData read;
        /// otherwise this throws NullReferenceException.
        /// </summary>
        internal void RefreshIds()
        {
            this.ID = this.course.ID;
        }
    }
}
