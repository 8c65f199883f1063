using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;

namespace SelteRia.Business;

/// <summary>
/// Folder helpers the file listings share.
/// </summary>
public static class DataHelper
{
    /// <summary>
    /// Follows the folder's parents up to the folder that has none and returns its ID.
    /// </summary>
    public static async Task<int> GetTopParentFolder(int folderId)
    {
        using TDSContext db = new();
        int id = folderId;
        while (await db.Folders.Where(a => a.ID == id).Select(a => a.ParentID).FirstOrDefaultAsync() is int parentId)
        {
            id = parentId;
        }
        return id;
    }
}
