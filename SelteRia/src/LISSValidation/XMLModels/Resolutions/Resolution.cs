/*
 * Base for XML-configured resolutions. GetLISSResolution wraps the subclass's TransformMethod in a
 * LISSResolution<T>. It uses the configured name or else a generated one, and an empty field list
 * when the subclass gives null.
 */
namespace SelteRia.LISSValidation.XMLModels.Resolutions;

using System.Xml.Serialization;

public abstract class Resolution
{
	[XmlAttribute("id")]
	public int ID { get; set; }

	[XmlAttribute("name")]
	public string Name { get; set; }

	protected abstract T[] TransformMethod<T>(T[] itemsToTransform, T[] items, string data1, string data2);
	protected abstract string GenerateResolutionName();
	protected abstract string[] FieldNames { get; }

	public LISSResolution<T> GetLISSResolution<T>() => new LISSResolution<T>(TransformMethod, Name ?? GenerateResolutionName(), ID, FieldNames ?? []);
}
