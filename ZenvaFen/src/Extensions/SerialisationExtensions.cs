namespace ZenvaFen.Extensions
{
    public static class SerialisationExtensions
    {
        /// <summary>
        /// value.XMLSerialize(ns): the extension form of UtilityMethods.XMLSerialize.
        /// </summary>
        public static string XMLSerialize<T>(this T value, string? ns = null)
        {
            return UtilityMethods.XMLSerialize(value, ns);
        }
    }
}
