using System.Runtime.Serialization;

namespace SelteRia.Model.WebPreferences;

/// <summary>
/// The options for exporting a WP_File into a SOF.
/// </summary>
[DataContract]
public class WP_ExportOptions
{
    /// <summary>
    /// Whether to overwrite the selected SOF.
    /// </summary>
    [DataMember]
    public bool Overwrite { get; set; }
    /// <summary>
    /// The SOF ID of the SOF to overwrite - if <see cref="Overwrite"/> is true.
    /// </summary>
    [DataMember]
    public int? SOFID { get; set; }
    /// <summary>
    /// The version of the blank SOF to use when generating the new SOF - if <see cref="Overwrite"/> is false.
    /// </summary>
    [DataMember]
    public TDS_SystemFileDetails.FileVersion Version { get; set; }
}
