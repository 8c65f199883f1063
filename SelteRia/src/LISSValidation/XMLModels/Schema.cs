/*
 * One named schema. It holds the validator groups for each type, its error codes and its error
 * behaviour settings. Type here is this namespace's class, not System.Type.
 */
namespace SelteRia.LISSValidation.XMLModels;

using System.Xml.Serialization;

public class Schema
{
	[XmlAttribute("name")]
	public string Name { get; set; }

	[XmlArray("validationTypes")]
	[XmlArrayItem("type")]
	public Type[] ValidationTypes { get; set; }

	[XmlArray("errorCodes")]
	[XmlArrayItem("errorCode")]
	public ErrorCode[] ErrorCodes { get; set; }

	[XmlElement("errorBehaviours")]
	public ErrorBehaviours ErrorBehaviour { get; set; }
}
