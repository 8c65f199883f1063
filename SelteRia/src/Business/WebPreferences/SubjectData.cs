/*
 * Manages the subjects attached to a web-preferences file: counting, listing, fetching, creating,
 * importing, editing, recycling, restoring and deleting WP_Subject rows. Each public method first
 * checks the requestor's access through DataAccessSecurity, then opens its own TDSContext on the
 * primary connection, so calls share no state. Reads hide rows that are recycled or whose linked
 * Subject is deleted or archived. Add, update, recycle, restore and delete write audit entries
 * through Log into the same context, so the entries are saved with the change. Adding and updating
 * also touch the school-wide Subject records through SelteRia.Business.SubjectData.
 */
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Logging;
using System.Collections.Generic;
using System.Linq;
using System;
using static SelteRia.Logging.Log;
using System.ComponentModel.DataAnnotations;
using Microsoft.EntityFrameworkCore;
using static SelteRia.Business.ImportExport;
using ZenvaFen;
using ZenvaFen.Security.Errors;
using SelteRia.Configuration;
using SelteRia.Model.WebPreferences;
using WP_Subject = SelteRia.Model.WebPreferences.WP_Subject;
using DataType = SelteRia.Logging.Log.DataType;

namespace SelteRia.Business.WebPreferences {
	/// <summary>
	/// All members are static; each call is self-contained.
	/// </summary>
	public class SubjectData {

		/// <summary>
		/// Uses the same filter as GetSubjectList, so the count matches the length of an unfiltered
		/// list for the same file.
		/// </summary>
		public static async Task<int> GetSubjectCount(int fileId, int requestorId) {

			await DataAccessSecurity.CheckWPFileAccess(fileId, requestorId);

			using (var ctx = new TDSContext(TDSContext.ConnectionType.Primary, false, true)) {

				var items = ctx.WP_Subjects.Include(a => a.Subject)
					.Where(a => a.WP_FileID == fileId
					&& !a.RecycledOn.HasValue
					&& !a.Subject.IsDeleted
					&& !a.Subject.IsArchived);

				return await items.CountAsync();
			}

		}

		/// <summary>
		/// Returns null when the ID is unknown, the row is recycled, or its Subject is deleted or
		/// archived. The access check still runs first and may throw. Preferences and their
		/// receipts are loaded for the projection.
		/// </summary>
		public static async Task<WP_Subject> GetSubject(int subjectId, int requestorId) {
			await DataAccessSecurity.CheckWPSubjectAccess(subjectId, requestorId);

			using (var ctx = new TDSContext(TDSContext.ConnectionType.Primary, false, true)) {

				return await ctx.WP_Subjects.Include(a => a.Subject)
					.Include(a => a.WP_Preferences).ThenInclude(a => a.WP_Receipt)
					.Where(a => a.ID == subjectId 
					&& !a.RecycledOn.HasValue
					&& !a.Subject.IsDeleted
					&& !a.Subject.IsArchived)
					.Select(WP_Subject.Projection)
					.FirstOrDefaultAsync();
			}
		}

