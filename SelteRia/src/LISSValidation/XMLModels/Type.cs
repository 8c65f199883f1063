/*
 * Holds validators for the item type given by the name attribute, grouped by XML element kind.
 */
namespace SelteRia.LISSValidation.XMLModels;

using System.Xml.Serialization;
using SelteRia.LISSValidation.XMLModels.Validators;

public class Type
{
	[XmlAttribute("name")]
	public string Name { get; set; }

	[XmlElement("regexValidator")]
	public RegexValidator[] RegexValidators { get; set; }

	[XmlElement("lengthValidator")]
	public LengthValidator[] LengthValidators { get; set; }

	[XmlElement("uniqueValidator")]
	public UniqueValidator[] UniqueValidators { get; set; }

	[XmlElement("customValidator")]
	public CustomValidator[] CustomValidators { get; set; }

	[XmlIgnore]
	public Validator[] Validators
	{
		get
		{
			var emptyArray = Array.Empty<Validator>();
			// The order is fixed: regex, then length, unique and custom. A missing group adds
			// nothing, and each access builds a new array.
			return new[]
			{
				RegexValidators ?? emptyArray,
				LengthValidators ?? emptyArray,
				UniqueValidators ?? emptyArray,
				CustomValidators ?? emptyArray
			}.SelectMany(x => x).ToArray();
		}
	}
}
