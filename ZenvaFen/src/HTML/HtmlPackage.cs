/*
 * Serializable container for style, body, header and footer strings plus a PrintConfiguration.
 */
using System.Runtime.Serialization;
using ZenvaFen.Printing;

namespace ZenvaFen.HTML;

[DataContract]
public class HtmlPackage
{
    [DataMember] public string Styles { get; set; }
    [DataMember] public string Body { get; set; }
    [DataMember] public string Header { get; set; }
    [DataMember] public string Footer { get; set; }
    [DataMember] public PrintConfiguration Configuration { get; set; }
}
