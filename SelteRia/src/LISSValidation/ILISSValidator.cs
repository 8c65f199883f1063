namespace SelteRia.LISSValidation
{
    /// <summary>
    /// The members of a validator that do not depend on the item type it checks.
    /// </summary>
    public interface ILISSValidator
    {
        string InvalidMessage { get; }
        int ID { get; }
    }
}
