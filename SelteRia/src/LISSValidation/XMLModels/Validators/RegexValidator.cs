namespace SelteRia.LISSValidation.XMLModels.Validators;

using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Serialization;

/// <summary>
/// Checks one string property of each item against a regex. By default, items that do not match are
/// invalid; isMatch="false" reverses this.
/// </summary>
public class RegexValidator : Validator
{
	[XmlAttribute("regex")]
	public string Regex { get; set; }

	[XmlAttribute("propertyName")]
	public string PropertyName { get; set; }

	[XmlAttribute("isMatch")]
	public string IsMatch { get; set; }

	protected override string GenerateInvalidMessage()
	{
		return PropertyName + " must conform to the following regex pattern: '" + Regex + "'";
	}

	protected override bool ValidateMethod<T>(T[] items, out T[] invalidItems)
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

		var rx = new Regex(Regex);
		// Only the exact lowercase "false" reverses the check; "False" or any other value keeps
		// the default.
		if (!string.IsNullOrEmpty(IsMatch) && IsMatch == "false")
		{
			invalidItems = items.Where(x => rx.IsMatch((string)pi.GetValue(x))).ToArray();
		}
		else
		{
			invalidItems = items.Where(x => !rx.IsMatch((string)pi.GetValue(x))).ToArray();
		}

		return invalidItems.Length == 0;
	}
}
