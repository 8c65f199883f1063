/*
 * Base for resolution libraries. GetResolver looks up a public static method by name on the
 * runtime subclass through reflection and binds it as a ResolutionMethod<T> delegate.
 */
namespace SelteRia.LISSValidation.XMLModels.Resolutions;

using System.Reflection;

public abstract class CustomResolutionMethodLibrary
{
	public ResolutionMethod<T> GetResolver<T>(string methodName)
	{
		var typeofThis = GetType();
		var methodInfo = typeofThis.GetMethod(methodName, BindingFlags.Public | BindingFlags.Static);
		if (methodInfo == null)
		{
			throw new Exception("Method '" + methodName + "' not found on type " + typeofThis.FullName);
		}

		return (ResolutionMethod<T>)Delegate.CreateDelegate(typeof(ResolutionMethod<T>), methodInfo);
	}
}
