/*
 * Moves each school's system log rows out of the database into zipped CSV blobs in Azure storage,
 * later deletes old blobs, and warns administrators before they go. ProcessLogArchivingTask reads
 * rows older than a per-school day count through GetLogData, GetCompressedLogData splits them into
 * 5000-row zips, and each zip is uploaded before the same rows are deleted from the database.
 * ProcessLogArchiveCleanupTask deletes blobs older than a per-school number of months, and
 * ProcessLogArchiveNotificationTask emails Global Administrators about blobs nearing that age that
 * carry no "downloaded" metadata. Archiving and cleanup are throttled by last-run dates kept as
 * school settings and checked by CheckLastRunDate.
 */
using System.IO.Compression;
using System.Text.RegularExpressions;
using Microsoft.WindowsAzure.Storage.Blob;
using SelteRia.Model;
using ZenvaFen.Azure;
using ZenvaFen.Extensions;
using static SelteRia.Business.ImportExport;
using SelteRia.DBData.Primary;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary.Model;
using static SelteRia.Messaging.Types;
using ZenvaFen;
using ZenvaFen.Settings;
using SelteRia.Messaging;
using System.Text;
using System.Globalization;
using User = SelteRia.Model.User;

namespace SelteRia.Business
{
	public class LogArchiving
	{
		/// <summary>
		/// Builds the archive name from the school id and the current UTC day, e.g. school 42 gives
		/// "School42-LogArchive-" followed by the day as ddMMyyyy.
		/// </summary>
		public static string GetBlobFileName(long schoolId)
		{
			return $"School{schoolId}-LogArchive-{DateTime.UtcNow.Date.ToString("ddMMyyyy")}";
		}

		public static async Task<string> GetArchiveFile(long schoolId, string blobFileName, int requestorId)
		{
			await DataAccessSecurity.CheckSchoolAccess((int)schoolId, requestorId);
			return Convert.ToBase64String(await StorageManagement.GetSchoolArchiveBlob((int)schoolId, blobFileName, await AzureStorage.GetConnString(schoolId)));
		}

		/// <summary>
		/// Recovers the school id from a name built by GetBlobFileName: the digits in the text
		/// before the first '-', so "School42-LogArchive-..." yields 42. With no digits the match
		/// value is empty, parsing fails, and id 0 goes to the access check.
		/// </summary>
		public static async Task<string> GetArchiveFile(string blobFileName, int requestorId)
		{
			int schoolId;
			if (!int.TryParse(Regex.Match(blobFileName.Split('-')[0], @"\d+").Value, out schoolId))
			{
				schoolId = 0;
			}

			await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
			return Convert.ToBase64String(await StorageManagement.GetSchoolArchiveBlob(schoolId, blobFileName, await AzureStorage.GetConnString(schoolId)));
		}

		public static async Task<IEnumerable<ArchiveLog>> GetArchiveLogList(long schoolId, int requestorId)
		{
			await DataAccessSecurity.CheckSchoolAccess((int)schoolId, requestorId);
			return (await StorageManagement.GetSchoolArchiveBlobList((int)schoolId, await AzureStorage.GetConnString(schoolId)))
				.Select(a => new ArchiveLog
				{
					Name = a.Name,
					Created = a.Properties.Created.Value.DateTime,
					LastModified = a.Properties.LastModified.Value.DateTime,
					ContainerName = a.Container.Name
				})
			.ToList();
		}

		/// <summary>
		/// A blob has expired when its creation date is strictly earlier than today moved back
		/// cleanupMonths months; with 12 months, only blobs created before this day last year
		/// match.
		/// </summary>
		public static async Task<IEnumerable<CloudBlockBlob>> GetExpiredLogArchiveList(int schoolId, int cleanupMonths)
		{
			return (await StorageManagement.GetSchoolArchiveBlobList(schoolId, await AzureStorage.GetConnString(schoolId)))
				.Where(b => b.Properties.Created.Value.Date < DatesAndTimes.Today.AddMonths(-1 * cleanupMonths))
			.ToList();
		}

		/// <summary>
		/// Matches blobs whose creation date lies exactly 14, 7 or 1 days after the expiry cutoff,
		/// i.e. blobs that will cross it in that many days; blobs at any other distance are skipped
		/// on that run.
		/// </summary>
		public static async Task<IEnumerable<CloudBlockBlob>> GetExpiringLogArchiveList(int schoolId, int cleanupMonths)
		{
			return (await StorageManagement.GetSchoolArchiveBlobList(schoolId, await AzureStorage.GetConnString(schoolId)))
				.Where(b => IsExpireSoon((b.Properties.Created.Value.Date - DatesAndTimes.Today.AddMonths(-1 * cleanupMonths)).TotalDays))
			.ToList();
		}

