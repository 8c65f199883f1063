/*
 * A data-contract message carrying a school name, file name, custom name and a
 * ClientTableDataCollection as content; all four properties are data members.
 */
using System.Runtime.Serialization;
using ZenvaFen.HTML;

namespace ZenvaFen.Printing
{
    [DataContract]
    public class DocRenderPackage
    {
        [DataMember]
        public string SchoolName { get; set; }
        [DataMember]
        public string FileName { get; set; }
        [DataMember]
        public string CustomName { get; set; }
        [DataMember]
        public ClientTableDataCollection Content { get; set; }
    }
}
