/*
 * Checks the length of one string property on each item against optional minimum and maximum
 * bounds. The bounds are kept as strings so that a missing attribute means no bound.
 */
namespace SelteRia.LISSValidation.XMLModels.Validators;

using System.Reflection;
using System.Xml.Serialization;

public class LengthValidator : Validator
{
	[XmlAttribute("minLength")]
	public string XMLMinLength { get; set; }

	/// <summary>
	/// int.Parse runs on every read, so a non-numeric attribute throws only when the limit is used.
	/// </summary>
	public int? MinLength => string.IsNullOrEmpty(XMLMinLength) ? null : int.Parse(XMLMinLength);

	[XmlAttribute("maxLength")]
	public string XMLMaxLength { get; set; }

	public int? MaxLength => string.IsNullOrEmpty(XMLMaxLength) ? null : int.Parse(XMLMaxLength);

	[XmlAttribute("propertyName")]
	public string PropertyName { get; set; }

	protected override string GenerateInvalidMessage()
	{
		string isAre                        = (MinLength == null) || (MaxLength == null) ? (MinLength == null) ? "at most" : "at least" : "between";
		// Worked example: with minimum 3 and maximum 10 the message reads "Name must be between 3
		// and 10 characters long". The word is singular only when the bound shown, the maximum if
		// present, equals 1.
		return string.Format("{0} must be {1} {2} {3} {4} character{5} long", PropertyName, isAre, MinLength, isAre == "between" ? "and" : null, MaxLength, (MaxLength ?? MinLength) != 1 ? "s" : null);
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

		invalidItems = items.Where(x =>
		{
			var stringToTest = (string)pi.GetValue(x);
			// Both bounds are inclusive. With 3 to 10, lengths 2 and 11 fail while 3 and 10 pass,
			// and an absent bound is not checked.
			return ((MinLength != null) && (stringToTest.Length < MinLength.Value)) || ((MaxLength != null) && (stringToTest.Length > MaxLength.Value));
		}).ToArray();
		return invalidItems.Length == 0;
	}
}
