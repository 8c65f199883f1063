/*
 * One serializable table cell: a class string for styling and its text value.
 */
using System.Runtime.Serialization;

namespace ZenvaFen.HTML;

[DataContract]
public class ClientTableDataCell
{
    [DataMember] public string Classes { get; set; }
    [DataMember] public string Value { get; set; }
}
