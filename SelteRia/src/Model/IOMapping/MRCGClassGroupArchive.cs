/*
 * Reuses every MRCGClassGroup property unchanged under a separate archive type.
 */
namespace SelteRia.Model.IOMapping
{
    public class MRCGClassGroupArchive : MRCGClassGroup
    {
    }
}
