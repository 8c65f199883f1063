namespace SelteRia.DBData.Primary.SPModels;

/// <summary>
/// A row of CORE_GetUserSchools: a school the user belongs to, with its city, state and country
/// names.
/// </summary>
public partial class CORE_GetUserSchoolsResult
{
    public int ID { get; set; }
    public string Name { get; set; }
    public string DisplayName { get; set; }
    public int ExpiryMonth { get; set; }
    public string Timezone { get; set; }
    public string City { get; set; }
    public string State { get; set; }
    public string Country { get; set; }
}
