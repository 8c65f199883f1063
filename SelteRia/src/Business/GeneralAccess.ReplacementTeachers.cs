/*
 * Builds a comma-separated text report of replacement teachers for a calendar and date, using the
 * rows TeacherReplacements returns for the requestor. A title line and a quoted column header come
 * first, then one row per replacement with six fields in header order, each line ending in "\n".
 */
using System;
using System.Text;
using System.Threading.Tasks;
using BCrypt.Net;
using ITfoxtec.Identity.Saml2.Http;
using ITfoxtec.Identity.Saml2.Schemas;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.EntityFrameworkCore;
using Microsoft.IdentityModel.Tokens;
namespace SelteRia.Business
{
    public partial class GeneralAccess
    {
        private static async Task<string> GetAllReplacementTeachers(int calendarId, DateTime date, int requestorId)
        {
            StringBuilder result = new StringBuilder();
            result.Append("$Replacement Teachers?");
            result.Append("\n");
            result.Append("\"Period\",\"Room/Area\",\"Class\",\"Roll Class\",\"Absent Teacher\",\"Replacement Teacher\"");
            result.Append("\n");
            // If this yields no items, the result holds only the two header lines.
            var teacherReplacement = await TeacherReplacements(calendarId, date, requestorId);
            foreach (var item in teacherReplacement)
            {
                // Period falls back to YardDutySessionCode, then to an empty string: PeriodCode ""
                // with YardDutySessionCode "Y1" fills the column from "Y1".
                result.Append(AddDoubleQuote(!string.IsNullOrEmpty(item.PeriodCode) ? item.PeriodCode : (!string.IsNullOrEmpty(item.YardDutySessionCode) ? item.YardDutySessionCode : string.Empty)) + "," +
                            AddDoubleQuote(item.RoomCode) + "," +
                            AddDoubleQuote(item.ClassCode) + "," +
                            AddDoubleQuote(item.RollClassCode) + "," +
                            AddDoubleQuote(item.OldTeacherCode) + "," +
                            AddDoubleQuote(item.ReplacementTeacherCode));
                result.Append("\n");
            }
            return result.ToString();
        }
    }
}
