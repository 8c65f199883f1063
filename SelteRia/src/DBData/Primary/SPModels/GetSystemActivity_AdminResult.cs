/*
 * Property-only type holding four integer IDs and an int Active value.
 */
namespace SelteRia.DBData.Primary.SPModels;

public partial class GetSystemActivity_AdminResult
{
    public int PersonID { get; set; }

    public int UserID { get; set; }

    public int ClientSystemID { get; set; }

    public int SchoolID { get; set; }

    public int Active { get; set; }
}
