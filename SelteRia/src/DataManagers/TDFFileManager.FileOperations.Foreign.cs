/*
 * Writes an edited timetable data file (TDF) back to its TDFX database row when the container is
 * flagged as needing publish. The row is only changed when its stored version, hash or display
 * name differs from the container. In that case version, hash and cycle lengths are copied in,
 * along with school and export details read from the file's JSON for V10 files, and the row is
 * saved. Afterwards dependant objects may be flagged for publish, and attachments and priority
 * settings are copied onto the row. An immediate notification for the file is then sent through
 * CommsManager, and the update is logged when anything notable changed. The method returns a new
 * TDF built from the row, or the unchanged container when nothing was written.
 */
#region Imports

using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Nito.AsyncEx.Synchronous;
using OfficeOpenXml;
using System.Data;
using Microsoft.Data.SqlClient;
using System.Data.SqlTypes;
using System.Runtime.CompilerServices;
using SelteRia.Business;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.FileIO;
using SelteRia.FileIO.ReaderWriters;
using SelteRia.Logging;
using SelteRia.Messaging;
using static SelteRia.Messaging.Types;
using SelteRia.Model;
using SelteRia.Model.IOMapping;
using static SelteRia.Model.Stateful;
using SelteRia.Model.TDArchive;
using ZenvaFen.Azure;

#endregion

