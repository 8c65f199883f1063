using System.Runtime.Serialization;

namespace SelteRia.Model.WebPreferences;

/// <summary>
/// The options for copying a WP_File.
/// </summary>
[DataContract]
public class WP_CopyOptions
{
    /// <summary>
    /// Whether to copy the students with the new file.
    /// </summary>
    [DataMember]
    public bool CopyStudents { get; set; }
    /// <summary>
    /// Whether to copy the preferences with the new file.
    /// </summary>
    [DataMember]
    public bool CopyPreferences { get; set; }
    /// <summary>
    /// The name of the file.
    /// </summary>
    [DataMember]
    public string NewName { get; set; }
}
