/*
 * ConstraintLess adds no members to ConstraintBase; only its type differs.
 */
namespace SelteRia.Model.IOMapping
{
    public class ConstraintLess : ConstraintBase
    {
        public ConstraintLess() : base()
        {
        }
    }
}
