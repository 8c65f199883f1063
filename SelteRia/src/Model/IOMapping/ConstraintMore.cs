/*
 * ConstraintMore adds no members to ConstraintBase; only its type differs.
 */
namespace SelteRia.Model.IOMapping
{
    public class ConstraintMore : ConstraintBase
    {
        public ConstraintMore() : base()
        {
        }
    }
}