		static bool IsExpireSoon(double daysDifference)
		{
			return daysDifference == 14 || daysDifference == 7 || daysDifference == 1;
		}

		/// <summary>
		/// True only when "downloaded" metadata exists with a non-empty value.
		/// </summary>
		static bool IsDownloaded(CloudBlockBlob blockBlob)
		{
			string value = string.Empty;
			blockBlob.Metadata.TryGetValue("downloaded", out value);
			return !string.IsNullOrEmpty(value) ? true : false;
		}

		public static async Task<IList<string>> DeleteLogArchiveFiles(long schoolId, int cleanupMonths)
		{
			IEnumerable<CloudBlockBlob> logExpiredArchiveList = 
				await GetExpiredLogArchiveList((int)schoolId, cleanupMonths);
			return await DeleteLogArchiveFilesInternal((int)schoolId, logExpiredArchiveList);
		}

		/// <summary>
		/// Returns the names handed to storage for deletion, so an empty input yields an empty
		/// list.
		/// </summary>
		protected static async Task<IList<string>> DeleteLogArchiveFilesInternal(int schoolId, 
			IEnumerable<CloudBlockBlob> logArchiveList)
		{
			List<string> result = logArchiveList.Select(a => a.Name).ToList();
			await StorageManagement.DeleteSchoolArchiveBlobs(schoolId, result, await AzureStorage.GetConnString(schoolId));
			return result;
		}

		/// <summary>
		/// Selects the school's rows whose ActionDate is strictly before midnight today minus
		/// expiredDays; with 90, rows from the last 90 days stay. Operation and DataType numbers
		/// are turned into enum names.
		/// </summary>
		public static async Task<IList<SchoolLog>> GetLogData(long schoolId, int expiredDays, int requestorId)
		{
			await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

			using (TDSContext db = new TDSContext())
			{
				return 
					await db.SystemLogs.Where(p => p.SchoolID.Equals((int)schoolId)
						&& p.ActionDate < DatesAndTimes.Now.Date.AddDays(-expiredDays))
						.Select(schoolSystemLog => new SchoolLog
						{
							ID = schoolSystemLog.ID,
							Operation = ((Logging.Log.Operation)schoolSystemLog.Operation).ToString(),
							DataType = ((Logging.Log.DataType)schoolSystemLog.DataType).ToString(),
							SchoolID = schoolSystemLog.SchoolID,
							FileType = schoolSystemLog.FileType.ToString(),
							FileID = schoolSystemLog.FileID,
							DataID = schoolSystemLog.DataID,
							SecondaryDataID = schoolSystemLog.SecondaryDataID,
							DataName = schoolSystemLog.DataName,
							DataCode = schoolSystemLog.DataCode,
							FieldName = schoolSystemLog.FieldName,
							StartValue = schoolSystemLog.StartValue,
							EndValue = schoolSystemLog.EndValue,
							ActionUser = schoolSystemLog.ActionUser.ToString(),
							ActionDate = schoolSystemLog.ActionDate
						}).ToListAsync();
			}
		}

		/// <summary>
		/// Uses the same filter as GetLogData so the rows removed are the ones just archived; both
		/// work out the cutoff from the date at call time, so the two filters must be kept in step.
		/// </summary>
		public static async Task DeleteLogDataFromDB(long schoolId, int expiredDays)
		{
			using (TDSContext db = new TDSContext())
			{
				db.SystemLogs.RemoveRange(
					db.SystemLogs.Where(p => p.SchoolID.Equals((int)schoolId)
					&& p.ActionDate < DatesAndTimes.Now.Date.AddDays(-expiredDays)));

				await db.SaveChangesAsync();
			}
		}

		/// <summary>
		/// Each batch becomes its own zip holding one CSV. For example 12,001 rows give
		/// Ceiling(2.4) = 3 zips of 5000, 5000 and 2001 rows, keyed "..._0" to "..._2". No rows
		/// gives an empty dictionary.
		/// </summary>
		public static async Task<IEnumerable<KeyValuePair<string, byte[]>>> GetCompressedLogData(int schoolId, int logArchiveDays, int requestorId)
		{
			Dictionary<string, byte[]> zipArchive = new Dictionary<string, byte[]>();
			IList<SchoolLog> totalData = await GetLogData(schoolId, logArchiveDays, requestorId);

			int batchSize = 5000;
			if (totalData.Count > 0)
			{
				int threadCount = (int)Math.Ceiling((double)totalData.Count / batchSize);
				for (int i = 0; i < threadCount; i++)
				{
					List<SchoolLog> batchData = totalData.Skip(i * batchSize).Take(batchSize).ToList();
					using (MemoryStream archiveStream = new MemoryStream())
					{
						// leaveOpen is true so the stream is still usable after the archive is
						// disposed; disposal finishes writing the zip, which is why the bytes are
						// read only after this block.
						using (var archive = new ZipArchive(archiveStream, ZipArchiveMode.Create, true))
						{
							archive.AddToArchive(GetBlobFileName(schoolId) + "_" + i.ToString() + ".csv",
								batchData.ToCSV().ToString());
						}
						archiveStream.Seek(0, SeekOrigin.Begin);
						zipArchive.Add(GetBlobFileName(schoolId) + "_" + i.ToString(), archiveStream.ToArray());
					}
				}
			}
			return zipArchive;
		}

