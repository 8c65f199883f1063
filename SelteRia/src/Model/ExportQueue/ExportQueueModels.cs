/*
 * Models queued exports: a bundle lists its export files, each file records where its output is
 * stored and when it completed, and CompileFileData merges every finished file into one zip.
 * Bundles and files are built from their database rows, and a bundle counts as complete only when
 * all its files have a CompletedOn value. While compiling, each file's stored data is fetched, and
 * zip files are unpacked into a folder inside the new archive.
 */
using System.IO.Compression;
using System.Runtime.Serialization;
using System.Web;
using SelteRia.Business;
using static SelteRia.Business.ImportExport;
using SelteRia.DBData.Primary.Model;
using ZenvaFen;
using ZenvaFen.Azure;

namespace SelteRia.Model.ExportQueue
{
    [DataContract]
    public class EXPORT_BundleFile
    {
        [DataMember]
        public Guid ExportBundleId { get; set; }
        [DataMember]
        public Guid ExportFileId { get; set; }

        public EXPORT_BundleFile()
        {
        }

        public EXPORT_BundleFile(DBData.Primary.Model.EXPORT_BundleFile baseData)
        {
            ExportBundleId = baseData.ExportBundleId;
            ExportFileId = baseData.ExportFileId;
        }
    }

    [DataContract]
    public class QueuedExportBundle
    {
        [DataMember]
        public Guid Id { get; set; }
        [DataMember]
        public DateTime CreatedOn { get; set; }
        [DataMember]
        public int CreatedBy { get; set; }
        [DataMember]
        public bool Complete { get; set; }
        [DataMember]
        public QueuedExportFile[] EXPORT_Files { get; set; }

        public QueuedExportBundle()
        {
        }

        /// <summary>
        /// A bundle is complete once every one of its files is.
        /// </summary>
        public QueuedExportBundle(DBData.Primary.Model.EXPORT_Bundle baseData)
        {
            Id = baseData.Id;
            CreatedOn = baseData.CreatedOn;
            CreatedBy = baseData.CreatedBy;
            // Links whose ExportFile is null are dropped, so they never block Complete.
            EXPORT_Files = baseData.EXPORT_BundleFiles.Where(a => a.ExportFile != null).Select(a => new QueuedExportFile(a.ExportFile)).ToArray();
            // All returns true for an empty list, so a bundle with no files counts as complete and
            // compiles to an empty zip.
            Complete = EXPORT_Files.All(a => a.CompletedOn.HasValue);
        }

        /// <summary>
        /// Throws InvalidOperationException unless Complete is true, because the check uses the
        /// flag set when the bundle was built.
        /// </summary>
        public async Task<byte[]> CompileFileData()
        {
            if (!Complete)
            {
                throw new InvalidOperationException("Bundle is incomplete");
            }

            using MemoryStream archiveMs = new();
            // The archive must be disposed before ToArray below; disposing writes the zip's
            // central directory, and without it the bytes are not a readable zip.
            using (ZipArchive archive = new(archiveMs, ZipArchiveMode.Create))
            {
                foreach (QueuedExportFile file in EXPORT_Files)
                {
                    // Files with no stored location are skipped silently, as are files
                    // ParseExportFile cannot parse.
                    if (file.AzureURL == null) continue;

                    Tuple<int, string> fileDetails = SelteRia.Business.ExportQueue.ParseExportFile(file);

                    if (fileDetails == null) continue;

                    // Item1 is passed both as the first argument of the blob lookup and to pick
                    // the storage connection string.
                    byte[] fileData = await StorageManagement.GetSchoolExportBlob(fileDetails.Item1, fileDetails.Item2, await AzureStorage.GetConnString(fileDetails.Item1));

                    // Drops the first 36 characters and URL-decodes the rest: a remainder of
                    // "Term%201.csv" gives the entry name "Term 1.csv".
                    string fileName = HttpUtility.UrlDecode(fileDetails.Item2[36..]);

                    using MemoryStream ms = new(fileData);
                    // A zip is unpacked instead of nested: entry "a/b.csv" of "Rooms.zip" becomes
                    // "Rooms/a/b.csv", with ".zip" cut off by [..^4].
                    if (fileName.EndsWith(".zip", StringComparison.OrdinalIgnoreCase))
                    {
                        using ZipArchive fileArchive = new(ms, ZipArchiveMode.Read);
                        foreach (ZipArchiveEntry subFileEntry in fileArchive.Entries)
                        {
                            using Stream subFileStream = subFileEntry.Open();
                            ZipArchiveEntry newEntry = archive.CreateEntry($"{fileName[..^4]}/{subFileEntry.FullName}");

                            using Stream newStream = newEntry.Open();
                            await subFileStream.CopyToAsync(newStream);
                        }
                    }
                    else
                    {
                        ZipArchiveEntry newEntry = archive.CreateEntry(fileName);

                        using Stream newStream = newEntry.Open();
                        // Makes the copy start from the first byte of the downloaded data.
                        ms.Position = 0;
                        await ms.CopyToAsync(newStream);
                    }
                }
            }

            return archiveMs.ToArray();
        }
    }

    [DataContract]
    public class QueuedExportFile
    {
        [DataMember]
        public Guid Id { get; set; }
        [DataMember]
        public int? SchoolID { get; set; }
        [DataMember]
        public FileType Type { get; set; }
        [DataMember]
        public QueuedExportSubType SubType { get; set; }
        [DataMember]
        public DateTime? Date { get; set; }
        [DataMember]
        public long FileId { get; set; }
        [DataMember]
        public DateTime CreatedOn { get; set; }
        [DataMember]
        public DateTime? CompletedOn { get; set; }
        [DataMember]
        public string? AzureURL { get; set; }

        public QueuedExportFile()
        {

        }

        public QueuedExportFile(DBData.Primary.Model.EXPORT_File baseData)
        {
            this.Id = baseData.Id;
            this.SchoolID = baseData.SchoolID;
            this.Type = (FileType)baseData.Type;
            // A null SubType is stored as enum value 7.
            this.SubType = (QueuedExportSubType)(baseData.SubType ?? 7);
            this.Date = baseData.Date;
            this.FileId = baseData.FileId;
            // Both timestamps are marked UTC without being shifted; a null CompletedOn stays null.
            this.CreatedOn = DateTime.SpecifyKind(baseData.CreatedOn, DateTimeKind.Utc);
            this.CompletedOn = baseData.CompletedOn != null ? DateTime.SpecifyKind((DateTime)baseData.CompletedOn, DateTimeKind.Utc) : null;
            this.AzureURL = baseData.AzureURL;
        }
    }

    /// <summary>
    /// Both values are optional; null means none was given.
    /// </summary>
    public class QueuedExportOptions
    {
        public QueuedExportSubType? SubType { get; set; }
        public DateTime? Date { get; set; }
    }
}
