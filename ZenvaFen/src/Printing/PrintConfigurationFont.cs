/*
 * Describes a font by string name, size, weight and decoration, and renders it either as CSS
 * declarations or as a ProxyFont for drawing.
 */
using Microsoft.Maui.Graphics;
using System.Runtime.Serialization;

namespace ZenvaFen.Printing
{
    [DataContract]
    public class PrintConfigurationFont
    {
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public string Size { get; set; }
        [DataMember]
        public string Weight { get; set; }
        [DataMember]
        public string Decoration { get; set; }

        public string RenderToCSS()
        {
            // Each declaration carries !important, and Size is emitted in points; for example,
            // Size "9" gives font-size: 9pt.
            return $"font-family: {Name} !important; font-size: {Size}pt !important; font-weight: {Weight} !important; font-style: {Decoration} !important;";
        }
        /// <summary>
        /// Return typed font implementation
        /// </summary>
        public ProxyFont RenderToFont(bool isHeader = false)
        {
            // Only the exact decoration "italic" maps to italic, so "Italic" or "normal" stay
            // normal. int.Parse throws if Size or Weight is not a whole number.
            var type = FontStyleType.Normal;
            if (Decoration == "italic")
            {
                type = FontStyleType.Italic;
            }
            return new ProxyFont()
            {
                IsHeader = isHeader,
                Name = Name,
                Size = int.Parse(Size),
                Weight = int.Parse(Weight),
                StyleType = type
            };
        }
    }
}
