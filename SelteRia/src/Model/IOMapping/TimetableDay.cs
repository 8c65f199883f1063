/*
 * Holds a day's display name and code as two strings.
 */
namespace SelteRia.Model.IOMapping
{
    public class TimetableDay
    {
        public string Name { get; set; }
        public string Code { get; set; }
    }
}
