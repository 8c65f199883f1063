namespace SelteRia.Business;

/// <summary>
/// Thrown when an item a caller names by its code or ID does not exist.
/// </summary>
public class ItemNotFoundException : Exception
{
    public ItemNotFoundException(string message) : base(message)
    {
    }
}
