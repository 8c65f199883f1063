/*
 * Serializable table row holding its own class string and an ordered list of ClientTableDataCell
 * entries.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ZenvaFen.HTML;

[DataContract]
public class ClientTableDataRow
{
    [DataMember] public string Classes { get; set; }
    [DataMember] public List<ClientTableDataCell> Cells { get; set; }
}
