namespace SelteRia.LISSValidation.XMLModels.Validators;

using System.Reflection;
using System.Xml.Serialization;

/// <summary>
/// Marks items whose chosen property value appears more than once; the property may be of any type.
/// </summary>
public class UniqueValidator : Validator
{
	[XmlAttribute("propertyName")]
	public string PropertyName { get; set; }

	protected override string GenerateInvalidMessage()
	{
		return PropertyName + " must be unique";
	}

	protected override bool ValidateMethod<T>(T[] items, out T[] invalidItems)
	{
		var itemType = typeof(T);
		var pi       = itemType.GetProperty(PropertyName);
		if (pi == null)
		{
			throw new Exception($"Property '{PropertyName}' not found on type '{itemType.FullName}'");
		}

		// Every member of a duplicate group is reported. For values A, B, A, both A items are
		// invalid; grouping uses the values' default equality.
		invalidItems = items.GroupBy(i => pi.GetValue(i)).Where(g => g.Count() > 1).SelectMany(x => x).ToArray();
		return invalidItems.Count() == 0;
	}
}
