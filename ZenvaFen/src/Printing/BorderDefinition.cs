/*
 * Pairs an OpenXml Wordprocessing border weight with a System.Drawing color; the constructor sets
 * both, and either can be reassigned later.
 */
using DocumentFormat.OpenXml.Wordprocessing;

using System.Drawing;
using Color = System.Drawing.Color;

namespace ZenvaFen.Printing
{
    public class BorderDefinition
    {
        public BorderValues Weight { get; set; }
        public Color Color { get; set; }
        public BorderDefinition(BorderValues weight,Color color)
        {
            Weight = weight;
            Color = color;
        }
    }
}
