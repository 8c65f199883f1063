namespace SelteRia.DBData.Primary.SPModels;

/// <summary>
/// A row of CORE_UserOrganisationAccess: an organisation unit the user may reach; Type holds the
/// OrganisationUnitType value.
/// </summary>
public partial class UserOrganisationAccessResult
{
    public int ID { get; set; }
    public int SchoolID { get; set; }
    public int? ParentID { get; set; }
    public string Name { get; set; }
    public int Type { get; set; }
}