		/// <summary>
		/// For each school due to run, the zips are uploaded first and the database rows deleted
		/// afterwards, so an exception during upload stops the run before any rows are removed. The
		/// last-run date is recorded only when there was data to archive.
		/// </summary>
		public static async Task ProcessLogArchivingTask(int requestorId)
		{
			IEnumerable<TDS_School> schoolList = await SchoolData.GetSchoolList(requestorId);
			int defaultArchiveDays = await SettingsData.GetGlobalSetting("LogArchiveDays", 90);

			foreach (TDS_School school in schoolList)
			{
				if (!await CheckLastRunDate(school.ID, "logArchiveLastRunDate", requestorId))
				{
					continue;
				}

				int logArchiveDays = 
					await SettingsData.GetSetting(school.ID, "LogArchiveDays", requestorId, defaultArchiveDays);
				IEnumerable<KeyValuePair<string, byte[]>> compressedLogData = 
					await GetCompressedLogData(school.ID, logArchiveDays, requestorId);

				if (compressedLogData.Count() > 0)
				{
					foreach (KeyValuePair<string, byte[]> compressedLog in compressedLogData)
					{
						string blobName = compressedLog.Key + ".zip";
						await StorageManagement.SetSchoolArchiveBlob(school.ID, blobName, 
							compressedLog.Value, await AzureStorage.GetConnString(school.ID));
					}

					await DeleteLogDataFromDB(school.ID, logArchiveDays);

					await SettingsData.AddSetting(school.ID, "logArchiveLastRunDate", 
						DatesAndTimes.Today.ToShortDateString(), requestorId);
				}
			}
		}

		/// <summary>
		/// Unlike archiving, the last-run date is stored after every cleanup, even when no blobs
		/// were deleted.
		/// </summary>
		public static async Task ProcessLogArchiveCleanupTask(int requestorId)
		{
			int defaultCleanupMonths = await SettingsData.GetGlobalSetting("LogArchiveCleanupMonths", 12);

			foreach (var school in await SchoolData.GetSchoolList(requestorId))
			{
				if (!await CheckLastRunDate(school.ID, "logArchiveCleanupLastRunDate", requestorId))
				{
					continue;
				}
				await DeleteLogArchiveFiles(school.ID, await SettingsData.GetSetting(school.ID, 
					"LogArchiveCleanupMonths", requestorId, defaultCleanupMonths));

				await SettingsData.AddSetting(school.ID, "logArchiveCleanupLastRunDate", 
					DatesAndTimes.Today.ToShortDateString(), requestorId);
			}
		}
		/// <summary>
		/// Returns true only when at least one expiring blob has not been downloaded and an email
		/// was therefore sent.
		/// </summary>
		public static async Task<bool> SendLogArchiveNotification(long schoolId, int cleanupMonths, 
			string archiveLogDownloadLink, IEnumerable<User> usersToReceiveEmails)
		{
			IEnumerable<CloudBlockBlob> logExpiringArchiveList = 
				await GetExpiringLogArchiveList((int)schoolId, cleanupMonths);
			string emailBody = await PrepareNotificationEmailBody(schoolId, logExpiringArchiveList, 
				cleanupMonths, archiveLogDownloadLink);
			if (emailBody.Length > 0)
			{
				await Emailing.SendGenericEmailTemplate("Archive Notification", "Archive Notification", emailBody, 
					usersToReceiveEmails, new[] {
						DistributionType.TDS,
						DistributionType.Email });
				return true;
			}
			return false;
		}

