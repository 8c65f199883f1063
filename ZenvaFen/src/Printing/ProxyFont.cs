/*
 * Implements the MAUI IFont with a name, size, weight and style, and converts itself to a
 * System.Drawing.Font.
 */
using Microsoft.Maui.Graphics;

namespace ZenvaFen.Printing
{
    public class ProxyFont : IFont
    {
        public bool IsHeader { get; set; }
        public string Name { get; set; }
        public float Size { get; set; }
        public int Weight { get; set; }
        public FontStyleType StyleType { get; set; }
        public System.Drawing.Font ToFont()
        {
            var style = System.Drawing.FontStyle.Regular;
            // Only a weight of exactly 700 counts as bold, so 600 or 800 render regular. IsHeader
            // forces bold, but a header with italic style and a weight below 700 loses its italic.
            if (Weight == 700 && StyleType == FontStyleType.Italic)
            {
                style = System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Italic;
            }
            else if (Weight == 700 || IsHeader)
            {
                style = System.Drawing.FontStyle.Bold;
            }
            else if(StyleType == FontStyleType.Italic)
            {
                style = System.Drawing.FontStyle.Italic;
            }
            return new System.Drawing.Font(Name, Size, style);
        }
    }
}
