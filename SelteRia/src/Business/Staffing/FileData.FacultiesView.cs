/*
 * Lists one file's faculty entries, each paired with its parent entry from the same file and
 * sorted under the parent's code.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using ZenvaFen.Extensions;
using SelteRia.DBData.Primary;
using ZenvaFen;
using SelteRia.DBData.Primary.Model;


namespace SelteRia.Business.Staffing {
    public partial class FileData {

		public static async Task<IEnumerable> GetFileFacultiesView(int fileId, TDSContext db) {
			// The database runs the join, and the array brings this file's rows into memory for
			// the self-join below.
			var result = (await (from a in db.ST_Faculties
							join b in db.Faculties
							on a.FacultyID equals b.ID
							where a.ST_FileID == fileId
							select new { a.ID, b.Code, b.Name, a.ST_FacultyID }
							).ToArrayAsync());
			// This is a left self-join. An entry whose ST_FacultyID matches no ID here gets a null
			// parent, sorts first and gets an empty Code. Entries whose own code starts with "&"
			// are dropped. The parent's code is cut to 15 characters before its "&" signs are
			// removed.
			return result
							.GroupJoin(result,
								a => a.ST_FacultyID, b => b.ID, (a, b2) => new { a, b2 })
							.SelectMany(a => a.b2.DefaultIfEmpty(), (a, b) => new { a, b })
							.Where(a => a.a.a.Code == null || !a.a.a.Code.StartsWith("&"))
							.OrderBy(a => a.b != null ? a.b.Code : "")
							.ThenBy(a => a.a.a.Code)
							.Select(a => new {
								Code = (a.b != null && a.b.Code != null
									? (a.b.Code.Length > 15 ? a.b.Code.Substring(0, 15) : a.b.Code)
									: "").Replace("&", ""),
								Hier = a.a.a.Code == null
									? "<<NO CODE>>"
									: a.a.a.Code.Length > 15 ? a.a.a.Code.Substring(0, 15) : a.a.a.Code,
								Name = a.a.a.Name == null ? "<<NO NAME>>" : a.a.a.Name
							});
		}
	}
}
