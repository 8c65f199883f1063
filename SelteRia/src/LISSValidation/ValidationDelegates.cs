/*
 * Signatures for array validators returning invalid items, and for array-transforming resolvers.
 */
namespace SelteRia.LISSValidation
{
	public delegate bool ValidatorMethod<T>(T[] items, out T[] invalidItems);

	public delegate T[] ResolutionMethod<T>(T[] itemsToTransform, T[] allItems, string data1, string data2);
}
