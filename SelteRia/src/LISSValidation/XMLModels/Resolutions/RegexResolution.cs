namespace SelteRia.LISSValidation.XMLModels.Resolutions;

using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Serialization;

/// <summary>
/// Resolution that rewrites one string property of each item to transform, in place, using a regex
/// replacement. The pattern and replacement come from the attributes, or else from data1 and data2.
/// When both attributes are empty it counts as custom and asks for the two fields.
/// </summary>
public class RegexResolution : Resolution
{
	[XmlAttribute("regex")]
	public string Regex { get; set; }

	[XmlAttribute("replacement")]
	public string Replacement { get; set; }

	[XmlAttribute("propertyName")]
	public string PropertyName { get; set; }

	private bool IsCustom => string.IsNullOrEmpty(Regex) && string.IsNullOrEmpty(Replacement);

	protected override string[] FieldNames => IsCustom ? ["Regex", "Replacement"] : null;

	protected override string GenerateResolutionName()
	{
		return IsCustom ? "Custom regex replacement" : $"Replace '{Regex}' with '{Replacement}'";
	}

	protected override T[] TransformMethod<T>(T[] itemsToTransform, T[] allItimes, string data1, string data2)
	{
		var itemType = typeof(T);
		var pi       = itemType.GetProperty(PropertyName);
		if (pi == null)
		{
			throw new Exception($"Property '{PropertyName}' not found on type '{itemType.FullName}'");
		}

		if (pi.PropertyType != typeof(string))
		{
			throw new Exception($"Property '{PropertyName}' on type '{itemType.FullName}' is not a string");
		}

		// With no pattern from either source, the items come back unchanged.
		if ((Regex == null) && (data1 == null))
		{
			return itemsToTransform;
		}

		// A non-null regex attribute takes precedence over data1.
		var rx = new Regex(Regex ?? data1);
		foreach (var item in itemsToTransform)
		{
			var stringToReplace = (string)pi.GetValue(item);
			if (stringToReplace == null)
			{
				continue;
			}

			// Null values are skipped. The replacement falls back to data2, then to an empty
			// string. For example, the pattern \s+ with no replacement turns "a b" into "ab".
			pi.SetValue(item, rx.Replace(stringToReplace, Replacement ?? data2 ?? ""));
		}

		// Returns the same array it was given; the items in it have been changed.
		return itemsToTransform;
	}
}
