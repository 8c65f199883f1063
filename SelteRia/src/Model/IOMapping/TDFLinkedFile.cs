namespace SelteRia.Model.IOMapping;

/// <summary>
/// Represents a linked file in the TDF mapping.
/// </summary>
public class TDFLinkedFile
{
    /// <summary>
    /// Gets or sets the file name.
    /// </summary>
    public string FileName { get; set; } = null!;
    /// <summary>
    /// Gets or sets the line numbers.
    /// </summary>
    public string LineNumbers { get; set; } = null!;
    /// <summary>
    /// Gets or sets the file number.
    /// </summary>
    public int FileNo { get; set; }
    /// <summary>
    /// Gets or sets the unique identifier for the file. This is a Guid.
    /// </summary>
    public Guid MyGuid { get; set; }
    /// <summary>
    /// Gets or sets the student file lines. This is an IEnumerable of TDFLinkedFileLine.
    /// </summary>
    public IEnumerable<TDFLinkedFileLine>? StudentFileLines { get; set; }
}
