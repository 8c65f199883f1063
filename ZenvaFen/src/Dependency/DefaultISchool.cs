/*
 * Settable ISchool holding a school's id and name.
 */
namespace ZenvaFen.Dependency
{
    public class DefaultISchool : ISchool
    {
        public long Id { get; set; }
        public string Name { get; set; }
    }
}
