/*
 * Settable IDay holding a day number and its display text.
 */
namespace ZenvaFen.Dependency
{
    public class DefaultDayItem : IDay
    {
        public int Day { get; set; }
        public string Display { get; set; }
    }
}
