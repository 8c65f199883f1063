/*
 * Builds two lists for one staffing file: its unscheduled subjects, joined to their subject
 * records and sorted by code, and its year-level codes sorted by order. The subject query is
 * materialised to an array before the caller's isJson flag picks how Load is shaped.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;

namespace SelteRia.Business.Staffing
{
    public partial class FileData
    {
        public static async Task<IEnumerable> SubjectList(int fileId, TDSContext db, bool isJson)
        {
            var data = await (
                from a in db.ST_Subjects
                join b in db.Subjects on a.SubjectID equals b.ID
                where a.ST_FileID == fileId && a.IsUnscheduled
                orderby b.Code
                select new
                {
                    // Codes are cut to 15 characters and null codes or names become empty strings;
                    // NoOfSubgrids of exactly 2 means semesterised, and null or any other value
                    // means whole year.
                    Code = b.Code != null ? (b.Code.Length > 15 ? b.Code.Substring(0, 15) : b.Code) : "",
                    Name = b.Name != null ? b.Name : "",
                    AcademicPeriod = b.NoOfSubgrids.HasValue && b.NoOfSubgrids == 2 ? "Semesterised" : "Whole Year",
                    b.Load,
                    a.Instances
                }
            ).ToArrayAsync();
            // For JSON, Load is scaled by 100 and floored to an integer, so 1.257 becomes 125.
            if (isJson)
            {
                return data.Select(a => new
                {
                    a.Code,
                    a.Name,
                    a.AcademicPeriod,
                    Load = (int)Math.Floor(a.Load * 100),
                    a.Instances
                });
            }
            // Otherwise Load is text with two decimals, and the final 0 keeps a leading zero, so
            // 0.5 becomes "0.50".
            return data.Select(a => new
            {
                a.Code,
                a.Name,
                a.AcademicPeriod,
                Load = a.Load.ToString("###0.00"),
                a.Instances
            });
        }

        public static async Task<IEnumerable> YearLevelList(int fileId, TDSContext db)
        {
            // Only the code is returned, renamed YearCode; Order only sets the sequence.
            return await (
                from a in db.ST_YearLevels
                where a.ST_FileID == fileId
                orderby a.Order
                select new { YearCode = a.Code }
            ).ToArrayAsync();
        }
    }
}
