/*
 * Copies a staffing file under a new name once the requestor's access is checked and the name is
 * found free within the file's school; a stored procedure performs the copy and its integer result
 * is returned.
 */
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using ZenvaFen.Security.Errors;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.Business.Staffing
{
    public partial class FileData
    {
        #region Copy File
        public async Task<int> CopyFile(int fileId, string name, int requestorId)
        {
            await DataAccessSecurity.CheckSTFileAccess(fileId, requestorId);

            using TDSContext dataContext = new(TDSContext.ConnectionType.Primary, false, false);
            // Timeout of 600 seconds, allowing the copy procedure a long run.
            dataContext.Database.SetCommandTimeout(600);

            // Check name is not unique.
            bool nameNotUnique = await dataContext.ST_Files
                .Join(dataContext.ST_Files, a => a.SchoolID, b => b.SchoolID, (a, b) => new { a, b })
                .Where(a => a.a.ID == fileId && a.b.Name == name)
                .Select(a => a.a)
                .AnyAsync();

            if (nameNotUnique)
            {
                throw new InvalidInputException("The given name is currently in use by another file, please enter a unique name.");
            }

            return await dataContext.StoredProcedures.ST_Copy(fileId, name, requestorId);
        }
        #endregion
    }
}