		/// <summary>
		/// Preferences are read from every file, not just this one, and grouped in memory. Only
		/// each student's newest receipt counts. For example, if receipts are made at 09:00 and
		/// 10:00, only the 10:00 rows are kept. Those rows are then counted per group and subject,
		/// skipping reserves. If three students' latest receipts name subject 5 in group 2, and one
		/// of them as a reserve, the entry for that pair has Count 2. Because matching is by
		/// subject ID, only rows for this file's subjects affect the result.
		/// </summary>
		public static async Task<IEnumerable<WP_Subject>> GetSubjectList(int fileId, int requestorId, Filter filter = null) {

			await DataAccessSecurity.CheckWPFileAccess(fileId, requestorId);

			using (var ctx = new TDSContext(TDSContext.ConnectionType.Primary, false, true)) {

				//Load the preferences of each student's latest receipt, counted per group and subject, reserves not counted
				var Preferences = (await ctx.WP_Preferences
										.Select(a => new { a.WP_Receipt.CreatedOn, a.WP_ReceiptID, a.WP_Receipt.WP_StudentID, a.WP_SubjectID, a.WP_GroupID, a.Reserve })
										.ToArrayAsync())
										.GroupBy(a => a.WP_StudentID)
										.SelectMany(a => a.GroupBy(b => new { b.WP_ReceiptID, b.CreatedOn })
											.OrderByDescending(b => b.Key.CreatedOn)
											.Take(1)
											.SelectMany(b => b))
										.GroupBy(a => a.WP_GroupID)
										.SelectMany(a => a.GroupBy(b => b.WP_SubjectID)
											.Select(b => new WP_SubjectPreferences { WP_SubjectID = b.Key, WP_GroupID = b.First().WP_GroupID, Count = b.Count(c => !c.Reserve) }))
										.ToArray();

				// The list is built from the file's visible subjects; the preference counts above
				// are then attached to it.
				var items = await ctx.WP_Subjects.Include(a => a.Subject).Where(a =>
					a.WP_FileID == fileId
					&& !a.RecycledOn.HasValue
					&& !a.Subject.IsDeleted
					&& !a.Subject.IsArchived
				).Select(WP_Subject.Projection).ToArrayAsync();

				foreach(var subject in items) {

					// HasPreferences is true when any student's latest receipt names this subject
					// in any group, reserve or not; a capped subject gets the per-group counts.
					subject.HasPreferences = Preferences.Any(a => a.WP_SubjectID == subject.ID);
					// Only capped subjects (CapType above zero) get the per-group counts; other
					// subjects keep whatever the projection set.
					if (subject.CapType > 0)
						subject.CapPreferences = Preferences.Where(a => a.WP_SubjectID == subject.ID);
				}


				// The filter is applied only if every validation attribute on it passes. An
				// invalid filter is ignored, and the unfiltered list is returned instead of an
				// error.
				if (filter != null) {
					var validationResults = new List<ValidationResult>();
					var context = new ValidationContext(filter, null, null);
					bool valid = Validator.TryValidateObject(filter, context, validationResults, true);
					if (valid) {
						// filter.Evaluate is run on the materialised array, so filtering happens
						// in memory after the database query.
						items = items.Where(filter.Evaluate).ToArray();
					}
				}

				return items;
			}
		}

		/// <summary>
		/// Gets a new subject for the file with default values, as GetNewWP_Class does for a class; AddSubjects saves it.
		/// </summary>
		public static WP_Subject GetNewWP_Subject(int fileId, string code, int requestorId) {
			// Builds the object only: there is no access check or database write. ID and SubjectID
			// stay at their defaults until AddSubjects fills them.
			return new WP_Subject() {
				FileID = fileId,
				Code = code,
				Name = "",
				Description = "",
				NoOfSubgrids = 1,
				Status = true,
				CreatedBy = requestorId,
				EditedBy = requestorId,
				CreatedOn = DatesAndTimes.Now,
				EditedOn = DatesAndTimes.Now
			};
		}

		/// <summary>
		/// Access is checked once for each distinct FileID among the items, so one batch may span
		/// several files.
		/// </summary>
		public static async Task<IEnumerable<WP_Subject>> AddSubjects(IEnumerable<WP_Subject> items, int schoolId, int requestorId) {

			//functions
			//1) add to Subjects as needed
			//2) Add records to WP_Subject
			//3) Update Subject ID's

			foreach (var fileId in items.Select(a => a.FileID).Distinct())
				await DataAccessSecurity.CheckWPFileAccess(fileId, requestorId);

			var newSubjects = new List<Subject>();

			// An empty batch skips the Subject lookup, so newSubjects stays empty and no item gets
			// a SubjectID.
			if (items.Any()) {
				//Get or create matching subjects
				newSubjects.AddRange(await SelteRia.Business.SubjectData.AddSubjects(items, schoolId, requestorId));
			}

			using (var ctx = new TDSContext(TDSContext.ConnectionType.Primary, false, true)) {

				//Update Subject ID's
				foreach (var entry in items.Join(newSubjects, a => a.Code, b => b.Code, (a, b) => new { Import = a, Subject = b }))
					entry.Import.SubjectID = entry.Subject.ID;

				// Maps each input model to the entity built for it. Once SaveChangesAsync has
				// assigned database IDs, the loop below copies them back to the caller's objects.
				// Adding the same key twice makes Add throw.
				Dictionary<WP_Subject, SelteRia.DBData.Primary.Model.WP_Subject> map = new Dictionary<WP_Subject, SelteRia.DBData.Primary.Model.WP_Subject>();

				foreach (var item in items)
					map.Add(item, new SelteRia.DBData.Primary.Model.WP_Subject() { WP_FileID = item.FileID, SubjectID = item.SubjectID, Status = item.Status, CreatedBy = requestorId, CreatedOn = DateTime.UtcNow, EditedBy = requestorId, EditedOn = DateTime.UtcNow });

				// Only file ID, subject ID, status and audit fields are stored at this point. Caps
				// and values keep their database defaults until UpdateSubjects is called.
				await ctx.WP_Subjects.AddRangeAsync(map.Values);
				await ctx.SaveChangesAsync();

				//Update Subject ID's
				foreach (var entry in map)
					entry.Key.ID = (int)entry.Value.ID;

				// Logging comes after the first save so the entries can carry the new IDs; the
				// second save persists the log.
				await Log.MultiLog(
						Log.Operation.Add,
						DataType.WPSubject,
						FileType.PreferencesManager,
						items.FirstOrDefault()?.FileID,
						$"ID", $"Name", $"Code",
						$"Code", items, requestorId, ctx);

				await ctx.SaveChangesAsync();
			}

			return items;
		}

