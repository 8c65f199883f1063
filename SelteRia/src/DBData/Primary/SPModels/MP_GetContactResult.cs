namespace SelteRia.DBData.Primary.SPModels;

/// <summary>
/// A row of MP_GetContacts: a contact listed on the dashboard for the report date.
/// </summary>
public partial class MP_GetContactResult
{
    public string Name { get; set; }
}
