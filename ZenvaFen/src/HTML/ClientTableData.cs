using System.Collections.Generic;
using System.Runtime.Serialization;
using ZenvaFen.Printing;

namespace ZenvaFen.HTML;

/// <summary>
/// Encodes data to be rendered into a html table at the client end
/// </summary>
[DataContract]
public class ClientTableData
{
    [DataMember] public string Name { get; set; }
    [DataMember] public string TabName { get; set; }
    [DataMember] public string SubTabName { get; set; }

    /// <summary>
    /// Rows of the table, each with its own CSS classes and cells.
    /// </summary>
    [DataMember] public List<ClientTableDataRow> Rows { get; set; }
}