		/// <summary>
		/// Access is checked before the ID-zero guard, so unsaved items reach the security check
		/// with ID 0.
		/// </summary>
		public static async Task<IEnumerable<WP_Subject>> UpdateSubjects(IEnumerable<WP_Subject> items, int schoolId, int requestorId) {


			await DataAccessSecurity.CheckWPSubjectAccess(items.Select(a => a.ID), requestorId);

			var logs = new TypedLogChangeSetCollection<WP_Subject>();

			using (var ctx = new TDSContext(TDSContext.ConnectionType.Primary, false, true)) {

				// Rejects the whole batch before anything is written if any item has no ID.
				if (items.Any(a => a.ID == 0))
					throw new InvalidInputException("New records cannot be updated, they must be added");


				long[] ids = items.Select(a => a.ID).ToArray();

				// Rows whose Subject is deleted or archived are not loaded, so the loop below
				// skips them without error.
				var dbItems = await ctx.WP_Subjects.Where(a => ids.Contains(a.ID)
					&& !a.Subject.IsDeleted
					&& !a.Subject.IsArchived)
					.ToArrayAsync();

				foreach (var item in items) {

					var dbItem = dbItems.FirstOrDefault(a => a.ID == item.ID);
					if (dbItem != null) {
						var changeSet = new TypedLogChangeSet<WP_Subject>(item.ID, item.Name, item.ID.ToString(), item);

						// Only the fields named in these calls take part in the change set. Name
						// and Code are not among them.
						changeSet.LoggedChange(dbItem, item, nameof(item.AppendCap));
						changeSet.LoggedChange(dbItem, item, nameof(item.CapCount));

						changeSet.LoggedChange(dbItem, item, nameof(item.GroupCap));
						changeSet.LoggedChange(dbItem, item, nameof(item.CapType));
						changeSet.LoggedChange(dbItem, item, nameof(item.Status));
						changeSet.LoggedChange(dbItem, item, nameof(item.UnitValue));
						changeSet.LoggedChange(dbItem, item, nameof(item.SubjectValue));
						changeSet.LoggedChange(dbItem, item, nameof(item.NoOfSubgrids));
						dbItem.EditedBy = requestorId;
						dbItem.EditedOn = DateTime.UtcNow;
						// Editing also clears the recycle mark, which brings a recycled subject
						// back into every list.
						dbItem.RecycledBy = null;
						dbItem.RecycledOn = null;
						logs.Add(changeSet);
					}
				}

				// The file ID for the log is taken from the first loaded row; if none were found
				// it is null.
				await Log.LogTypedChangeSet(Operation.Edit, DataType.WPSubject, FileType.PreferencesManager, dbItems.FirstOrDefault()?.WP_FileID, logs, requestorId, ctx);
				await ctx.SaveChangesAsync();
			}

			// Descriptions are sent to the school-wide Subject records after the file-level save
			// and in a separate call. This includes items skipped above, and a null description
			// becomes an empty string.
			List<Subject> newItems = items.Select(a => new Subject() { ID = a.SubjectID, SchoolID = a.SchoolID, Description = a.Description ?? String.Empty }).ToList();

			await SelteRia.Business.SubjectData.UpdateSubjectDescriptions(newItems, schoolId, requestorId);

			return items;
		}

