using System.IO.Compression;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Newtonsoft.Json;
using ZenvaFen.Security.Errors;

namespace ZenvaFen
{
    /// <summary>
    /// Shared helpers: file compression (a zip archive holding one entry per named file), JSON and
    /// XML serialisation, and small checks used by the data services.
    /// </summary>
    public static class UtilityMethods
    {
        /// <summary>
        /// Packs data into a zip archive as a single entry called name.
        /// </summary>
        public static byte[] CompressByteStream(string name, byte[] data)
        {
            using (var output = new MemoryStream())
            {
                using (var archive = new ZipArchive(output, ZipArchiveMode.Create, true))
                {
                    var entry = archive.CreateEntry(string.IsNullOrEmpty(name) ? "data" : name, CompressionLevel.Optimal);
                    using (var entryStream = entry.Open())
                        entryStream.Write(data, 0, data.Length);
                }
                return output.ToArray();
            }
        }

        /// <summary>
        /// Returns the entry called name from a zip made by CompressByteStream, or the first entry
        /// when no entry has that name.
        /// </summary>
        public static byte[] DecompressByteStream(string name, byte[] data)
        {
            using (var archive = new ZipArchive(new MemoryStream(data), ZipArchiveMode.Read))
            {
                var entry = archive.GetEntry(name ?? string.Empty) ?? archive.Entries.FirstOrDefault();
                if (entry == null) return Array.Empty<byte>();
                using (var entryStream = entry.Open())
                using (var output = new MemoryStream())
                {
                    entryStream.CopyTo(output);
                    return output.ToArray();
                }
            }
        }

        /// <summary>
        /// As DecompressByteStream, for data that arrives either as the zip itself or as its base64
        /// text.
        /// </summary>
        public static byte[] DecompressEncodedByteStream(string name, byte[] data)
        {
            if (data.Length > 1 && data[0] == (byte)'P' && data[1] == (byte)'K')
                return DecompressByteStream(name, data);

            return DecompressByteStream(name, Convert.FromBase64String(Encoding.ASCII.GetString(data).Trim()));
        }

        /// <summary>
        /// Every file in a zip archive, keyed by its path inside the archive.
        /// </summary>
        public static Dictionary<string, MemoryStream> DecompressByteStreamByZIP(string name, byte[] data)
        {
            var result = new Dictionary<string, MemoryStream>();
            using (var archive = new ZipArchive(new MemoryStream(data), ZipArchiveMode.Read))
            {
                foreach (var entry in archive.Entries.Where(a => !string.IsNullOrEmpty(a.Name)))
                {
                    var output = new MemoryStream();
                    using (var entryStream = entry.Open())
                        entryStream.CopyTo(output);
                    output.Position = 0;
                    result[entry.FullName] = output;
                }
            }
            return result;
        }

        public static string JsonSerialize<T>(T value)
        {
            return JsonConvert.SerializeObject(value);
        }

        public static T JsonDeserialize<T>(string value)
        {
            return JsonConvert.DeserializeObject<T>(value)!;
        }

        /// <summary>
        /// Serialises value as XML, with ns as the default namespace when one is given.
        /// </summary>
        public static string XMLSerialize<T>(T value, string? ns = null)
        {
            var serializer = ns == null ? new XmlSerializer(typeof(T)) : new XmlSerializer(typeof(T), ns);
            using (var writer = new StringWriter())
            {
                serializer.Serialize(writer, value);
                return writer.ToString();
            }
        }

        public static T XMLDeserialize<T>(string value)
        {
            var serializer = new XmlSerializer(typeof(T));
            using (var reader = XmlReader.Create(new StringReader(value)))
                return (T)serializer.Deserialize(reader)!;
        }

        /// <summary>
        /// A per-user key derived from the user id and the HMACKey setting, handed to clients as
        /// their encryption key.
        /// </summary>
        public static string GetEncryptionUserHash(long userId)
        {
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(ZenvaFen.Settings.Settings.GetSetting("HMACKey", "HMAC_KEY_PLACEHOLDER"))))
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(userId.ToString())));
        }

        /// <summary>
        /// "Male"/"M" gives "M", "Female"/"F" gives "F", anything else "N".
        /// </summary>
        public static string GenderToShort(this string? gender)
        {
            var value = gender?.Trim().ToUpperInvariant();
            if (value == "M" || value == "MALE") return "M";
            if (value == "F" || value == "FEMALE") return "F";
            return "N";
        }

        public static string GenderToLong(this string? gender)
        {
            switch (GenderToShort(gender))
            {
                case "M": return "Male";
                case "F": return "Female";
                default: return "Unknown";
            }
        }

        public static bool ValidateEmail(this string? email)
        {
            if (string.IsNullOrWhiteSpace(email)) return false;
            return MailAddress.TryCreate(email.Trim(), out var address) && address.Address == email.Trim() && address.Host.Contains('.');
        }

        /// <summary>
        /// Throws InvalidInputException naming the duplicated values, whether they repeat within the
        /// items sent (duplicates) or against stored records (existing).
        /// </summary>
        public static void CheckDuplicates(string name, IEnumerable<string> duplicates, IEnumerable<string> existing)
        {
            var found = duplicates.Concat(existing).Distinct().ToList();
            if (found.Count > 0)
                throw new InvalidInputException($"Duplicate {name} values are not allowed: {string.Join(", ", found)}");
        }

        /// <summary>
        /// Runs action over the list in consecutive pages of at most pageSize items, in order, so
        /// that each page can go into one bounded query.
        /// </summary>
        public static void CollectionPaging<T>(this List<T> items, int pageSize, Action<List<T>> action)
        {
            for (int i = 0; i < items.Count; i += pageSize)
                action(items.GetRange(i, Math.Min(pageSize, items.Count - i)));
        }

        /// <summary>
        /// Whole months from start to end (negative when end is earlier).
        /// </summary>
        public static int GetMonthDifference(DateTime start, DateTime end)
        {
            var months = (end.Year - start.Year) * 12 + end.Month - start.Month;
            if (months > 0 && end.Day < start.Day) months--;
            else if (months < 0 && end.Day > start.Day) months++;
            return months;
        }
    }
}
