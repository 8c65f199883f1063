/*
 * Names a published link with its start date and creation time. The recycle stamps can be set only
 * inside the assembly or by subclasses, and stay null when no recycle stamp is recorded.
 */
using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace SelteRia.Model.Daily
{
    [DataContract]
    public class PublishLink
    {
        [DataMember, JsonProperty("Id")]
        public int ID { get; set; }

        [DataMember]
        public DateTime StartDate { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public DateTime CreatedOn { get; set; }

        [DataMember]
        public DateTime? RecycledOn { get; protected internal set; }

        [DataMember]
        public int? RecycledBy { get; protected internal set; }

    }
}
