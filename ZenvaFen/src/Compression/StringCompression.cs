using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace ZenvaFen.Compression
{
    public static class StringCompression
    {
        public static string Compress(this string value)
        {
            // The text is written as UTF-8, so chars above U+00FF survive too.
            byte[] inputByte = Encoding.UTF8.GetBytes(value);

            using (var outStream = new MemoryStream())
            {
                using (var tinyStream = new GZipStream(outStream, CompressionLevel.Optimal))
                {
                    tinyStream.Write(inputByte, 0, inputByte.Length);
                    tinyStream.Flush();
                    tinyStream.Close();
                    outStream.Flush();
                    outStream.Close();
                    // ToArray still works after the stream is closed, so closing first is allowed.
                    inputByte = outStream.ToArray();
                }
            }

            // Each byte maps to one char (0 to 255), so Decompress can reverse it exactly.
            StringBuilder sb = new StringBuilder(inputByte.Length);
            foreach (byte b in inputByte)
            {
                sb.Append((char)b);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Compress the raw bytes of data using gzip
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static byte[] CompressByte(byte[] data)
        {
            using (var outStream = new MemoryStream())
            {
                using (var tinyStream = new GZipStream(outStream, CompressionLevel.Optimal))
                {
                    tinyStream.Write(data, 0, data.Length);
                    tinyStream.Flush();
                    tinyStream.Close();
                }
                // The GZipStream is disposed first, so the gzip footer is written before the bytes
                // are read.
                return outStream.ToArray();
            }
        }

        /// <summary>
        /// Decompress raw bytes using gzip
        /// </summary>
        /// <param name="data"></param>
        public static string DeCompressByte(byte[] data)
        {
            // This first allocation is overwritten by the copied result.
            byte[] decompressedByte = new byte[data.Length];
            using (var inStream = new MemoryStream(data))
            {
                using (MemoryStream outStream = new MemoryStream())
                {
                    using (GZipStream bigStream = new GZipStream(inStream, CompressionMode.Decompress))
                    {
                        bigStream.CopyTo(outStream);
                    }
                    decompressedByte = outStream.ToArray();
                }
            }

            StringBuilder sb = new StringBuilder(decompressedByte.Length);
            // Bytes are decoded as UTF-8, so multibyte text is read back whole.
            sb.Append(Encoding.UTF8.GetString(decompressedByte));

            return sb.ToString();
        }

        /// <summary>
        /// Decompress value using gzip
        /// </summary>
        /// <param name="value"></param>
        public static string Decompress(this string value)
        {
            byte[] inputByte = new byte[value.Length];
            int ipb = 0;
            foreach (char c in value.ToCharArray())
            {
                inputByte[ipb++] = (byte)c;
            }

            byte[] decompressedByte = new byte[inputByte.Length];

            using (var inStream = new MemoryStream(inputByte))
            {
                using (MemoryStream outStream = new MemoryStream())
                {
                    using (GZipStream bigStream = new GZipStream(inStream, CompressionMode.Decompress))
                    {
                        bigStream.CopyTo(outStream);
                    }

                    decompressedByte = outStream.ToArray();
                }
            }

            StringBuilder sb = new StringBuilder(decompressedByte.Length);
            try
            {
                sb.Append(new UTF8Encoding(false, true).GetString(decompressedByte));
            }
            catch (DecoderFallbackException)
            {
                // Text written one byte per char (Latin-1) before Compress wrote UTF-8 is read as
                // it was written.
                for (int i = 0; i < decompressedByte.Length; i++)
                {
                    sb.Append((char)decompressedByte[i]);
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Compress the value using gzip then encode it as base64
        /// for the client side
        /// </summary>
        /// <param name="value"></param>
        public static string CompressWebString(this string value)
        {
            string containsEvil = value.Compress();

            // UTF-8 encodes chars 128 to 255 as two bytes, so the base64 text is larger than the
            // compressed bytes.
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(containsEvil));
        }

        /// <summary>
        /// Decompress the value returned as a base64 string, which has been compressused
        /// at the sever with CompressWebString
        /// </summary>
        /// <param name="value"></param>
        public static string DecompressWebString(this string value)
        {
            // Undoes the UTF-8 step of CompressWebString, bringing back the one-char-per-byte
            // string.
            string containsEvil = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(value));
            return containsEvil.Decompress();
        }
    }
}
