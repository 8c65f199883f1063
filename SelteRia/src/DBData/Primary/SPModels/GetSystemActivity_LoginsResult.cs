namespace SelteRia.DBData.Primary.SPModels;

/// <summary>
/// A row of CORE_GetSystemActivity_Logins, keyed like the other system activity results.
/// </summary>
public partial class GetSystemActivity_LoginsResult
{
    public int PersonID { get; set; }

    public int UserID { get; set; }

    public int ClientSystemID { get; set; }

    public int SchoolID { get; set; }
}
