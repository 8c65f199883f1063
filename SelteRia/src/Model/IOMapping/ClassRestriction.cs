/*
 * Pairs a student Guid with a class Guid.
 */
namespace SelteRia.Model.IOMapping;

public class ClassRestriction
{
    //guid
    public Guid StudentID { get; set; }
    //guid
    public Guid ClassID { get; set; }
}
