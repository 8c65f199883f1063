/*
 * Property-only type linking a WP_SubjectID and WP_GroupID with a Count.
 */
namespace SelteRia.DBData.Primary.SPModels;

public partial class WP_GetSubjectsResult
{
    public int WP_SubjectID { get; set; }

    public int WP_GroupID { get; set; }

    public int Count { get; set; }
}
