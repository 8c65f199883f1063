/*
 * Reads and changes web-preference classes within a file: counting, listing, fetching one,
 * building a default, adding, editing, recycling, restoring and deleting. Each path that touches
 * the database first awaits a DataAccessSecurity check, at file level for count, list and add and
 * at class level for the rest. Reads left-join restricted-class rows and fold them into one
 * WP_Class per class ID. Single-item methods wrap the batch methods, which make all changes in one
 * TDSContext, log them through Log, and persist with a single SaveChangesAsync.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Logging;
using ZenvaFen.Security.Errors;
using ZenvaFen;
using static SelteRia.Business.ImportExport;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;
using SelteRia.Model.WebPreferences;
using WP_Class = SelteRia.Model.WebPreferences.WP_Class;

namespace SelteRia.Business.WebPreferences
{
	public class ClassData
	{

		/// <summary>
		/// Counts every class in the file, recycled ones included, because no RecycledOn filter is
		/// applied.
		/// </summary>
		public static async Task<int> GetWP_ClassCount(int fileId, int requestorId)
		{
			await DataAccessSecurity.CheckWPFileAccess(fileId, requestorId);
			using var db = new TDSContext(TDSContext.ConnectionType.Primary, false, true);
			return await db.WP_Classes.CountAsync(p => p.WP_FileID.Equals(fileId));
		}

		public static async Task<IEnumerable<WP_Class>> GetWP_Class_List(int fileId, bool notRecycled, int requestorId)
		{
			await DataAccessSecurity.CheckWPFileAccess(fileId, requestorId);
			using var db = new TDSContext();
			var result = new List<WP_Class>();
			// The left join yields one row per class and restriction pair, or a single row with c
			// null for a class without restrictions; passing notRecycled as false returns recycled
			// classes too.
			var rawData = from a in db.WP_Classes
						  join b in db.WP_RestrictedClasses on a.ID equals b.WP_ClassID into temp1
						  from c in temp1.DefaultIfEmpty()
						  where a.WP_FileID == fileId
					 && (notRecycled ? !a.RecycledOn.HasValue : true)
						  select new { a, c };

			// Folds joined rows per class ID: class 7 restricted for students 3 and 5 arrives as
			// two rows, so the first creates the WP_Class with the row for 3 and the second calls
			// AddRestrict with the row for 5.
			foreach (var raw in await rawData.ToArrayAsync())
			{
				if (result.Exists(p => p.ID.Equals(raw.a.ID))) result.FirstOrDefault(p => p.ID.Equals(raw.a.ID)).AddRestrict(raw.c);
				else result.Add(new WP_Class(raw.a, (raw.c != null) ? new WP_RestrictedClass[] { raw.c } : Array.Empty<WP_RestrictedClass>()));
			}
			return result;
		}
		/// <summary>
		/// Uses the same join and fold as the list query, but for one ID; returns null when no
		/// class has that ID.
		/// </summary>
		public static async Task<WP_Class> GetWP_Class(int itemId, int requestorId)
		{
			await DataAccessSecurity.CheckWPClassAccess(new long[] { itemId }, requestorId);
			using var db = new TDSContext();
			var result = new List<WP_Class>();
			var rawData = from a in db.WP_Classes
						  join b in db.WP_RestrictedClasses on a.ID equals b.WP_ClassID into temp
						  from c in temp.DefaultIfEmpty()
						  where a.ID == itemId
						  select new { a, c };

			foreach (var raw in await rawData.ToArrayAsync())
			{
				if (result.Exists(p => p.ID.Equals(raw.a.ID))) result.FirstOrDefault(p => p.ID.Equals(raw.a.ID)).AddRestrict(raw.c);
				else result.Add(new WP_Class(raw.a, (raw.c != null) ? new WP_RestrictedClass[] { raw.c } : Array.Empty<WP_RestrictedClass>()));
			}
			return result.FirstOrDefault();
		}
		/// <summary>
		/// Builds an unsaved class with zeroed numbers, empty teacher and room codes, and creation
		/// and edit stamps set to the requestor and the current time.
		/// </summary>
		public static WP_Class GetNewWP_Class(int fileId, string code, int requestorId)
		{
			return new WP_Class()
			{
				FileID = fileId,
				Code = code,
				SubjectID = 0,
				LineID = 0,
				LessonNumber = 0,
				Number = 0,
				MaxStudents = 0,
				TagLevel=0,
				SameLevel=0,
				Subgrid=0,
				TeacherCode = "",
				RoomCode = "",
				TeacherID = default,
				RoomID = default,
				CreatedBy = requestorId,
				EditedBy = requestorId,
				CreatedOn = DatesAndTimes.Now,
				EditedOn = DatesAndTimes.Now
			};
		}
		public static async Task<WP_Class> AddWP_Class(int schoolId, string code, int fileId, int requestorId)
		{
			// Builds a default class for the code and saves it through the batch path.
			return await AddWP_Class(GetNewWP_Class(schoolId, code, requestorId), fileId, schoolId, requestorId);
		}
		public static async Task<WP_Class> AddWP_Class(WP_Class item, int fileId, int schoolId, int requestorId)
		{
			return (await AddWP_Classes(new[] { item }, fileId, schoolId, requestorId)).FirstOrDefault();
		}
		/// <summary>
		/// An empty input returns an empty list without an access check or database access. Any
		/// rule failure throws before SaveChangesAsync, so no item in the batch is stored.
		/// </summary>
		public static async Task<IEnumerable<WP_Class>> AddWP_Classes(IEnumerable<WP_Class> items, int fileId, int schoolId, int requestorId)
		{
			var result = new List<WP_Class>();
			if (items.Any())
			{
				await DataAccessSecurity.CheckWPFileAccess(fileId, requestorId);
				using var db = new TDSContext(TDSContext.ConnectionType.Primary, false, false);
				db.Database.SetCommandTimeout(600);
				foreach (var item in items)
				{
					// New classes must have no ID yet; positive IDs belong to UpdateWP_Classes.
					if (item.ID > 0) throw new InvalidInputException("An existing class cannot be added, it must be updated");
					// Code uniqueness is checked only against non-recycled classes in this file,
					// so a recycled class's code may be reused.
					if (await db.WP_Classes.Where(a => a.Code == item.Code && a.WP_FileID == fileId && !a.RecycledOn.HasValue).AnyAsync()) throw new InvalidInputException("The given code is currently in use by another class, please enter a unique code.");

					if (item.Code == null || item.Code.Length == 0) throw new InvalidInputException("Classes must have a code");
					if (item.Code.Length > 30) throw new InvalidInputException("Class codes may only be up to 30 characters long");

					if (!item.HasData)
					{
						item.CreatedOn = DatesAndTimes.Now;
						item.CreatedBy = requestorId;
						item.EditedOn = DatesAndTimes.Now;
						item.EditedBy = requestorId;
					}
					// The fileId argument overrides whatever file the item carried, so the class
					// lands in the file that was access-checked.
					item.FileID = fileId;
					var data = item.Data;
					db.WP_Classes.Add(data);
					// Restriction rows reference the entity object rather than an ID because the
					// new class has no ID yet; EF Core resolves the key when saving. A null
					// RestrictedStudents means no restrictions.
					var restrictedStudents = item.RestrictedStudents?.Select(a => new WP_RestrictedClass() { WP_Class = data, WP_StudentID = a }) ?? Array.Empty<WP_RestrictedClass>();
					if (restrictedStudents.Any()) db.WP_RestrictedClasses.AddRange(restrictedStudents);

					result.Add(new WP_Class(data, restrictedStudents));
				}
				// The log call receives this context and runs before SaveChangesAsync.
				await Log.MultiLog(Log.Operation.Add, Log.DataType.WPClass, null, null, "ID", null, "{Code}", "Code", "ID", result.ToArray(), requestorId, schoolId, db);
				await db.SaveChangesAsync();
				// RefreshIDs runs only after the save, once database-generated IDs exist.
				foreach (var item in result) item.RefreshIDs();
			}
			return result;
		}
		public static async Task<WP_Class> UpdateWP_Class(WP_Class item, int requestorId)
		{
			return (await UpdateWP_Classes(new[] { item }, requestorId)).FirstOrDefault();
		}
		/// <summary>
		/// An empty input returns an empty list without an access check; otherwise every item ID is
		/// checked in one call before any row is read.
		/// </summary>
		public static async Task<IEnumerable<WP_Class>> UpdateWP_Classes(IEnumerable<WP_Class> items, int requestorId)
		{
			var result = new List<WP_Class>();
			if (items.Any())
			{
				await DataAccessSecurity.CheckWPClassAccess(items.Select(p => p.ID).ToArray(), requestorId);

				int fileId = items.Select(a => a.FileID).First();
				TypedLogChangeSetCollection<WP_Class> logs = new();

				using var db = new TDSContext(TDSContext.ConnectionType.Primary, false, false);
				db.Database.SetCommandTimeout(600);
				foreach (var item in items)
				{
					TypedLogChangeSet<WP_Class> changeSet = new TypedLogChangeSet<WP_Class>(item.ID, item.Code, item.Code, item);

					// dbData is the tracked row; edits made to it here are written by the
					// SaveChangesAsync below.
					SelteRia.DBData.Primary.Model.WP_Class dbData = await db.WP_Classes.Where(a => a.ID.Equals(item.ID)).FirstOrDefaultAsync();
					// The a.ID != item.ID clause lets a class keep its own code while still
					// rejecting a clash with another non-recycled class in the same file.
					if (await db.WP_Classes.Where(a => a.Code == item.Code && a.WP_FileID == dbData.WP_FileID && a.ID != item.ID && !a.RecycledOn.HasValue).AnyAsync()) throw new InvalidInputException("The given code is currently in use by another class, please enter a unique code.");

					if (item.Code == null || item.Code.Length == 0) throw new InvalidInputException("Classes must have a code");
					if (item.Code.Length > 30) throw new InvalidInputException("Class codes may only be up to 30 characters long");

					changeSet.LoggedChange(dbData, item, "Code");
					changeSet.LoggedChange(dbData, item, "LessonNumber");
					changeSet.LoggedChange(dbData, item, "Number");
					changeSet.LoggedChange(dbData, item, "MaxStudents");
					changeSet.LoggedChange(dbData, item, "TagLevel");
					changeSet.LoggedChange(dbData, item, "SameLevel");
					changeSet.LoggedChange(dbData, item, "Subgrid");
					changeSet.LoggedChange(dbData, item, "TeacherCode");
					changeSet.LoggedChange(dbData, item, "RoomCode");
					// Teacher and room IDs are logged under their column names with the item's
					// values passed directly.
					changeSet.LoggedChange(dbData, "CM_TeacherID", item.TeacherID);
					changeSet.LoggedChange(dbData, "CM_RoomID", item.RoomID);

					dbData.EditedBy = requestorId;
					dbData.EditedOn = DatesAndTimes.Now;

					logs.Add(changeSet);

					// Syncs restrictions against what is stored: existing students {3, 5} with
					// requested {5, 8} adds 8, removes 3 and keeps 5.
					var existingRestricts = await db.WP_RestrictedClasses.Where(a => a.WP_ClassID == dbData.ID).ToArrayAsync();
					var restrictedStudents = item.RestrictedStudents?
						.Where(a => !existingRestricts.Select(b => b.WP_StudentID).Contains(a))
						.Select(a => new WP_RestrictedClass() { WP_ClassID = dbData.ID, WP_StudentID = a }) ?? Array.Empty<WP_RestrictedClass>();
					if (restrictedStudents.Any()) db.WP_RestrictedClasses.AddRange(restrictedStudents);

					//in case deletion was present	
					db.WP_RestrictedClasses.RemoveRange(existingRestricts.Where(a => !(item.RestrictedStudents?.Contains(a.WP_StudentID) ?? false)));

					// The returned class is built from the requested student list, not re-read
					// after saving.
					result.Add(new WP_Class(dbData, item.RestrictedStudents?.Select(a => new WP_RestrictedClass() { WP_ClassID = dbData.ID, WP_StudentID = a }) ?? Array.Empty<WP_RestrictedClass>()));
				}
				// Logs go through this context before the save, the same order as in
				// AddWP_Classes.
				await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.WPClass, null, null, logs, requestorId, db);
				await db.SaveChangesAsync();
				foreach (var item in result) item.RefreshIDs();
			}
			return result;
		}
		public static async Task RecycleWP_Class(long itemId, int requestorId)
		{
			await RecycleWP_Classes(new[] { itemId }, requestorId);
		}
		/// <summary>
		/// Soft delete: classes are stamped with RecycledOn and RecycledBy rather than removed. IDs
		/// with no matching class are skipped without error. The log is written after the save and
		/// without this context.
		/// </summary>
		public static async Task RecycleWP_Classes(IEnumerable<long> itemIds, int requestorId)
		{
			await DataAccessSecurity.CheckWPClassAccess(itemIds, requestorId);
			int count = itemIds.Count();
			List<WP_Class> items = new List<WP_Class>();

			using var db = new TDSContext(TDSContext.ConnectionType.Primary, false, false);
			db.Database.SetCommandTimeout(600);
			foreach (var item in await db.WP_Classes.Where(p => itemIds.Contains(p.ID)).ToArrayAsync())
			{
				items.Add(new WP_Class(item, null));

item.RecycledOn = DatesAndTimes.Now;
				item.RecycledBy = requestorId;
			}
			await db.SaveChangesAsync();

			await Log.MultiLog(Log.Operation.Recycle, Log.DataType.WPClass, null, null, "ID", "{Code}", "ID", "ID", items.ToArray(), requestorId);
		}
		public static async Task RestoreWP_Class(long itemId, int requestorId)
		{
			await RestoreWP_Classes(new[] { itemId }, requestorId);

		}
		/// <summary>
		/// Reverses recycling by clearing both recycle stamps; IDs with no matching class are
		/// skipped, and the log follows the save.
		/// </summary>
		public static async Task RestoreWP_Classes(IEnumerable<long> itemIds, int requestorId)
		{
			await DataAccessSecurity.CheckWPClassAccess(itemIds, requestorId);
			int count = itemIds.Count();
			List<WP_Class> items = new List<WP_Class>();

			using var db = new TDSContext(TDSContext.ConnectionType.Primary, false, false);
			db.Database.SetCommandTimeout(600);
			foreach (var item in await db.WP_Classes.Where(p => itemIds.Contains(p.ID)).ToArrayAsync())
			{
				items.Add(new WP_Class(item, null));

item.RecycledOn = null;
				item.RecycledBy = null;
			}
			await db.SaveChangesAsync();

			await Log.MultiLog(Log.Operation.Restore, Log.DataType.WPClass, null, null, "ID", "{Code}", "ID", "ID", items.ToArray(), requestorId);
		}
		public static async Task DeleteWP_Class(long itemId, int requestorId)
		{
			await DeleteWP_Classes(new long[] { itemId }, requestorId);

		}
		/// <summary>
		/// Hard delete: restriction rows and class rows are removed and saved together, then logged
		/// using the WP_Class objects gathered before removal.
		/// </summary>
		public static async Task DeleteWP_Classes(IEnumerable<long> itemIds, int requestorId)
		{
			await DataAccessSecurity.CheckWPClassAccess(itemIds, requestorId);
			int count = itemIds.Count();
			List<WP_Class> items = new List<WP_Class>();

			using var db = new TDSContext(TDSContext.ConnectionType.Primary, false, false);
			db.Database.SetCommandTimeout(600);
			List<int> files = new List<int>();
			var temp = await db.WP_Classes.Where(p => itemIds.Contains(p.ID)).ToArrayAsync();
			foreach (var item in temp)
			{
				if (!files.Contains(item.WP_FileID)) files.Add(item.WP_FileID);
				items.Add(new WP_Class(item, null));
			}
			// Restriction rows are selected by the requested IDs, so none are left pointing at a
			// class deleted in the same save.
			db.WP_RestrictedClasses.RemoveRange(await db.WP_RestrictedClasses.Where(a => itemIds.Contains(a.WP_ClassID)).ToArrayAsync());

			db.WP_Classes.RemoveRange(temp);
			await db.SaveChangesAsync();

			await Log.MultiLog(Log.Operation.Delete, Log.DataType.WPClass, null, null, "ID", "{Code}", "ID", "ID", items.ToArray(), requestorId);


		}
	}
}
