/*
 * Root of the validation XML; each schema element becomes one Schema entry.
 */
namespace SelteRia.LISSValidation.XMLModels;

using System.Xml.Serialization;

[XmlRoot("lissValidationConfig")]
public class LISSValidationConfig
{
	[XmlElement("schema")]
	public Schema[] Schemas { get; set; }
}
