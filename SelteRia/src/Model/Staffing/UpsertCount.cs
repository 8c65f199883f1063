/*
 * Serializable tally that pairs a name with counts of updated and inserted records.
 */
using System.Runtime.Serialization;

namespace SelteRia.Model.Staffing;

[DataContract]
public class UpsertCount
{
    [DataMember]
    public string? Name { get; set; }
    [DataMember]
    public int UpdateCount { get; set; }
    [DataMember]
    public int InsertCount { get; set; }
}
