/*
 * Holds a single Items string; nothing here parses its contents.
 */
namespace SelteRia.Model.IOMapping
{
    public class CustomView
    {
        public string Items { get; set; }
    }
}
