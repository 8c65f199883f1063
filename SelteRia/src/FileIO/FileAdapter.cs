/*
 * Reads and writes a school's data files either in Azure blob storage or on the local file system.
 * CurrentPersistenceMode re-reads the StorageMode setting on each access, but files whose
 * extension is in FileManager.V8Extensions are kept on the file system in either mode. Writes
 * strip trailing zero bytes first and return the token they were given.
 */
using System;
using ZenvaFen.Settings;
using ZenvaFen.Azure;
using SelteRia.DataManagers;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Xml.Serialization;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json;
using System.Threading.Tasks;

namespace SelteRia.FileIO
{
    /// <summary>
    /// Provides an abstract implementation for translating source
    /// data to the typed object
    /// </summary>
    public class FileAdapter
    {
        [JsonConverter(typeof(StringEnumConverter))]
        public enum PersistenceMode { FileSystem=1, AzureBlobStorage=2 }

        /// <summary>
        /// Only the exact value "Azure" selects blob storage; any other value selects the file
        /// system.
        /// </summary>
        public static PersistenceMode CurrentPersistenceMode =>
        Settings.GetSetting("StorageMode", "FileSystem") == "Azure" ?
                PersistenceMode.AzureBlobStorage : PersistenceMode.FileSystem;
        public static async Task<Stream> ReadDataStream(int schoolId, string fileName, string token)
        {
            if (CurrentPersistenceMode == PersistenceMode.AzureBlobStorage
                && !FileManager.V8Extensions.Contains(System.IO.Path.GetExtension(fileName).ToLower())
                )
            {
                 // In blob mode the file name only supplies the extension; the data is fetched by
                 // school id and token and wrapped in memory.
                 return new MemoryStream(await StorageManagement.GetSchoolTemporaryBlob(schoolId, token));
            }
            // The caller owns the returned stream and must dispose it.
            return new FileStream(fileName, FileMode.Open, FileAccess.Read);
        }

        public static async Task<string> WriteDataStream(int schoolId, string fileName, string token , byte [] data)
        {
            data = TrimBuffer(data);
            if (CurrentPersistenceMode == PersistenceMode.AzureBlobStorage
                && !FileManager.V8Extensions.Contains(System.IO.Path.GetExtension(fileName).ToLower())
                )
            {
                await StorageManagement.SetSchoolTemporaryBlob(schoolId, token, data);
            }
            else
            {
                File.WriteAllBytes(fileName, data);
            }
            return token;
        }

        /// <summary>
        /// Follows the same steps as WriteDataStream.
        /// </summary>
        public static async Task<string> OverwriteDataStream(int schoolId, string fileName, string token, byte[] data)
        {
            data = TrimBuffer(data);
            if (CurrentPersistenceMode == PersistenceMode.AzureBlobStorage
                && !FileManager.V8Extensions.Contains(System.IO.Path.GetExtension(fileName).ToLower())
                )
            {
                await StorageManagement.SetSchoolTemporaryBlob(schoolId, token, data);
            }
            else
            {
                File.WriteAllBytes(fileName, data);
            }
            return token;
        }

        /// <summary>
        /// Removes only trailing zero bytes, so padding at the end of a fixed-size buffer is not
        /// stored.
        /// </summary>
        private static byte[] TrimBuffer(byte[] data)
        {
            List<byte> buffer = new List<byte>();
            List<byte> returnvalue = new List<byte>();
            foreach (byte b in data)
            {
                buffer.Add(b);
                // Zeros wait in buffer and are copied only when a nonzero byte follows. For
                // example, {1,0,2,0,0} becomes {1,0,2}, and an all-zero array becomes empty.
                if(b != 0x00)
                {
                    returnvalue.AddRange(buffer);
                    buffer = new List<byte>();
                }
            }
            return returnvalue.ToArray();
        }
    }
}
