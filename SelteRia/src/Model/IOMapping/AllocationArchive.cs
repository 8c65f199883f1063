/*
 * Allocation subtype that adds no members, so it carries exactly the same properties.
 */
namespace SelteRia.Model.IOMapping
{
    public class AllocationArchive : Allocation
    {
        public AllocationArchive()
        {
        }
    }
}
