namespace SelteRia.DBData.Primary.SPModels;

public partial class Messaging_VerifyContacts
{
    /// <summary>
    /// Holds the contacts reported as invalid, packed into one string.
    /// </summary>
    public string Invalid { get; set; }

    /// <summary>
    /// One verified recipient ID per row, as the procedure returns it.
    /// </summary>
    public string Recipients { get; set; }
}
