/*
 * A data-contract message carrying a school name, file name, custom name and a
 * ClientTextDataCollection as content; all four properties are data members.
 */
using System.Runtime.Serialization;
using ZenvaFen.HTML;

namespace ZenvaFen.Printing
{
    [DataContract]
    public class TextRenderPackage
    {
        [DataMember]
        public string SchoolName { get; set; }
        [DataMember]
        public string FileName { get; set; }
        [DataMember]
        public string CustomName { get; set; }
        [DataMember]
        public ClientTextDataCollection Content { get; set; }
    }
}
