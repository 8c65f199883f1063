/*
 * Binds an errorBehaviours element. Its repeated callErrorBehaviour children sit directly under
 * it, and three default-prefixed attributes hold schema-level severities.
 */
namespace SelteRia.LISSValidation.XMLModels;

using System.Xml.Serialization;
using ZenvaFen.Dependency;

public class ErrorBehaviours
{
	[XmlElement("callErrorBehaviour")]
	public CallErrorBehaviour[] CallErrorBehaviours { get; set; }

	[XmlAttribute("defaultUnsupportedBehaviour")]
	public ErrorSeverity DefaultUnsupportedBehaviour { get; set; }

	[XmlAttribute("defaultErrorBehaviour")]
	public ErrorSeverity DefaultErrorBehaviour { get; set; }

	[XmlAttribute("defaultNoConnectionBehaviour")]
	public ErrorSeverity DefaultNoConnectionBehaviour { get; set; }
}
