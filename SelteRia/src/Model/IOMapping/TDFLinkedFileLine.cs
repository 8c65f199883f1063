namespace SelteRia.Model.IOMapping;

/// <summary>
/// Represents a line in a TDF linked file.
/// </summary>
public class TDFLinkedFileLine
{
    /// <summary>
    /// Gets or sets the line identifier. This is a Guid.
    /// </summary>
    public Guid LineID { get; set; }
    /// <summary>
    /// Gets or sets the name of the line.
    /// </summary>
    public string Name { get; set; } = null!;
    /// <summary>
    /// Gets or sets the code of the line.
    /// </summary>
    public string Code { get; set; } = null!;
}
