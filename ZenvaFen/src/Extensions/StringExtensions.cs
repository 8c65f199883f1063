using System.Text;

namespace ZenvaFen.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// The same text always gives the same Guid (ZenvaFen.Hashing.GuidGeneration).
        /// </summary>
        public static Guid ToGuid(this string value)
        {
            return ZenvaFen.Hashing.GuidGeneration.GenerateGuid(value);
        }

        /// <summary>
        /// "LinkedStudentService" gives "linkedStudentService".
        /// </summary>
        public static string ToCamelCase(this string value)
        {
            if (string.IsNullOrEmpty(value) || char.IsLower(value[0])) return value;
            return char.ToLowerInvariant(value[0]) + value.Substring(1);
        }

        /// <summary>
        /// The url without its query string (and fragment).
        /// </summary>
        public static string StripQuerystring(this string value)
        {
            var index = value.IndexOfAny(new[] { '?', '#' });
            return index < 0 ? value : value.Substring(0, index);
        }

        /// <summary>
        /// Base64url (RFC 4648 §5, no padding) of the UTF-8 text, as used in JWT segments.
        /// </summary>
        public static string Base64Encode(this string value)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(value)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        /// <summary>
        /// A sentence made ready to follow "..., ": the first letter lower-cased and any closing
        /// full stop dropped ("Root element is missing." gives "root element is missing").
        /// </summary>
        public static string ToSuffix(this string value)
        {
            if (string.IsNullOrEmpty(value)) return value;
            return (char.ToLowerInvariant(value[0]) + value.Substring(1)).TrimEnd('.');
        }
    }
}