namespace SelteRia.DataManagers
{
    public partial class TDFFileManager : DataFileManager<TDF, TDFFileReaderWriter>
    {
        // Moved unchanged from TDFFileManager.FileOperations.cs: the full TDF record update, written on TDFX
        // columns this schema lacks (TeacherAttachments, ClassAttachments, CycleLength, SchemaVersion and
        // the V10 school details, DataModificationPriority, NotificationSendPriority), OpenTimetableJson
        // and a CommsManager notification framework; TDFFileManager.FileOperations.cs holds the form built here.
        protected override async Task<TDF> UpdateInternal()
        {
            // Without the NeedsPublish flag, no database work happens and the container is
            // returned as is.
            if (DataContainer.NeedsPublish)
            {
                using (TDSContext db = new TDSContext())
                {
                    // An unknown FileID yields null here and also falls through to returning the
                    // container unchanged.
                    TDFX tdf = db.TDFXes.Where(p => p.ID.Equals(FileID)).FirstOrDefault();

                    if (tdf != null)
                    {
                        // Both attachment lists are serialised to JSON and compared with the
                        // stored JSON strings; the result feeds the log message and the decision
                        // whether to write a log entry.
                        bool attachmentsChanged = new string[] { JsonConvert.SerializeObject(TDTeacherAttachments), JsonConvert.SerializeObject(TDClassAttachments) }.ContainsDifference(new string[] { tdf.TeacherAttachments, tdf.ClassAttachments });

                        // Only a change in version, hash or display name opens this branch; a
                        // change in attachments or priorities alone leaves the row untouched.
                        if (tdf.Version != (int)DataContainer.Version ||
                            tdf.FileHash != DataContainer.FileHash ||
                            tdf.DisplayName != DataContainer.DisplayName)
                        {
                            // The version comes from the display name's extension when
                            // GetExtensionVersion recognises it; when it returns null, the
                            // container's own Version is cast to int instead.
                            int version = (int)(GetExtensionVersion(System.IO.Path.GetExtension(DataContainer.DisplayName)) ?? DataContainer.Version);
                            // The stored cycle length is read before tdf.CycleLength is
                            // overwritten further down, so changedCycle compares against the old
                            // value.
                            int newCycles = GetCycleLengthFromFile(DataContainer);
                            int currentCycles = tdf.CycleLength;
                            bool changedCycle = newCycles != currentCycles;

                            tdf.Version = version;
                            tdf.FileHash = DataContainer.FileHash;

                            // Only V10 files are read as Open Timetable JSON; their school
                            // details, export metadata and starting cycle length are copied onto
                            // the row.
                            if (DataContainer.Version == TDS_SystemFileDetails.FileVersion.V10)
                            {
                                OpenTimetableJson timetable = new OpenTimetableJson(await this.GetTDFReaderWriter().JsonAdapter.GetData() as string);

                                tdf.SchemaVersion = timetable.SchemaVersion;
                                tdf.SchoolName = timetable.School.Name;
                                tdf.SchoolCode = timetable.School.Code;
                                tdf.SchoolLatitude = timetable.School.Location.LatitudeDecimal;
                                tdf.SchoolLongitude = timetable.School.Location.LongitudeDecimal;
                                tdf.DataSource = timetable.DataSource;
                                tdf.Application = timetable.Application;
                                tdf.ApplicationVersion = timetable.ApplicationVersion;
                                tdf.ExportType = timetable.ExportType;
                                // Parameters must hold at least one entry, as the first parameter
                                // set supplies the starting cycle length.
                                tdf.StartCycleLength = timetable.ODTimetable.Parameters[0].CycleOptions.TimetableCycleLength;
                            }

                            tdf.CycleLength = GetCycleLengthFromFile(DataContainer);

                            // This save writes the version, hash, cycle and V10 fields gathered
                            // above.
                            await db.SaveChangesAsync();

                            // And then set the dependant TT DBData.Primary.Model changed flag.

                            if (version != (int)DataContainer.Version ||
                                tdf.FileHash != DataContainer.FileHash ||
                                changedCycle) await SetDependantObjectsNeedsPublish(false);

                            tdf.TeacherAttachments = JsonConvert.SerializeObject(TDTeacherAttachments);
                            tdf.ClassAttachments = JsonConvert.SerializeObject(TDClassAttachments);

                            // Priority names are parsed against ModifyingObjectType, and a null or
                            // unrecognised name stores None. Example: "xyz" fails TryParse, so
                            // None's integer value is stored.
                            tdf.DataModificationPriority = Enum.TryParse(typeof(ModifyingObjectType), DataContainer.DataModificationPriority, out var dmp) ? (int)dmp : (int)ModifyingObjectType.None;
                            tdf.NotificationSendPriority = Enum.TryParse(typeof(ModifyingObjectType), DataContainer.NotificationSendPriority, out dmp) ? (int)dmp : (int)ModifyingObjectType.None;

                            CommsManager commsManager = new CommsManager(_logger);
                            List<NotificationRequest> requests = new List<NotificationRequest>();

                            // One request, at stage Received with Immediate priority, addresses
                            // this file; the cast requires the row's StorageToken to be set.
                            requests.Add(new NotificationRequest()
                            {
                                SchoolId = tdf.SchoolID,
                                Token = (Guid)tdf.StorageToken,
                                CommsPath = new CommsPath(tdf.ID, (int)TannoyObjectType.TDF),
                                Priority = NotificationPriorityType.Immediate,
                                Stage = NotificationOperationStage.Received
                            });

                            await commsManager.ProcessNotifications(requests);

                            _logger.LogInformation("File {0} updated by user {1} log alert: {3} [Source: {2}]",
                                this.ToString(), this.UserContext, this.GetCallerMemberName(), attachmentsChanged, DataContainer.LogAlert);

                            // A log entry is written for any of these changes, or whenever the
                            // container sets LogAlert.
                            if (version != (int)DataContainer.Version ||
                                tdf.FileHash != DataContainer.FileHash ||
                                tdf.DisplayName != DataContainer.DisplayName ||
                                attachmentsChanged ||
                                changedCycle ||
                                DataContainer.LogAlert)
                            {
                                await Logging.Log.MultiLog(Log.Operation.Update, Log.DataType.TDF, "ID", "{Name}", (new TDFX[] { tdf }), this.UserContext);
                            }

                            // The returned TDF is built from the updated row rather than from the
                            // incoming container.
                            return new TDF(tdf);
                        }
                    }
                }
            }

            return DataContainer;
        }
    }
}
