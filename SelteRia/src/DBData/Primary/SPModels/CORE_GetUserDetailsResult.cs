namespace SelteRia.DBData.Primary.SPModels;

/// <summary>
/// A row of CORE_GetUserDetails: a user of the school (teachers and students on request).
/// </summary>
public partial class CORE_GetUserDetailsResult
{
    public int UserID { get; set; }

    public int PersonID { get; set; }

    public int SchoolID { get; set; }
}
