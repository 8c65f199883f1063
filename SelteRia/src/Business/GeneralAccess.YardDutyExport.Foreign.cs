/*
 * Assembles the bulletin text for one calendar and date from seven section builders. Each builder
 * is awaited in turn and gets the same calendar, date and requestor. The text starts with the
 * marker line and a newline, and every later section is preceded by a blank line.
 */
using ITfoxtec.Identity.Saml2.Schemas;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading.Tasks;
using ZenvaFen;


namespace SelteRia.Business
{
    public partial class GeneralAccess
    {
        /// <summary>
        /// Sections are fixed in this order and separated by blank lines, with the marker line
        /// first; no trailing separator after room changes.
        /// </summary>
        private static async Task<string> GetNBulletn(int calendarId, DateTime date, int requestorId)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("$Bulletin Summary?");
            sb.Append("\n");
            // Each section's text is appended exactly as returned. A section that ends in its own
            // newline therefore leaves more than one empty line before the next section.
            sb.Append(await GetTeacherAbsentsForDate(calendarId, date, requestorId));
            sb.Append("\n\n");
            sb.Append(await GetAllLessonCancellations(calendarId, date, requestorId));
            sb.Append("\n\n");
            sb.Append(await GetTeacherActivities(calendarId, date, requestorId));
            sb.Append("\n\n");
            sb.Append(await GetStudentActivities(calendarId, date, requestorId));
            sb.Append("\n\n");
            sb.Append(await GetStudentAttendanceChanges(calendarId, date, requestorId));
            sb.Append("\n\n");
            sb.Append(await GetAllReplacementTeachers(calendarId, date, requestorId));
            sb.Append("\n\n");
            sb.Append(await GetRoomChangesDetails(calendarId, date, requestorId));
            return sb.ToString();
        }

    }
}