		/// <summary>
		/// Soft delete: the rows stay and keep their data, and the reads above hide them. Requested
		/// IDs that are not found are ignored, and there is no deleted or archived filter.
		/// </summary>
		public static async Task RecycleSubjects(IEnumerable<long> subjectIds, int requestorId) {

			await DataAccessSecurity.CheckWPSubjectAccess(subjectIds, requestorId);

			using (var ctx = new TDSContext(TDSContext.ConnectionType.Primary, false, true)) {

				var items = await ctx.WP_Subjects.Include(a => a.Subject).Where(a => subjectIds.Contains(a.ID))
					.ToArrayAsync();

				foreach (var item in items) {
					item.RecycledOn = DatesAndTimes.Now;
					item.RecycledBy = requestorId;
				}

				// The log entries are added to this context and saved with the recycle.
				await Log.MultiLog(Log.Operation.Recycle, Log.DataType.WPSubject, FileType.PreferencesManager, items.FirstOrDefault()?.WP_FileID, $"ID", $"{{Subject.Name}}", "ID", $"ID", items, requestorId, ctx);

				await ctx.SaveChangesAsync();
			}
		}

		/// <summary>
		/// Clears both recycle fields; rows that were never recycled are unaffected apart from the
		/// log entry.
		/// </summary>
		public static async Task RestoreSubjects(IEnumerable<long> subjectIds, int requestorId) {

			await DataAccessSecurity.CheckWPSubjectAccess(subjectIds, requestorId);

			using (var ctx = new TDSContext(TDSContext.ConnectionType.Primary, false, true)) {

				var items = await ctx.WP_Subjects.Include(a => a.Subject)
					.Where(a => subjectIds.Contains(a.ID))
					.ToArrayAsync();

				foreach (var item in items) {
					item.RecycledOn = null;
					item.RecycledBy = null;
				}

				await Log.MultiLog(Log.Operation.Restore, Log.DataType.WPSubject, FileType.PreferencesManager, items.FirstOrDefault()?.WP_FileID, $"ID", $"{{Subject.Name}}", "ID", $"ID", items, requestorId, ctx);

				await ctx.SaveChangesAsync();
			}
		}

		/// <summary>
		/// Removes the rows outright, unlike RecycleSubjects, so RestoreSubjects cannot bring them
		/// back.
		/// </summary>
		public static async Task DeleteSubjects(IEnumerable<long> subjectIds, int requestorId) {

			await DataAccessSecurity.CheckWPSubjectAccess(subjectIds, requestorId);

			using (var ctx = new TDSContext(TDSContext.ConnectionType.Primary, false, true)) {

				var items = await ctx.WP_Subjects.Include(a => a.Subject).Where(a => subjectIds.Contains(a.ID)).ToArrayAsync();

				ctx.WP_Subjects.RemoveRange(items);

				await Log.MultiLog(Log.Operation.Delete, Log.DataType.WPSubject, FileType.PreferencesManager, items.FirstOrDefault()?.WP_FileID, $"ID", $"{{Subject.Name}}", "ID", $"ID", items, requestorId, ctx);

				await ctx.SaveChangesAsync();
			}
		}

		/// <summary>
		/// Copies UnitValue (null becomes zero), SubjectValue and NoOfSubgrids from each school
		/// subject as the starting values of its new row. No audit entry is written.
		/// </summary>
		public static async Task<IEnumerable<WP_Subject>> ImportSubjects(IEnumerable<int> subjectIds, int fileId, int requestorId) {

			await DataAccessSecurity.CheckWPFileAccess(fileId, requestorId);

			using (var ctx = new TDSContext(TDSContext.ConnectionType.Primary, false, true)) {

				// The ids are widened to long so Contains can be translated against the subject ID
				// column.
				var ids = subjectIds.Select(a => (long)a).ToArray();
				// Only the file's school's subjects that the file doesn't hold yet are imported;
				// other requested IDs are dropped without error, so a second import adds no row.
				var subjects = await ctx.Subjects.Where(a => ctx.WP_Files.Any(f => f.ID == fileId && f.SchoolID == a.SchoolID) && ids.Contains(a.ID) && !ctx.WP_Subjects.Any(w => w.WP_FileID == fileId && w.SubjectID == a.ID))
					.Select(a => new SelteRia.DBData.Primary.Model.WP_Subject() {
						WP_FileID = fileId,
						SubjectID = a.ID,
						UnitValue = a.UnitValue.GetValueOrDefault(),
						SubjectValue = a.SubjectValue,
						NoOfSubgrids = a.NoOfSubgrids,
						Status = true,
						CreatedBy = requestorId, EditedBy = requestorId, CreatedOn = DatesAndTimes.Now, EditedOn = DatesAndTimes.Now
					})
					.ToArrayAsync();

				ctx.WP_Subjects.AddRange(subjects);
				await ctx.SaveChangesAsync();

			}

			// Returns the whole refreshed list without a filter, not just the imported rows, and
			// runs the file access check a second time.
			return await GetSubjectList(fileId, requestorId);
		}

	}
}
