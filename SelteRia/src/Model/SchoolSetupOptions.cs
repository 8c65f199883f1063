/*
 * Holds one school setup flag, ArchiveExisting.
 */
namespace SelteRia.Model;

public class SchoolSetupOptions
{
    public bool ArchiveExisting { get; set; }
}
