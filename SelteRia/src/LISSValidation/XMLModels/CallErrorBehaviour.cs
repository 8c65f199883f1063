/*
 * Binds one named callErrorBehaviour element, whose attributes give three severities: for
 * unsupported, error and no-connection cases.
 */
namespace SelteRia.LISSValidation.XMLModels;

using System.Xml.Serialization;
using ZenvaFen.Dependency;

public class CallErrorBehaviour
{
	[XmlAttribute("name")]
	public string Name { get; set; }

	[XmlAttribute("unsupportedBehaviour")]
	public ErrorSeverity UnsupportedBehaviour { get; set; }

	[XmlAttribute("errorBehaviour")]
	public ErrorSeverity ErrorBehaviour { get; set; }

	[XmlAttribute("noConnectionBehaviour")]
	public ErrorSeverity NoConnectionBehaviour { get; set; }
}
