/*
 * A data-contract message with the school name, file name, custom name and HtmlPackage content;
 * ReportRendering posts it as JSON.
 */
using System.Runtime.Serialization;
using ZenvaFen.HTML;

namespace ZenvaFen.Printing
{
    [DataContract]
    public class RenderPackage
    {
        [DataMember]
        public string SchoolName { get; set; }
        [DataMember]
        public string FileName { get; set; }
        [DataMember]
        public string CustomName { get; set; }
        [DataMember]
        public HtmlPackage Content { get; set; }
    }
}
