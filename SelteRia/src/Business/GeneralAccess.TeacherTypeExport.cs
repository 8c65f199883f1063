/*
 * Builds CSV text listing the codes of teachers whose Eligible flag is false, taken from the given
 * archive's teacher list and from DO_TeacherDetails. One query gathers the codes, and each is
 * written as a row under a fixed header.
 */
using System.Data;
using System.Linq;
using System.Web;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using Microsoft.EntityFrameworkCore;
using static SelteRia.DBData.Primary.TDSContext;
using System.Text;

namespace SelteRia.Business
{
    public partial class GeneralAccess
    {
        private static string GetNTeachType(int calenderID, int archiveId)
        {
            StringBuilder sb = new StringBuilder();
            using (var context = new TDSContext())
            {
                // Union merges both sources and removes duplicate codes. Only the Archive_Teachers
                // side is limited to archiveId.
                var result = context.Archive_Teachers.Join(context.Teachers, ate => ate.TeacherID, te => te.TeacherID, (ate, te) => new { ate, te })
                                                           .Where(h => h.te.Eligible == false
                                                                    && h.ate.Archive_TDID == archiveId)
                                                           .Select(h => new { TeacherCode = h.te.Code })
                                                           .Union
                                                            (context.DO_TeacherDetails.Join(context.Teachers, td => td.TeacherID, te => te.TeacherID, (td, te) => new { td, te })
                                                            .Where(h => h.te.Eligible == false)
                                                            .Select(h => new { TeacherCode = h.te.Code }));

                // The header names two columns, while each row below holds one value and a
                // trailing comma, leaving its second field empty.
                sb.Append("\"Teacher Code\",\"Expr 1001\"");
                sb.Append("\n");
                // Enumerating here runs the query, so it must happen before the context is
                // disposed.
                foreach (var item in result)
                {
                    sb.Append(AddDoubleQuote(item.TeacherCode) + ",");
                    sb.Append("\n");
                }
                return sb.ToString();
            }
        }
    }
}
