/*
 * Settable IFile holding a file's id, name and creation time.
 */
namespace ZenvaFen.Dependency
{
    public class DefaultIFileItem : IFile
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public DateTime CreatedOn { get; set; }
    }
}
