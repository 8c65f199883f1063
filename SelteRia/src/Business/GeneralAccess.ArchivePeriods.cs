/*
 * Builds CSV text listing one archive's periods. A single query joins each period to its day, and
 * each result row becomes a line of day code, period name and period code under a fixed header
 * line. Every line ends with "\n", and the whole text is returned as a string.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Model.TDArchive;
using SelteRia.Model.Daily;
using Microsoft.AspNetCore.Http;

namespace SelteRia.Business
{
    public partial class GeneralAccess
    {
        public static async Task<string> GetArchivePeriodsCsv(int archiveId)
        {
            StringBuilder csv = new StringBuilder();
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                // The inner join leaves out periods whose DayID matches no Archive_Days row. With
                // no ordering, rows come in whatever order the database returns.
                var periods = await (from p in db.Archive_Periods
                                     join ad in db.Archive_Days on p.DayID equals ad.ID
                                     where p.Archive_TDID == archiveId
                                     select new
                                     {
                                         Day = ad.Code,
                                         PeriodName = p.Name,
                                         PeriodCode = p.Code
                                     }).ToArrayAsync();

                csv.Append("\"Day No\", \"Period Name\",\"Period Code\"");
                csv.Append("\n");
                foreach (var period in periods)
                {
                    // Fields are written in the same order as the header columns.
                    csv.Append(AddDoubleQuote(period.Day) + "," + AddDoubleQuote(period.PeriodName) + "," + AddDoubleQuote(period.PeriodCode));
                    csv.Append("\n");
                }
                // If the archive has no periods, only the header line is returned.
                return csv.ToString();
            }
        }
    }
}
