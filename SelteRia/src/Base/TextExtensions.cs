namespace SelteRia
{
    /// <summary>
    /// String helpers the messaging and file managers call on their texts, and the models' With.
    /// </summary>
    public static class TextExtensions
    {
        /// <summary>
        /// Cuts the text to at most maxLength characters; null and shorter texts are returned as they are.
        /// </summary>
        public static string Truncate(this string value, int maxLength)
        {
            return value == null || value.Length <= maxLength ? value : value.Substring(0, maxLength);
        }

        /// <summary>
        /// Applies the changes to the item and returns it, so a model can fill its row in one expression.
        /// </summary>
        public static T With<T>(this T item, Action<T> change)
        {
            change(item);
            return item;
        }
    }
}
