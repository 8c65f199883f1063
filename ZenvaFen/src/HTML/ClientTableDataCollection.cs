/*
 * Serializable bundle of several ClientTableData tables, sent together with a school name, a
 * title, a PrintConfiguration and a list of page-break flags.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using ZenvaFen.Printing;

namespace ZenvaFen.HTML;

[DataContract]
public class ClientTableDataCollection
{
    [DataMember] public string School { get; set; }
    [DataMember] public string Title { get; set; }
    [DataMember] public PrintConfiguration Configuration { get; set; }
    [DataMember] public List<ClientTableData> Tables { get; set; }
    [DataMember] public List<bool> PageBreaks { get; set; }
}
