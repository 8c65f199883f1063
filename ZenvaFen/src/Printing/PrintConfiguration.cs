/*
 * Holds the serializable print settings for a report: fonts for the school title, table head and
 * table body, page orientation, margins and column options. The constructor fills in Verdana
 * fonts, portrait orientation and 10-unit margins. RenderFontsAsStyle turns the fonts into one
 * HTML style element, using the selector lists from the two selector-building methods.
 */
using System;
using System.Runtime.Serialization;

namespace ZenvaFen.Printing
{
    [DataContract]
    public class PrintConfiguration
    {
        
        [DataMember]
        public PrintConfigurationFont SchoolFont { get; set; }
        [DataMember]
        public PrintConfigurationFont TableHeadFont { get; set; }
        [DataMember]
        public PrintConfigurationFont TableFont { get; set; }
        [DataMember]
        public Orientation PageOrientation { get; set; }
        [DataMember]
        public bool SeparatePages { get; set; }
        [DataMember]
        public PrintConfigurationMargin Margin { get; set; }
        [DataMember]
        public bool AddColumns { get; set; }
        [DataMember]
        public int NoColumns { get; set; }
        [DataMember]
        public int ColWidth { get; set; }
        [DataMember]
        public DateTime PrintDate { get; set; }

        /// <summary>
        /// Fields not set here keep their type defaults: SeparatePages is false, NoColumns and
        /// ColWidth are 0, and PrintDate is DateTime.MinValue.
        /// </summary>
        public PrintConfiguration()
        {
            SchoolFont = new PrintConfigurationFont()
            {
                Name = "Verdana",
                Decoration = "normal",
                Size = "14",
                Weight="500"
            };
            // Size and weight are strings that RenderToFont parses as integers, so they must stay
            // whole numbers.
            TableHeadFont = new PrintConfigurationFont()
            {
                Name = "Verdana",
                Decoration = "normal",
                Size = "12",
                Weight = "700"
            };
            TableFont = new PrintConfigurationFont()
            {
                Name = "Verdana",
                Decoration = "normal",
                Size = "9",
                Weight="500"
            };
            PageOrientation = Orientation.Portrait;
            Margin = new PrintConfigurationMargin()
            {
                Top=10,
                Left=10,
                Bottom=10,
                Right=10
            };
            AddColumns = false;
        }

        public string RenderTableStyle()
        {
            // Comma-joined selectors for every head, body and foot cell, with and without the
            // table class; there is no trailing comma, so a rule block can follow directly.
            return "table thead tr td," +
                "table thead tr th," +
                "table thead tr th div," +
                "table tbody tr td," +
                "table tbody tr td div," +
                "table tfoot tr td," +
                "table.table thead tr td," +
                "table.table thead tr th," +
                "table.table thead tr th div," +
                "table.table tbody tr td," +
                "table.table tbody tr td div," +
                "table.table tfoot tr td";
        }
        public string RenderTeableHeadStyle()
        {
            return "table thead tr th, table thead tr th div," +
                " table.table thead tr th, table.table thead tr th div," +
                " .fixed-header table.table thead tr th, .fixed-header table.table thead tr th div";
        }

        public string RenderFontsAsStyle()
        {
            // Body and table cells take the table font, and header cells are then forced bold with
            // !important. The school-title class takes the school font, and page titles and h1 to
            // h3 take the table head font.
            return "<style>body," + RenderTableStyle() + " { " + TableFont.RenderToCSS() + "} " + RenderTeableHeadStyle() + " { font-weight: bold !important; }" +
                " .school-title {" + SchoolFont.RenderToCSS() + "} .page-title,h1,h2,h3 {" + TableHeadFont.RenderToCSS() + "}</style>";
        }
        public enum Orientation
        {
            Portrait,
            Landscape
        }
    }
}
