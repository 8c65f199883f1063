/*
 * A serializable report made of a name, style and head strings, and a body array in which each
 * entry pairs a recipient id with its content string.
 */
using System.Runtime.Serialization;

namespace ZenvaFen.Printing
{
    [DataContract]
    public class ReportData
    {
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public string Styles { get; set; }
        [DataMember]
        public string Head { get; set; }
        [DataMember]
        public ReportDataContent[] Body { get; set; }
    }
    [DataContract]
    public class ReportDataContent
    {
        [DataMember]
        public int RecipientId { get; set; }
        [DataMember]
        public string Content { get; set; }
    }
}
