/*
 * Describes one source-to-target field mapping deserialised from XML attributes. Boolean flags
 * that are absent from the element deserialise as false. Nested dataMappings and defaults wrappers
 * carry the per-item DataMapping and Default entries.
 */
using System.Xml.Serialization;

namespace SelteRia.Configuration
{
    public class FieldMapping
    {
        [XmlAttribute("source")]
        public string Source { get; set; }

        [XmlAttribute("target")]
        public string Target { get; set; }

        [XmlAttribute("isElement")]
        public bool IsElement { get; set; }

        [XmlAttribute("isCollection")]
        public bool IsCollection { get; set; }

        [XmlAttribute("dateAsNumber")]
        public bool DateAsNumber { get; set; }

        [XmlAttribute("ignore")]
        public bool Ignore { get; set; }

        /// <summary>
        /// The hyphenated XML attribute names "no-out" and "empty-null" bind to NoOut and
        /// EmptyNull.
        /// </summary>
        [XmlAttribute("no-out")]
        public bool NoOut { get; set; }

        [XmlAttribute("empty-null")]
        public bool EmptyNull { get; set; }

        [XmlAttribute("allowMissing")]
        public bool AllowMissing { get; set; }

        /// <summary>
        /// Each array expects a wrapper element whose repeated child elements become the items, for
        /// example dataMappings containing dataMapping.
        /// </summary>
        [XmlArray("dataMappings")]
        [XmlArrayItem("dataMapping")]
        public DataMapping[] DataMappings { get; set; }

        [XmlArray("defaults")]
        [XmlArrayItem("default")]
        public Default[] Defaults { get; set; }
    }
}
