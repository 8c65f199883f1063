/*
 * Serializable import setting: whether the first data row holds column names.
 */
using System.Runtime.Serialization;

namespace ZenvaFen.IO;

[DataContract]
public class ImportOptions
{
    [DataMember] public bool FirstRowContainsColumns { get; set; }
}
