/*
 * Resolution that hands the transform to a public static method named by methodName on the shared
 * static Library. Library must be assigned before TransformMethod runs.
 */
namespace SelteRia.LISSValidation.XMLModels.Resolutions;

using System.Xml.Serialization;

public class CustomResolution : Resolution
{
	[XmlIgnore]
	public static CustomResolutionMethodLibrary Library { get; set; }

	[XmlAttribute("methodName")]
	public string MethodName { get; set; }

	[XmlAttribute("field1Name")]
	public string Field1Name { get; set; }

	[XmlAttribute("field2Name")]
	public string Field2Name { get; set; }

	/// <summary>
	/// Keeps only the non-empty names, so with only field2Name set there is a single entry.
	/// </summary>
	protected override string[] FieldNames => new[] { Field1Name, Field2Name }.Where(x => !string.IsNullOrEmpty(x)).ToArray();

	protected override string GenerateResolutionName()
	{
		return MethodName;
	}

	protected override T[] TransformMethod<T>(T[] itemsToTransform, T[] items, string data1, string data2)
	{
		var resolver = Library.GetResolver<T>(MethodName);
		return resolver(itemsToTransform, items, data1, data2);
	}
}
