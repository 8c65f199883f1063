/*
 * Property-only type for a code and status; IsAvailable, CannotUse and IsEmergency are ints, not
 * bools.
 */
namespace SelteRia.DBData.Primary.SPModels;

public partial class DO_GetTeacherStatusDetailsResult
{
    public string Code { get; set; }

    public string Status { get; set; }

    public int StatusType { get; set; }

    public int IsAvailable { get; set; }

    public int CannotUse { get; set; }

    public int IsEmergency { get; set; }

    public int Order { get; set; }
}
