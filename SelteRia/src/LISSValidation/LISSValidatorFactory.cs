/*
 * Reads the embedded validation XML once, in the static constructor, and answers lookups over it:
 * one validator by id across all schemas, the validators for a type or a schema, and a schema's
 * error codes and error behaviours. Calls with an optional schema name fall back to the schema
 * named Default when no name matches exactly.
 */
namespace SelteRia.LISSValidation;

using System.Reflection;
using System.Xml.Serialization;
using SelteRia.LISSValidation.XMLModels;
using SelteRia.LISSValidation.XMLModels.Resolutions;
using SelteRia.LISSValidation.XMLModels.Validators;

public static class LISSValidatorFactory
{
	private static LISSValidationConfig ValidationConfig { get; }

	private static Validator[] AllValidators { get; }

	private static Schema DefaultSchema { get; }

	static LISSValidatorFactory()
	{
		// If the resource cannot be read or deserialised, the static constructor throws, and every
		// later use of the class fails to initialise.
		using (var stream = Assembly.GetAssembly(typeof(LISSValidatorFactory)).GetManifestResourceStream("SelteRia.Configuration.LISSValidation.config"))
		{
			var serialiser = new XmlSerializer(typeof(LISSValidationConfig));
			ValidationConfig = serialiser.Deserialize(stream) as LISSValidationConfig;
		}

		// First throws when no schema is named Default, matched ignoring case; the other name
		// lookups here are case-sensitive.
		DefaultSchema = ValidationConfig.Schemas.First(x => string.Equals(x.Name, "Default", StringComparison.OrdinalIgnoreCase));
		AllValidators = ValidationConfig.Schemas.SelectMany(x => x.ValidationTypes).SelectMany(x => x.Validators).ToArray();
	}

	/// <summary>
	/// If ids repeat across schemas, the first in schema order wins. An unknown id returns null.
	/// </summary>
	public static LISSValidator<T> GetValidator<T>(int id) => AllValidators.FirstOrDefault(x => x.ID == id)?.GetLISSValidator<T>();

	public static LISSValidator<T>[] GetValidatorsForType<T>(string schemaName = null)
	{
		var schema = ValidationConfig.Schemas.FirstOrDefault(x => x.Name == schemaName) ?? DefaultSchema;

		// Matches typeof(T).Name, which has no namespace, ignoring case. If no type matches, the
		// result is an empty array.
		var type = schema.ValidationTypes?.FirstOrDefault(x => string.Equals(x.Name, typeof(T).Name, StringComparison.OrdinalIgnoreCase));
		return type == null ? [] : type.Validators.Select(x => x.GetLISSValidator<T>()).ToArray();
	}

	public static Validator[] GetValidatorsForSchema(string schemaName)
	{
		return ValidationConfig.Schemas.Where(x => x.Name == schemaName).SelectMany(x => x.ValidationTypes).SelectMany(x => x.Validators).ToArray();
	}

	public static ErrorCode[] GetErrorCodes(string schemaName = null)
	{
		var schema = ValidationConfig.Schemas.FirstOrDefault(x => x.Name == schemaName) ?? DefaultSchema;
		return schema.ErrorCodes?.ToArray() ?? [];
	}

	public static ErrorBehaviours GetErrorBehaviours(string schemaName = null)
	{
		var schema = ValidationConfig.Schemas.FirstOrDefault(x => x.Name == schemaName) ?? DefaultSchema;
		return schema.ErrorBehaviour;
	}
}
