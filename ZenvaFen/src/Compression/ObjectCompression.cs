/*
 * Extension methods that serialize a value to JSON with System.Text.Json and pass the text to
 * StringCompression. The reverse methods decompress first and deserialize last. The plain pair
 * gives gzip bytes held one per char, and the web pair base64-encodes that for transport.
 */
using System.Text.Json;

namespace ZenvaFen.Compression
{
    public static class ObjectCompression
    {
        public static string Compress<T>(this T value)
        {
            string inputString = JsonSerializer.Serialize<T>(value);
            return inputString.Compress();
        }

        public static T Decompress<T>(this string value)
        {
            string inputString = value.Decompress();
            return JsonSerializer.Deserialize<T>(inputString);
        }

        public static string CompressWebString<T>(this T value)
        {
            string inputString = JsonSerializer.Serialize<T>(value);
            return StringCompression.CompressWebString(inputString);
        }

        public static T DecompressWebString<T>(this string value)
        {
            string inputString = StringCompression.DecompressWebString(value);
            return JsonSerializer.Deserialize<T>(inputString);
        }
    }
}
