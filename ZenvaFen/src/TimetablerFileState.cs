/*
 * The states a timetabler file can be in, each with a fixed integer value.
 */
namespace ZenvaFen
{
    public enum TimetablerFileState
    {
        NewFile = 0,
        Transfering = 1,
        Complete = 2,
        Error = 3,
        InvalidLocation = 4,
        Cancelled = 5,
        Removed = 6,
        ClassClash = 7
    }
}
