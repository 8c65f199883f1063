/*
 * Validator whose check is a public static method named by methodName on the shared static
 * Library. Library must be assigned before validation runs. The generated message is the method
 * name.
 */
namespace SelteRia.LISSValidation.XMLModels.Validators;

using System.Xml.Serialization;

public class CustomValidator : Validator
{
	[XmlIgnore]
	public static CustomValidatorMethodLibrary Library { get; set; }

	[XmlAttribute("methodName")]
	public string MethodName { get; set; }

	protected override string GenerateInvalidMessage()
	{
		return MethodName;
	}

	protected override bool ValidateMethod<T>(T[] items, out T[] invalidItems)
	{
		var validator = Library.GetValidator<T>(MethodName);
		return validator(items, out invalidItems);
	}
}
