/*
 * Describes one source-to-target field pairing read from XML. In each item the element text is the
 * field name and the dataType attribute is kept as a plain string.
 */
using System;
using System.Xml.Serialization;

namespace SelteRia.Configuration
{
    [XmlRoot("dataMapping")]
    public class DataMapping
    {
        [XmlElement("source")]
        public DataMappingItem Source { get; set; }

        [XmlElement("target")]
        public DataMappingItem Target { get; set; }
    }

    public class DataMappingItem
    {
        [XmlAttribute("dataType")]
        public String DataType { get; set; }

        [XmlText]
        public String FieldName { get; set; }
    }
}
