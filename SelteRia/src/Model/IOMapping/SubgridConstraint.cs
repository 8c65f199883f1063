namespace SelteRia.Model.IOMapping;

/// <summary>
/// Defines a subgrid constraint for IO mapping.
/// </summary>
public class SubgridConstraint
{
    /// <summary>
    /// Gets or sets the subgrid constraint identifier. This is a Guid.
    /// </summary>
    public Guid SubgridConstraintID { get; set; }
    /// <summary>
    /// Gets or sets the option identifier. This is a Guid.
    /// </summary>
    public Guid OptionID { get; set; }
    /// <summary>
    /// Gets or sets the subgrid number.
    /// </summary>
    public int SubgridNo { get; set; }
    /// <summary>
    /// Gets or sets the minimum constraint value.
    /// </summary>
    public int Minimum { get; set; }
    /// <summary>
    /// Gets or sets the maximum constraint value.
    /// </summary>
    public int Maximum { get; set; }
}
