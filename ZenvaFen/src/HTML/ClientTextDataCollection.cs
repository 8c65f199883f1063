/*
 * Serializable bundle of text blocks together with school, title, tab and sub-tab names, a
 * PrintConfiguration, a style string and a SeparatePages flag.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using ZenvaFen.Printing;


namespace ZenvaFen.HTML;

[DataContract]
public class ClientTextDataCollection
{
    [DataMember] public string School { get; set; }
    [DataMember] public string Title { get; set; }
    [DataMember] public string TabName { get; set; }
    [DataMember] public string SubTabName { get; set; }
    [DataMember] public PrintConfiguration Configuration { get; set; }
    [DataMember] public bool SeparatePages { get; set; }
    [DataMember] public string Styles { get; set; }

    [DataMember] public ICollection<string> Text { get; set; }

}
