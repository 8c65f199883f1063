/*
 * Base for XML-configured validators. It carries an id, an optional message and resolutions
 * grouped by element kind.
 */
namespace SelteRia.LISSValidation.XMLModels.Validators;

using System.Xml.Serialization;
using SelteRia.LISSValidation.XMLModels.Resolutions;

public abstract class Validator
{
	[XmlAttribute("id")]
	public int ID { get; set; }

	[XmlAttribute("invalidMessage")]
	public string InvalidMessage { get; set; }

	[XmlElement("skipResolution")]
	public SkipResolution[] SkipResolutions { get; set; }

	[XmlElement("customResolution")]
	public CustomResolution[] CustomResolutions { get; set; }

	[XmlElement("regexResolution")]
	public RegexResolution[] RegexResolutions { get; set; }

	[XmlElement("truncateExtendResolution")]
	public TruncateExtendResolution[] TruncateExtendResolutions { get; set; }

	[XmlIgnore]
	public Resolution[] Resolutions => 
		new[]
		{
			SkipResolutions ?? Array.Empty<Resolution>(),
			CustomResolutions ?? Array.Empty<Resolution>(),
			RegexResolutions ?? Array.Empty<Resolution>(),
			TruncateExtendResolutions ?? Array.Empty<Resolution>()
		}.SelectMany(x => x).ToArray();

	protected abstract bool ValidateMethod<T>(T[] items, out T[] invalidItems);
	protected abstract string GenerateInvalidMessage();

	/// <summary>
	/// Wraps ValidateMethod with the configured message, or else a generated one, and converts each
	/// resolution for T.
	/// </summary>
	public LISSValidator<T> GetLISSValidator<T>() => new LISSValidator<T>(ValidateMethod, InvalidMessage ?? GenerateInvalidMessage(), ID, Resolutions.Select(x => x.GetLISSResolution<T>()).ToArray());
}
