namespace SelteRia
{
    /// <summary>
    /// String helpers the messaging and file managers call on their texts.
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
    }
}
