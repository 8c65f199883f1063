namespace SelteRia.LISSValidation.XMLModels.Resolutions;

/// <summary>
/// Resolution that drops every item to transform by returning an empty array; it needs no extra
/// fields.
/// </summary>
public class SkipResolution : Resolution
{
	protected override string[] FieldNames => null;

	protected override string GenerateResolutionName()
	{
		return "Skip item";
	}

	protected override T[] TransformMethod<T>(T[] itemsToTransform, T[] items, string data1, string data2)
	{
		return [];
	}
}
