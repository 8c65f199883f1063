/*
 * Base for validator libraries. GetValidator looks up a public static method by name on the
 * runtime subclass through reflection and binds it as a ValidatorMethod<T> delegate.
 */
namespace SelteRia.LISSValidation.XMLModels.Validators;

using System.Reflection;

public abstract class CustomValidatorMethodLibrary
{
	public ValidatorMethod<T> GetValidator<T>(string methodName)
	{
		var typeofThis = GetType();
		var methodInfo = typeofThis.GetMethod(methodName, BindingFlags.Public | BindingFlags.Static);
		if (methodInfo == null)
		{
			throw new Exception("Method '" + methodName + "' not found on type " + typeofThis.FullName);
		}

		return (ValidatorMethod<T>)Delegate.CreateDelegate(typeof(ValidatorMethod<T>), methodInfo);
	}
}
