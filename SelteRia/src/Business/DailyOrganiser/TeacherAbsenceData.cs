/*
 * Reads absences for a set of teachers and routes additions to the V3 path; each call opens and
 * disposes its own database context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using SelteRia.Model;
using SelteRia.Model.Daily;
using SelteRia.Logging;
using ZenvaFen;
using ZenvaFen.Extensions;
using ZenvaFen.Security;
using ZenvaFen.Security.Errors;
using static SelteRia.Business.ImportExport;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Business.DailyOrganiser
{
	public partial class TeacherAbsenceData
	{

		/// <summary>
		/// An absence is returned when some teacher detail on its calendar has the same teacher
		/// code and a TeacherID in teacherIds. The access check covers every found ID and throws
		/// before anything is returned; an empty match skips it.
		/// </summary>
		public static async Task<IEnumerable<TeacherAbsence>> GetTeacherAbsence_ListForTeachers(int[] teacherIds, int requestorId)
		{
			List<TeacherAbsence> returnItems = new List<TeacherAbsence>();
			using (var db = new DBData.Primary.TDSContext())
			{
				var items = await db.DO_TeacherAbsences.Where(a => db.DO_TeacherDetails.Any(t => t.CalendarID == a.CalendarID && t.Teacher.Code == a.TeacherCode && teacherIds.Contains(t.TeacherID))).ToArrayAsync();
				if (items.Any())
					await DataAccessSecurity.CheckUserHasAccessTeacherAbsencesAsync(items.Select(a => a.Id).ToArray(), requestorId);
				foreach (var item in items)
					returnItems.Add(new TeacherAbsence(item));
			}

			return returnItems;
		}

		/// <summary>
		/// Adds new absences through AddTeacherAbsences_V3, which writes them; fileType, fileId and
		/// updateStats are not used there.
		/// </summary>
		public static Task<IEnumerable<TeacherAbsence>> AddTeacherAbsences(IEnumerable<TeacherAbsence> items, int schoolId, FileType? fileType, int? fileId, int requestorId, bool updateStats = true)
		{
			return AddTeacherAbsences_V3(items, schoolId, requestorId);
		}

	}
}
