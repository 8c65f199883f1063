/*
 * An abstract base that gives derived types a Guid, a group string and a code.
 */
namespace SelteRia.Model.IOMapping;

public abstract class ConstraintBase
{
    public Guid MyGuid { get; set; }
    public string Group { get; set; }
    //string
    public string OptionSb_Code { get; set; }
}
