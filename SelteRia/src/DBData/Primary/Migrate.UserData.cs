/*
 * Copies one school's folders and three kinds of document records, with the link tables that hang
 * off them, from a primary database into the database named by dbName inside a single transaction
 * on the target. Each parent table goes through CopyData first, and the IDs of the rows it returns
 * become the filter for that parent's dependent tables. Only the target context is saved; the
 * source is only queried. Any failure rolls back the whole copy and rethrows.
 */
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.DBData.Primary
{
    public partial class Migrate
    {
        public static async Task MigrateUserData(int schoolId, IEnumerable<int> userIds, string primaryDatabase, string dbName)
        {
            // The source context is used only to build queries; nothing is saved through it.
            using (TDSContext context = new TDSContext(primaryDatabase, false, true))
            {
                using (var secondaryContext = new TDSContext(dbName, true, false))
                {
                    // The transaction spans every CopyData call and the final SaveChangesAsync, so
                    // a failed run leaves no committed partial copy.
                    using (var secondaryContextTransaction = secondaryContext.Database.BeginTransaction())
                    {
                        try
                        {
                            // The IDs are put in an array so EF Core can translate
                            // folderIds.Contains into a SQL IN filter; a school with no folders
                            // gives an empty array, and the dependent query then matches nothing.
                            var folderIds = (await CopyData<Folder>(userIds, context.Folders.Where(a => a.SchoolID == schoolId), secondaryContext, "Folders", "Folder", false, "dbo")).Select(a => a.ID).ToArray();
                            await CopyData<RecycledFolderSourceFolder>(userIds, context.RecycledFolderSourceFolders.Where(a => folderIds.Contains(a.FolderID)), secondaryContext, "RecycledFolderSourceFolders", null, false, "dbo");

                            var tdfIds = (await CopyData<TDFX>(userIds, context.TDFXes.Where(a => a.SchoolID == schoolId), secondaryContext, "TDFXes", "TDFX", false, "dbo")).Select(a => a.ID).ToArray();
                            // A link row is copied when either its source or its published end is
                            // one of this school's TDFX records.
                            await CopyData<PublishedTDFXSource>(userIds, context.PublishedTDFXSources.Where(a => tdfIds.Contains(a.SourceID) || tdfIds.Contains(a.PublishedID)), secondaryContext, "PublishedTDFXSources", null, false, "dbo");
                            await CopyData<PublishedTDFXSourceFolder>(userIds, context.PublishedTDFXSourceFolders.Where(a => tdfIds.Contains(a.TDFXID)), secondaryContext, "PublishedTDFXSourceFolders", null, false, "dbo");
                            await CopyData<RecycledTDFXSourceFolder>(userIds, context.RecycledTDFXSourceFolders.Where(a => tdfIds.Contains(a.TDFXID)), secondaryContext, "RecycledTDFXSourceFolders", null, false, "dbo");

                            var sofIds = (await CopyData<SOFX>(userIds, context.SOFXes.Where(a => a.SchoolID == schoolId), secondaryContext, "SOFXes", "SOFX", false, "dbo")).Select(a => a.ID).ToArray();
                            await CopyData<PublishedSOFXSource>(userIds, context.PublishedSOFXSources.Where(a => sofIds.Contains(a.SourceID) || sofIds.Contains(a.PublishedID)), secondaryContext, "PublishedSOFXSources", null, false, "dbo");
                            await CopyData<PublishedSOFXSourceFolder>(userIds, context.PublishedSOFXSourceFolders.Where(a => sofIds.Contains(a.SOFXID)), secondaryContext, "PublishedSOFXSourceFolders", null, false, "dbo");
                            await CopyData<RecycledSOFXSourceFolder>(userIds, context.RecycledSOFXSourceFolders.Where(a => sofIds.Contains(a.SOFXID)), secondaryContext, "RecycledSOFXSourceFolders", null, false, "dbo");

                            var dofIds = (await CopyData<DOF>(userIds, context.DOFs.Where(a => a.SchoolID == schoolId), secondaryContext, "DOFs", "DOF", false, "dbo")).Select(a => a.ID).ToArray();
                            // Here both SourceID and PublishedID must be in dofIds for the row to
                            // be copied.
                            await CopyData<PublishedDOFSource>(userIds, context.PublishedDOFSources.Where(a => dofIds.Contains(a.SourceID) && dofIds.Contains(a.PublishedID)), secondaryContext, "PublishedDOFSources", null, false, "dbo");
                            await CopyData<PublishedDOFSourceFolder>(userIds, context.PublishedDOFSourceFolders.Where(a => dofIds.Contains(a.DOFID)), secondaryContext, "PublishedDOFSourceFolders", null, false, "dbo");
                            await CopyData<RecycledDOFSourceFolder>(userIds, context.RecycledDOFSourceFolders.Where(a => dofIds.Contains(a.DOFID)), secondaryContext, "RecycledDOFSourceFolders", null, false, "dbo");
                            // Pending changes on the target context are written here, and the
                            // commit must come after this save.
                            await secondaryContext.SaveChangesAsync();
                            await secondaryContextTransaction.CommitAsync();
                        }
                        catch(Exception)
                        {
                            // Discards everything written in this transaction, then the original
                            // exception propagates unchanged.
                            await secondaryContextTransaction.RollbackAsync();
                            throw;
                        }
                        finally
                        {
                            // Runs on both success and failure, so the target connection is closed
                            // before the context is disposed.
                            await secondaryContext.Database.CloseConnectionAsync();
                        }
                    }
                }
            }
        }
    }
}
