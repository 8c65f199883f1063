/*
 * Holds a constraint's Guid, group number, numeric and text type, limit and note.
 */
namespace SelteRia.Model.IOMapping;

public class Constraint
{
    public Guid ConstraintID { get; set; }
    public int GroupNo { get; set; }
    public int TypeOf { get; set; }
    public string TypeStr { get; set; }
    public int Limit { get; set; }
    public string Note { get; set; }
}
