/*
 * Decides whether a folder may be written by looking it up among the school calendar user folders
 * in the database.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.FileIO.ReaderWriters;
using SelteRia.Model;
using SelteRia.Model.IOMapping;

namespace SelteRia.DataManagers;

public partial class DOFFileManager : DataFileManager<Model.DOF, DOFFileReaderWriter>
{
    public override async Task<bool> IsWritable(int folderId)
    {
        using TDSContext context = new();
        // True only if a row has this ID and its FolderTypeCode is neither "FIN" nor "SPL"; an
        // unknown ID also yields false.
        return await context.SchoolCalendarUserFolders.Where(s => s.ID == folderId && s.FolderTypeCode != "FIN" && s.FolderTypeCode != "SPL").CountAsync() > 0;
    } 
}
