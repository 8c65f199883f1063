/*
 * An XML default entry: the element text becomes Value, and the optional matchfield, matchvalue
 * and groupfield attributes are kept as strings.
 */
using System;
using System.Xml.Serialization;

namespace SelteRia.Configuration
{
    public class Default
    {
        [XmlAttribute("matchfield")]
        public String MatchField { get; set; }

        [XmlAttribute("matchvalue")]
        public String MatchValue { get; set; }

        [XmlAttribute("groupfield")]
        public String GroupField { get; set; }

        [XmlText]
        public String Value { get; set; }
    }
}
