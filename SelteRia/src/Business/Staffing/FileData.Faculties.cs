/*
 * Reads the faculty groups linked to one staffing file, keeps only faculties whose code starts
 * with "&", and returns them sorted by raw code as rows of a display code and a name.
 */
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json.Linq;
using ZenvaFen;
using System.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using SelteRia.DBData.Primary.Model;using SelteRia.DBData.Primary;

namespace SelteRia.Business.Staffing
{

    public partial class FileData
    {

        /// <summary>
        /// The rows are anonymous objects, so callers see the result only as a non-generic
        /// IEnumerable.
        /// </summary>
        public async Task<IEnumerable> Faculties(int fileId, TDSContext db)
        {
            // The inner join drops links with no matching faculty. The code is cut to 15
            // characters before "&" is removed, so "&ABCDEFGHIJKLMNOP" becomes "ABCDEFGHIJKLMN",
            // which is 14 characters.
            return await db.ST_Faculties
                            .Where(a => a.ST_FileID == fileId)
                            .Join(db.Faculties,
                                    a => a.FacultyID,
                                    b => b.ID,
                                    (a, b) => new { a, b }
                                    ).Where(a => a.b.Code.StartsWith("&"))
                            .OrderBy(h => h.b.Code)
                            .Select(a => new
                            {
                                GroupCode = (a.b.Code == null) ? "<<NO CODE>>" :
                                                     (a.b.Code.Length > 15) ?
                                                        a.b.Code.Substring(0, 15).Replace("&", "") :
                                                        a.b.Code.Replace("&", ""),
                                GroupName = (a.b.Name == null) ? "<<NO NAME>>" : a.b.Name
                            })
                            .ToArrayAsync();
        }
    }

}
