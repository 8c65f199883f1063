/*
 * Links a newly published DOF record to the source file and folder it was published from. It first
 * deletes any existing links for that published ID, then adds one source link and one folder link,
 * using two separate database saves.
 */
using System.Data.SqlTypes;
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using Nito.AsyncEx.Synchronous;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.DBData.Primary.SPModels;
using SelteRia.FileIO.ReaderWriters;
using SelteRia.Model;
using SelteRia.Model.IOMapping;
using SelteRia.Model.TDArchive;

namespace SelteRia.DataManagers;

public partial class DOFFileManager : DataFileManager<Model.DOF, DOFFileReaderWriter>
{
    protected override async Task AddPublishLink(int newId)
    {
        using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
        {
            //clear out extras
            db.PublishedDOFSources.RemoveRange(db.PublishedDOFSources.Where(p => p.PublishedID == newId));
            db.PublishedDOFSourceFolders.RemoveRange(db.PublishedDOFSourceFolders.Where(p => p.DOFID == newId));

            // The removals are committed before the new links are added, so each published ID ends
            // up with exactly one source row and one folder row.
            await db.SaveChangesAsync();

            //save links
            db.PublishedDOFSources.Add(new PublishedDOFSource
            {
                SourceID = this.FileID,
                PublishedID = newId
            });

            db.PublishedDOFSourceFolders.Add(new PublishedDOFSourceFolder
            {
                FolderID = this.Folder.ID,
                DOFID = newId
            });

            // Both new links are committed together here; if this save fails, the deletions from
            // the first save stay committed.
            await db.SaveChangesAsync();
        }
    }
}