		protected static async Task<string> PrepareNotificationEmailBody(long schoolId, 
			IEnumerable<CloudBlockBlob> logExpiringArchiveList, int cleanupMonths, string archiveLogDownloadLink)
		{
			StringBuilder result = new StringBuilder();
			List<ArchiveLog> archiveLogsYetToDownload = new List<ArchiveLog>();
			foreach (CloudBlockBlob blobFile in logExpiringArchiveList)
			{
				// Loads the blob's metadata so the "downloaded" check below can see it.
				await blobFile.FetchAttributesAsync();
				// When the key is absent, FirstOrDefault returns a default pair whose Value is
				// null, so the blob counts as not downloaded; the key match is case-sensitive.
				if (blobFile.Metadata
					.Where(b => b.Key.Equals("downloaded")).FirstOrDefault().Value == null)
				{
					archiveLogsYetToDownload.Add(new ArchiveLog
					{
						Name = blobFile.Name,
						ExpiryDate = blobFile.Properties.Created.Value.Date.AddMonths(cleanupMonths).Date
					});
				}
			}

			if (archiveLogsYetToDownload.Any())
			{
				// The school's Timezone value is used as a culture name to format the dates, and
				// CultureInfo throws for a name it does not recognise.
				TDS_School school = await SchoolData.GetSchool((int)schoolId, 1);
				CultureInfo culture = new CultureInfo(school.Timezone);

				result.Append("<p>We will be removing some of your log archives soon, once removed they cannot be recovered. Please use below links to download the files we're planning on removing.</p>");
				// One paragraph per expiry date, latest date first, each listing links made of the
				// download link followed by the blob name.
				foreach (IGrouping<DateTime, ArchiveLog> group in 
					archiveLogsYetToDownload.GroupBy(p => p.ExpiryDate).OrderByDescending(q => q.Key))
				{
					StringBuilder archiveLinks = new StringBuilder();
					foreach (ArchiveLog blobFile in group)
					{
						archiveLinks.AppendFormat("<li><a href='{0}{1}' target='_blank'>{2}</a></li>",
							archiveLogDownloadLink,
							blobFile.Name,
							blobFile.Name);
					}
					result.AppendFormat("The below files will be removed on: {0}<br /><ul>{1}</ul>",
						group.Key.ToString(culture.DateTimeFormat.ShortDatePattern), archiveLinks.ToString());
				}
			}
			return result.ToString();
		}

		/// <summary>
		/// This task has no last-run check, so each call can send emails; schools without a Global
		/// Administrator user are skipped.
		/// </summary>
		public static async Task ProcessLogArchiveNotificationTask(int requestorId)
		{
			int defaultCleanupMonths = await SettingsData.GetGlobalSetting("LogArchiveCleanupMonths", 12);
			string archiveLogDownloadLink = Settings.GetSetting("Apps_TimetableDataStore", "") 
				+ "api/Request/Direct/ArchiveLogs/DownloadFromLink?fileName=";

			foreach (var school in await SchoolData.GetSchoolList(requestorId))
			{
				
				IEnumerable<User> usersToReceiveEmail = 
					(await UserData.GetUserList(school.ID, 1))
					.Where(a => a.Roles.Contains("Global Administrator")).ToArray();
				if (usersToReceiveEmail.Any())
				{
					await SendLogArchiveNotification(school.ID, 
						await SettingsData.GetSetting(school.ID, "LogArchiveCleanupMonths", 
						requestorId, defaultCleanupMonths), archiveLogDownloadLink, usersToReceiveEmail);
				}
			}
		}

		/// <summary>
		/// Any exception while listing blobs with the given connection string yields false.
		/// </summary>
		public static async Task<bool> ValidateCustomAzureStorage(string connectionString, int schoolId)
		{
			try
			{
				await StorageManagement.GetSchoolArchiveBlobList(schoolId, connectionString);
				return true;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Due when no last-run date is stored or more than 156 hours have passed: a run 7 days ago
		/// (168 hours) is due, 6 days ago (144 hours) is not. The date is written with
		/// ToShortDateString and read with DateTime.Parse, both using the current culture, so the
		/// two must match.
		/// </summary>
		static async Task<bool> CheckLastRunDate(int schoolId, string lastRunFlagName, int requestorId)
		{
			string lastRunDate = await SettingsData.GetSetting(schoolId, lastRunFlagName, requestorId);
			if (string.IsNullOrEmpty(lastRunDate)
				|| (DatesAndTimes.Today - DateTime.Parse(lastRunDate)).TotalHours > 156)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Gives the enum member name, or an empty string for null or when no name can be found.
		/// </summary>
		static string GetFileTypeName(FileType? fileType)
		{
			string result = string.Empty;
			try
			{
				if (fileType.HasValue)
				{
					result = Enum.GetName(typeof(FileType), fileType);
				}
			}
			catch
			{
				result = string.Empty;
			}
			return result;
		}

	}
}
