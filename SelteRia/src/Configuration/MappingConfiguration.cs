/*
 * Describes the XML shape of a mapping configuration document: a root element holding mappings,
 * each with a format type, a file extension and object entries with their fields. Each object
 * entry carries a source, a condition text and flags, and its condition is turned into a Filter on
 * first access.
 */
using System.Xml.Serialization;

namespace SelteRia.Configuration;

[XmlRoot("mappingConfiguration")]
public class MappingConfiguration
{
    [XmlArray("mappings")]
    [XmlArrayItem("mapping")]
    public MappingDefinition[] Mappings { get; set; }
}

public class MappingDefinition
{
    public enum MappingType
    {
        /// <summary>
        /// Numbering starts at 1, so XML is 2 and JSON 3; a Type never set stays 0, which matches
        /// none of them.
        /// </summary>
        MDB = 1,
        XML,
        JSON
    }

    [XmlAttribute("type")]
    public MappingType Type { get; set; }

    [XmlAttribute("extension")]
    public string Extension { get; set; }

    [XmlArray("objects")]
    [XmlArrayItem("object")]
    public ObjectFieldMappings[] Objects { get; set; }
}

public class ObjectFieldMappings
{
    [XmlAttribute("type")]
    public string Type { get; set; }

    [XmlAttribute("source")]
    public string Source { get; set; }

    [XmlAttribute("sourceName")]
    public string SourceName { get; set; }

    [XmlAttribute("condition")]
    public string Condition { get; set; }

    /// <summary>
    /// An omitted attribute leaves the default of 0.
    /// </summary>
    [XmlAttribute("minimumInstances")]
    public int MinimumInstances { get; set; }

    [XmlAttribute("ignore")]
    public bool Ignore { get; set; }

    [XmlArray("fields")]
    [XmlArrayItem("field")]
    public FieldMapping[] Fields { get; set; }

    /// <summary>
    /// Built from Condition on first read and cached, so a later change to Condition does not
    /// affect this Filter.
    /// </summary>
    private Filter _filter;
    public Filter Filter
    {
        get
        {
            if (_filter == null)
            {
                _filter = new Filter(Condition);
            }
            return _filter;
        }
    }
}
