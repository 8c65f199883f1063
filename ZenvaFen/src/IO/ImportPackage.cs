/*
 * Serializable pair of raw import data text and its ImportOptions.
 */
using System.Runtime.Serialization;

namespace ZenvaFen.IO;

[DataContract]
public class ImportPackage
{
    [DataMember] public string ImportData { get; set; }
    [DataMember] public ImportOptions Options { get; set; }
}
