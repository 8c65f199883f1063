/*
 * Reads students from the primary database on behalf of a requestor, after an access check. Each
 * method first awaits a DataAccessSecurity check, then opens a TDSContext on the primary
 * connection. It keeps only students that are neither recycled nor deleted, loads each student's
 * person with users, numbers, addresses and email addresses, and maps the result through
 * Student.Projection. The two list methods go through the school's SchoolStudents rows and differ
 * only in the IsArchived test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using MData = SelteRia.DBData.Primary.Model;
using ZenvaFen;
using Microsoft.EntityFrameworkCore;
using SerializationInfo = System.Runtime.Serialization.SerializationInfo;
using SelteRia.Model;

namespace SelteRia.Business {
	public partial class StudentData {

		/// <summary>
		/// Returns the matching student, or null when the id matches no student or that student is
		/// recycled, deleted or archived.
		/// </summary>
		public static async Task<SelteRia.Model.Student> GetStudent(int studentId, int requestorId) {

			// The check is awaited before the context is created, so no query is issued until it
			// has completed.
			await DataAccessSecurity.CheckStudentAccess(studentId, requestorId);

			// get the student from the primary database

			using TDSContext ctx = new TDSContext(TDSContext.ConnectionType.Primary, false, true);

			// The query completes inside the using scope, so the context is disposed only after
			// the result has been read.
			return await ctx.Students
				.Where(a => a.StudentID == studentId && !a.RecycledOn.HasValue && !a.IsDeleted && !a.IsArchived)
					.Include(a => a.Person)
						.ThenInclude(a => a.Users)
					.Include(a => a.Person)
						.ThenInclude(a => a.PersonNumbers)
							.ThenInclude(a => a.Number)
					.Include(a => a.Person)
						.ThenInclude(a => a.PersonAddresses)
							.ThenInclude(a => a.Address)
					.Include(a => a.Person)
						.ThenInclude(a => a.PersonEmailAddresses)
							.ThenInclude(a => a.EmailAddress)
					.Select(SelteRia.Model.Student.Projection)
				.FirstOrDefaultAsync();

		}

		public static async Task<IEnumerable<SelteRia.Model.Student>> GetStudentList(int schoolId, int requestorId) {

			// Access is checked for the school as a whole, not for each student.
			await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

			// get the students from the primary database

			using TDSContext ctx = new TDSContext(TDSContext.ConnectionType.Primary, false, true);

			// Each SchoolStudents row for the school yields one student, and ToArrayAsync loads
			// them all before the context is disposed.
			return await ctx.SchoolStudents.Where(a => a.SchoolID == schoolId && !a.Student.RecycledOn.HasValue && !a.Student.IsDeleted && !a.Student.IsArchived)
				.Include(a => a.Student)
				.Include(a => a.Student.Person)
					.ThenInclude(a => a.Users)
				.Include(a => a.Student.Person)
					.ThenInclude(a => a.PersonNumbers)
						.ThenInclude(a => a.Number)
				.Include(a => a.Student.Person)
					.ThenInclude(a => a.PersonAddresses)
						.ThenInclude(a => a.Address)
				.Include(a => a.Student.Person)
					.ThenInclude(a => a.PersonEmailAddresses)
						.ThenInclude(a => a.EmailAddress)
				.Select(a => a.Student)
				.Select(SelteRia.Model.Student.Projection)
				.ToArrayAsync();
		}

		public static async Task<IEnumerable<SelteRia.Model.Student>> GetStudentArchives(int schoolId, int requestorId) {

			await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

			// get the students from the primary database

			using TDSContext ctx = new TDSContext(TDSContext.ConnectionType.Primary, false, true);

			// This is the same query as GetStudentList except that IsArchived must be true, so the
			// two lists never share a student.
			return await ctx.SchoolStudents.Where(a => a.SchoolID == schoolId && !a.Student.RecycledOn.HasValue && !a.Student.IsDeleted && a.Student.IsArchived)
				.Include(a => a.Student)
				.Include(a => a.Student.Person)
					.ThenInclude(a => a.Users)
				.Include(a => a.Student.Person)
					.ThenInclude(a => a.PersonNumbers)
						.ThenInclude(a => a.Number)
				.Include(a => a.Student.Person)
					.ThenInclude(a => a.PersonAddresses)
						.ThenInclude(a => a.Address)
				.Include(a => a.Student.Person)
					.ThenInclude(a => a.PersonEmailAddresses)
						.ThenInclude(a => a.EmailAddress)
				.Select(a => a.Student)
				.Select(SelteRia.Model.Student.Projection)
				.ToArrayAsync();
		}



	}
}
