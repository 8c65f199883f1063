/*
 * Writes an in-memory DOF container back to its database row. UpdateDataContainerAsync loads the
 * row by ID and copies the tracked fields through a LogChangeSet so that each difference is
 * recorded, and it sets the publish, recycle and edit fields directly. If file bytes are present
 * and the row has no storage token or a different MD5 hash, the bytes are uploaded to the school's
 * blob storage under that token and then cleared. Values written to the row are mirrored into
 * DataContainer, which is returned after the change set is logged.
 */
using System;
using System.IO;
using SelteRia.Model;
using System.Linq;
using SelteRia.DBData.Primary;
using System.Threading.Tasks;
using ZenvaFen;
using ZenvaFen.Extensions;
using SelteRia.Business;
using SelteRia.Logging;
using SelteRia.FileIO;
using SelteRia.FileIO.ReaderWriters;
using Microsoft.EntityFrameworkCore;
using System.Data.SqlClient;

namespace SelteRia.DataManagers
{
    public partial class DOFFileManager : DataFileManager<DOF, DOFFileReaderWriter>
    {
        public async override Task<DOF> UpdateDataContainerAsync()
        {
            LogChangeSet changeSetLogger = new LogChangeSet();

            using (TDSContext tdsContext = new TDSContext(TDSContext.ConnectionType.Primary))
            {

                // The lookup uses DataContainer.ID; if no row matches, every update is skipped but
                // the change set is still logged below.
                var dof = await tdsContext.DOFs.FirstOrDefaultAsync(a => a.ID == this.DataContainer.ID);

                if (dof != null)
                {
                    // The version comes only from the file extension: "plan.dofx" gives "DOFX" and
                    // the DOFX type, while any other extension, or none, gives DOF.
                    string extension = System.IO.Path.GetExtension(this.FilePath).Replace(".", "").ToUpper();

                    changeSetLogger.LoggedChange(dof, nameof(DOF.Version), extension == "DOFX" ? (int)DOFType.DOFX : (int)DOFType.DOF);

                    changeSetLogger.LoggedChange(dof, this.DataContainer, nameof(DOF.SchoolID));

                    changeSetLogger.LoggedChange(dof, this.DataContainer, nameof(DOF.FolderID));
                    changeSetLogger.LoggedChange(dof, this.DataContainer, nameof(DOF.Name));

                    // In a recycled folder the container's display name is copied as is; otherwise
                    // the name from GetTargetName for this ID and folder is written to both the
                    // row and the container, keeping them in step.
                    if (tdsContext.Folders.Any(a => a.ID == this.DataContainer.FolderID && a.Recycled)) changeSetLogger.LoggedChange(dof, this.DataContainer, nameof(DOF.DisplayName), nameof(DOF.DisplayName));
                    else
                    {
                        string dofDisplayNameToSet = GetTargetName(this.DataContainer.ID, DataContainer.DisplayName, this.DataContainer.FolderID);

                        if (dof.DisplayName != dofDisplayNameToSet)
                        {
                            dof.DisplayName = dofDisplayNameToSet;
                            this.DataContainer.DisplayName = dof.DisplayName;

                            changeSetLogger.DoCheck(nameof(DOF.DisplayName), dof.DisplayName, dofDisplayNameToSet);
                        }
                    }

                    if (this.DataContainer.FileData != null && this.DataContainer.FileData.Length > 0)
                    {
                        string hash = Security.Security.GenerateMD5Hash(this.DataContainer.FileData);

                        // A missing token means the bytes were never stored and a different hash
                        // means the content changed; unchanged content that already has a token is
                        // not uploaded again.
                        if (!dof.StorageToken.HasValue || hash != dof.FileHash)
                        {
                            // An existing token is reused, so a changed file overwrites the same
                            // blob name.
                            if (!dof.StorageToken.HasValue) dof.StorageToken = Guid.NewGuid();

                            this.DataContainer.StorageToken = dof.StorageToken;

                            int schoolID = dof.SchoolID;
                            string blobName = dof.StorageToken.ToString();
                            byte[] blobData = this.DataContainer.FileData;

                            // The connection string is looked up for the row's school before
                            // uploading.
                            string blobConnectionString = await AzureStorage.GetConnString(dof.SchoolID);
                            await ZenvaFen.Azure.StorageManagement.SetSchoolPermenantBlob(schoolID, blobName, blobData, blobConnectionString);

                            // Once uploaded, the bytes are replaced by an empty array in the row
                            // and the container, so later calls fail the length check above and
                            // skip the upload.
                            dof.FileData = new byte[0];
                            this.DataContainer.FileData = dof.FileData;

                            dof.FileHash = hash;
                            this.DataContainer.FileHash = dof.FileHash;
                        }
                    }

                    if (dof.Status != (int)this.DataContainer.Status)
                    {
                        dof.Status = (int)this.DataContainer.Status;
                        changeSetLogger.DoCheck(nameof(DOF.Status), dof.Status, (int)this.DataContainer.Status);
                    }

                    string statusMessage = this.DataContainer.StatusMessage == null ? null : this.DataContainer.StatusMessage.Substring(0, this.DataContainer.StatusMessage.Length < 500 ? this.DataContainer.StatusMessage.Length : 500);

                    // The status message is cut to at most 500 characters, and a null message
                    // stays null.
                    changeSetLogger.LoggedChange(dof, nameof(DOF.StatusMessage), this.DataContainer?.StatusMessage?.Truncate(500));

                    dof.NeedsPublish = this.DataContainer.NeedsPublish;
                    dof.PublishedBy = this.DataContainer.PublishedBy;
                    dof.PublishStatus = (int?)this.DataContainer.PublishStatus;

                    dof.RecycledBy = this.DataContainer.RecycledBy;
                    dof.RecycledOn = this.DataContainer.RecycledOn;

                    dof.EditedBy = this.UserContext;
                    dof.EditedOn = DatesAndTimes.Now;

                    // Keep retrying while the save hits a deadlock
                    bool success = false;

                    // Each retry calls SaveChangesAsync again on the same context, so all pending
                    // row changes are submitted together.
                    while (!success)
                    {
                        try
                        {
                            await tdsContext.SaveChangesAsync();
                            success = true;
                        }
                        catch (SqlException sqlEx)
                        {
                            // Error 1205 is the SQL Server deadlock-victim code; any other SQL
                            // error is logged with the file ID and name and then rethrown.
                            if (sqlEx.Number != 1205)
                            {
                                this.LogException(string.Format("Error update DOF {0} ({1}): {2}\n{3}", this.FileID, this.DataContainer.Name, sqlEx.Message, sqlEx.StackTrace));
                                throw;
                            }
                        }
                    }
                }
            }

            // Logging runs after the context is disposed, using the container's possibly updated
            // display name.
            await Log.LogChangeSet(Log.Operation.Edit, Log.DataType.DOF, this.DataContainer.ID, this.DataContainer.DisplayName, this.DataContainer.Name, changeSetLogger, this.UserContext);

            return this.DataContainer;
        }
    }

    /// <summary>
    /// Specialises the generic collection for DOF file managers and adds no members of its own.
    /// </summary>
    public class DOFFileManagerCollection : DataFileManagerCollection<DOFFileManager, DOF> 
    {

    }
}
