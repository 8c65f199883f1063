/*
 * Provides static data access for preference/reserve restricted groups in a web-preferences file:
 * count, list, fetch, add, update, copy, recycle, restore and delete. Each public method that
 * touches stored data first awaits a DataAccessSecurity check on the file or group IDs, then opens
 * and disposes its own TDSContext. Single-item methods forward to their batch counterparts. Add
 * and update keep group names and codes unique among non-recycled groups of the same file. Add,
 * update, recycle, restore and delete also record their changes through Log.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using static SelteRia.Business.ImportExport;
using Microsoft.EntityFrameworkCore;
using SelteRia.Business;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Logging;
using SelteRia.Model.WebPreferences;
using ZenvaFen;
using ZenvaFen.Security.Errors;

namespace SelteRia.Business.WebPreferences;

public class GroupData
{
	/// <summary>
	/// Retrieves a count of the preference/reserve restricted groups for the given file.
	/// </summary>
	/// <param name="fileId"></param>
	/// <returns></returns>
	public static async Task<int> GetWP_GroupCount(int fileId, int requestorId)
	{
		// The access check is awaited before any database work, so the count is read only after it
		// completes.
		await DataAccessSecurity.CheckWPFileAccess(fileId, requestorId);

		var result = 0;
		using (var db = new TDSContext())
		{
			// No RecycledOn filter is applied, so recycled groups are included in the count.
			result = await db.WP_Groups.Where(p => p.WP_FileID.Equals(fileId)).CountAsync();
		}
		return result;
	}

	/// <summary>
	/// Retrieves the preference/reserve restricted group details for the given file.
	/// </summary>
	/// <param name="fileId"></param>
	/// <param name="notRecycled"></param>
	/// <returns></returns>
	public static async Task<IEnumerable<global::SelteRia.Model.WebPreferences.WP_Group>> GetWP_Group_List(int fileId, bool notRecycled, int requestorId)
	{
		await DataAccessSecurity.CheckWPFileAccess(fileId, requestorId);
		
		using var db = new TDSContext(TDSContext.ConnectionType.Primary, false, true);
		
		// Passing notRecycled as true keeps only rows without RecycledOn, and passing false keeps
		// only recycled rows. Rows and their subjects are loaded by ToArrayAsync first, so the
		// model constructor runs in memory.
		var result =
			from a in await db.WP_Groups.Include(a => a.WP_GroupSubjects).Where(a => a.WP_FileID == fileId && a.RecycledOn.HasValue != notRecycled).ToArrayAsync()
			select new global::SelteRia.Model.WebPreferences.WP_Group(a, a.WP_GroupSubjects);
		
		// ToArray runs the projection once, so callers get fixed objects instead of a sequence
		// that builds new models on each enumeration.
		return result.ToArray();
	}

	/// <summary>
	/// Gets preference/reserve restricted group details based on id.
	/// </summary>
	/// <param name="itemId"></param>
	/// <returns></returns>
	public static async Task<global::SelteRia.Model.WebPreferences.WP_Group> GetWP_Group(long itemId, int requestorId)
	{
		await DataAccessSecurity.CheckWPGroupAccess(itemId, requestorId);
		
		using var db = new TDSContext(TDSContext.ConnectionType.Primary, false, true);
		// FirstOrDefault yields null when no group has this ID.
		return (
			from a in await db.WP_Groups.Include(a => a.WP_GroupSubjects).Where(a => a.ID == itemId).ToArrayAsync()
			select new global::SelteRia.Model.WebPreferences.WP_Group(a, a.WP_GroupSubjects)
		).FirstOrDefault();
	}

	/// <summary>
	/// Returns a new group for adding.
	/// </summary>
	/// <returns></returns>
	public static global::SelteRia.Model.WebPreferences.WP_Group GetNewWP_Group(string code, int requestorId)
	{
		// ID is left at its default and FileID is later overwritten by AddWP_Groups. Because Name
		// is empty, adding a second default group to a file fails the name-uniqueness check while
		// another non-recycled group there has an empty name.
		return new global::SelteRia.Model.WebPreferences.WP_Group() { FileID = 0, Code = code, Name = "", AllowGenderBreach = false, AllowMinPrfBreach = false, AllowPrereqBreach = false, AllowPrfncReorder = false, MinPreferences = 1, MinReserves = 0, PreferenceTotal = 1, ReserveTotal = 0, Order = 0, Status = true, CreatedBy = requestorId, EditedBy = requestorId, CreatedOn = DatesAndTimes.Now, EditedOn = DatesAndTimes.Now };
	}

	/// <summary>
	/// Add a new preference/reserve restricted grouping.
	/// </summary>
	/// <param name="code"></param>
	/// <returns></returns>
	public static async Task<global::SelteRia.Model.WebPreferences.WP_Group> AddWP_Group(string code, int fileId, int schoolId, int requestorId)
	{
		return await AddWP_Group(GetNewWP_Group(code, requestorId), fileId, schoolId, requestorId);
	}

	/// <summary>
	/// Add a new preference/reserve restricted grouping.
	/// </summary>
	/// <param name="item"></param>
	/// <returns></returns>
	public static async Task<global::SelteRia.Model.WebPreferences.WP_Group> AddWP_Group(global::SelteRia.Model.WebPreferences.WP_Group item, int fileId, int schoolId, int requestorId)
	{
		return (await AddWP_Groups([item], fileId, schoolId, requestorId)).FirstOrDefault();
	}

	/// <summary>
	/// Add new preference/reserve restricted groupings.
	/// </summary>
	/// <param name="items"></param>
	/// <returns></returns>
	public static async Task<IEnumerable<global::SelteRia.Model.WebPreferences.WP_Group>> AddWP_Groups(IEnumerable<global::SelteRia.Model.WebPreferences.WP_Group> items, int fileId, int schoolId, int requestorId)
	{
		// With no items, the method returns this empty list without an access check or a database
		// context.
		var result = new List<global::SelteRia.Model.WebPreferences.WP_Group>();
		if (items.Any())
		{
			await DataAccessSecurity.CheckWPFileAccess(fileId, requestorId);

			using (var db = new TDSContext())
			{
				// The command timeout is raised to 600 seconds for the batch's queries and saves.
				db.Database.SetCommandTimeout(600);

				foreach (var item in items)
				{
					// Only items whose ID is not positive can be added.
					if (item.ID > 0) { throw new Exception("An existing group cannot be added, it must be updated"); }

					// Uniqueness is checked only against non-recycled rows already stored in this
					// file, so a name or code held by a recycled group can be reused.
					if (db.WP_Groups.Where(a => a.Name == item.Name && a.WP_FileID == fileId && !a.RecycledOn.HasValue).Any())
					{
						throw new InvalidInputException("The preference group name must be unique");
					}
					if (db.WP_Groups.Where(a => a.Code == item.Code && a.WP_FileID == fileId && !a.RecycledOn.HasValue).Any())
					{
						throw new InvalidInputException("The given code is currently in use by another group, please enter a unique code.");
					}
					// A code is required and may be 1 to 30 characters long. A name may be null,
					// but otherwise it is limited to 100 characters.
					if (item.Code == null || item.Code.Length == 0)
					{
						throw new InvalidInputException("Groups must have a code");
					}
					if (item.Code.Length > 30)
					{
						throw new InvalidInputException("Group codes may only be up to 30 characters long");
					}
					if (item.Name != null && item.Name.Length > 100)
					{
						throw new InvalidInputException("Group names may only be up to 100 characters long");
					}

					// Audit fields are stamped only when HasData is false; otherwise the values
					// already on the item are kept.
					if (!item.HasData)
					{
						item.CreatedOn = DatesAndTimes.Now;
						item.CreatedBy = requestorId;
						item.EditedOn = DatesAndTimes.Now;
						item.EditedBy = requestorId;
					}
					// This overrides any file the item carried, and the subject rows below copy it
					// as WP_FileID.
					item.FileID = fileId;

					// Data is captured once, so the entity added below and each subject's WP_Group
					// navigation are the same object, which lets the subject rows receive the
					// generated group key on save.
					var data = item.Data;
					// Every stored group in the file at or after the new Order moves down one
					// place, recycled ones included. With a default Order of 0, groups at 1..3
					// become 2..4, and the new group sorts first.
					foreach (var tempItem in db.WP_Groups.Where(a => a.WP_FileID == fileId && a.Order >= item.Order))
					{
						tempItem.Order++;
					}

					db.WP_Groups.Add(data);

					if (item.Subjects != null)
					{
						foreach (var subItem in item.Subjects)
						{
							db.WP_GroupSubjects.Add(new global::SelteRia.DBData.Primary.Model.WP_GroupSubject()
							{
								WP_FileID = item.FileID,
								WP_Group = data,
								WP_SubjectID = subItem.SubjectID,
								Locked = subItem.Locked,
								Mandatory = subItem.Mandatory,
								Prompt = subItem.Prompt,
								Subgrid = subItem.Subgrid,
								YesNo = subItem.YesNo,
								Multi = subItem.Multi,
								MultiMode = subItem.MultiMode,
								Options = subItem.Options,
								Order = subItem.Order,
								CreatedBy = requestorId,
								CreatedOn = DatesAndTimes.Now,
								EditedBy = requestorId,
								EditedOn = DatesAndTimes.Now
							});
						}
					}
				}

				// This first save is needed before renumbering, because the query below reads from
				// the database and would not see unsaved new groups.
				await db.SaveChangesAsync();

				// Renumbering makes the file's orders contiguous from 1. For example, existing 1,
				// 2, 3 plus a new group at 2 are first shifted to 1, 3, 4 with the new group at 2,
				// and then numbered 1 to 4.
				var index = 1;
				foreach (var tempItem in db.WP_Groups.Where(a => a.WP_FileID == fileId).OrderBy(a => a.Order))
				{
					tempItem.Order = index++;
				}

				await db.SaveChangesAsync();

				// The results are built from each item's Data after the saves.
				foreach (var item in items)
				{
					result.Add(new global::SelteRia.Model.WebPreferences.WP_Group(item.Data));
				}


				foreach (var item in result)
				{
					item.RefreshIDs();
				}

				// The log is written once result holds the saved groups, and is persisted through
				// the same context.
				await Log.MultiLog(Log.Operation.Add, Log.DataType.WPGroup, null, null, "ID", null, "{ID}", "ID", "ID", result.ToArray(), requestorId, schoolId, db);
				// Saves the log rows that MultiLog added to this context.
				await db.SaveChangesAsync();
			}
		}

		return result;
	}

	/// <summary>
	/// Updates a preference/reserve restricted grouping.
	/// </summary>
	/// <param name="item"></param>
	/// <returns></returns>
	public static async Task<global::SelteRia.Model.WebPreferences.WP_Group> UpdateWP_Group(global::SelteRia.Model.WebPreferences.WP_Group item, int requestorId)
	{
		return (await UpdateWP_Groups([item], requestorId)).FirstOrDefault();
	}

	/// <summary>
	/// Updates preference/reserve restricted groupings.
	/// </summary>
	/// <param name="items"></param>
	/// <returns></returns>
	public static async Task<IEnumerable<global::SelteRia.Model.WebPreferences.WP_Group>> UpdateWP_Groups(IEnumerable<global::SelteRia.Model.WebPreferences.WP_Group> items, int requestorId)
	{
		if (items.Any())
		{
			// Access is checked once for all item IDs before any row is loaded.
			await DataAccessSecurity.CheckWPGroupAccess(items.Select(p => p.ID).ToArray(), requestorId);
			
			using (var db = new TDSContext())
			{
				db.Database.SetCommandTimeout(600);

				var logs = new TypedLogChangeSetCollection<global::SelteRia.Model.WebPreferences.WP_Group>();

				foreach (var item in items)
				{
					// The stored row supplies the file for the uniqueness checks; the item's own
					// FileID is not used there.
					var dbData = db.WP_Groups.Where(a => a.ID.Equals(item.ID)).FirstOrDefault();

					// The group's own row is excluded, so keeping the current name or code passes.
					if (db.WP_Groups.Where(a => a.Name == item.Name && a.WP_FileID == dbData.WP_FileID && a.ID != item.ID && !a.RecycledOn.HasValue).Any())
					{
						throw new InvalidInputException("The preference group name must be unique");
					}

					if (db.WP_Groups.Where(a => a.Code == item.Code && a.WP_FileID == dbData.WP_FileID && a.ID != item.ID && !a.RecycledOn.HasValue).Any())
					{
						throw new InvalidInputException("The given code is currently in use by another group, please enter a unique code.");
					}

					if (item.Code == null || item.Code.Length == 0)
					{
						throw new InvalidInputException("Groups must have a code");
					}
					if (item.Code.Length > 30)
					{
						throw new InvalidInputException("Group codes may only be up to 30 characters long");
					}
					if (item.Name != null && item.Name.Length > 100)
					{
						throw new InvalidInputException("Group names may only be up to 100 characters long");
					}

					var changeSet = new TypedLogChangeSet<global::SelteRia.Model.WebPreferences.WP_Group>(item.ID, item.ID.ToString(), item.ID.ToString(), item, null, null, null);
					logs.Add(changeSet);

					// These twelve properties are the only group fields passed to LoggedChange,
					// and no other line in this method writes them to dbData.
					changeSet.LoggedChange(dbData, item, "Order");
					changeSet.LoggedChange(dbData, item, "Code");
					changeSet.LoggedChange(dbData, item, "Name");
					changeSet.LoggedChange(dbData, item, "PreferenceTotal");
					changeSet.LoggedChange(dbData, item, "ReserveTotal");
					changeSet.LoggedChange(dbData, item, "MinPreferences");
					changeSet.LoggedChange(dbData, item, "MinReserves");
					changeSet.LoggedChange(dbData, item, "AllowGenderBreach");
					changeSet.LoggedChange(dbData, item, "AllowMinPrfBreach");
					changeSet.LoggedChange(dbData, item, "AllowPrereqBreach");
					changeSet.LoggedChange(dbData, item, "AllowPrfncReorder");
					changeSet.LoggedChange(dbData, item, "Status");

					// The edit stamp is set even when none of the logged properties differ.
					dbData.EditedBy = requestorId;
					dbData.EditedOn = DatesAndTimes.Now;

					// Subjects are synchronized by ID: inbound subjects that match this group's
					// stored rows update them, subjects with ID 0 are inserted, and stored rows
					// whose IDs are not listed are removed. Inbound non-zero IDs that match no
					// stored row of this group are ignored.
					var subjectIds = item.Subjects.Select(b => b.ID).ToArray();
					var existingSubjects = db.WP_GroupSubjects.Where(a => a.WP_GroupID.Equals(item.ID)).ToArray();

					foreach (var subItem in existingSubjects.Join(item.Subjects, a => a.ID, b => b.ID, (a, b) => new { Exitsing = a, Inbound = b }))
					{
						subItem.Exitsing.WP_SubjectID = subItem.Inbound.SubjectID;
						subItem.Exitsing.Locked = subItem.Inbound.Locked;
						subItem.Exitsing.Mandatory = subItem.Inbound.Mandatory;
						subItem.Exitsing.Prompt = subItem.Inbound.Prompt;
						subItem.Exitsing.Subgrid = subItem.Inbound.Subgrid;
						subItem.Exitsing.YesNo = subItem.Inbound.YesNo;
						subItem.Exitsing.Multi = subItem.Inbound.Multi;
						subItem.Exitsing.MultiMode = subItem.Inbound.MultiMode;
						subItem.Exitsing.Options = subItem.Inbound.Options;
						subItem.Exitsing.Order = subItem.Inbound.Order;
					}

					foreach (var subItem in item.Subjects.Where(a => a.ID == 0))
					{
						db.WP_GroupSubjects.Add(new global::SelteRia.DBData.Primary.Model.WP_GroupSubject()
						{
							// The new rows take WP_FileID from the inbound item, not from the
							// stored group.
							WP_FileID = item.FileID,
							WP_Group = dbData,
							WP_SubjectID = subItem.SubjectID,
							Locked = subItem.Locked,
							Mandatory = subItem.Mandatory,
							Prompt = subItem.Prompt,
							Subgrid = subItem.Subgrid,
							YesNo = subItem.YesNo,
							Multi = subItem.Multi,
							MultiMode = subItem.MultiMode,
							Options = subItem.Options,
							Order = subItem.Order,
							CreatedBy = requestorId,
							CreatedOn = DatesAndTimes.Now,
							EditedBy = requestorId,
							EditedOn = DatesAndTimes.Now
						});
					}

					// This query reads from the database, so subjects added above as unsaved
					// entities are not caught by it.
					db.WP_GroupSubjects.RemoveRange(db.WP_GroupSubjects.Where(a => a.WP_GroupID.Equals(item.ID) && !subjectIds.Contains(a.ID)));
				}

				// The change logs are queued before the single save, so the edits and the logs are
				// written by the same SaveChangesAsync call.
				await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.WPGroup, null, null, logs, requestorId, db);

				await db.SaveChangesAsync();
			}
		}

		// The inbound items are returned as given, so new subjects on them still carry ID 0.
		return items;
	}

	/// <summary>
	/// Make a copy of the preference/reserve restricted grouping.
	/// </summary>
	/// <param name="itemId"></param>
	/// <returns></returns>
	public static async Task<int> WP_Groups_Copy(int itemId, WP_GroupCopyOptions options, int requestorId)
	{
		await DataAccessSecurity.CheckWPGroupAccess(itemId, requestorId);
		
		var result = 0;

		using (var db = new TDSContext())
		{
			// The copy is performed by a stored procedure, and its return value is passed back
			// unchanged.
			result = await db.StoredProcedures.WP_CopyGroup(itemId, options.NewName, requestorId, options.CopySubjects, options.CopyQuestions);
		}

		return result;
	}

	public static async Task RecycleWP_Group(long itemId, int requestorId)
	{
		await RecycleWP_Groups(new[] { itemId }, requestorId);
	}

	public static async Task RecycleWP_Groups(IEnumerable<long> itemIds, int requestorId)
	{
		await DataAccessSecurity.CheckWPGroupAccess(itemIds, requestorId);
		
		// IDs are processed in pages of 2000 per Contains query. For 4500 IDs, pages 0, 1 and 2
		// take 2000, 2000 and 500 while count falls to 2500, 500 and then -1500, which ends the
		// loop.
		var page = 0;
		var count = itemIds.Count();

		var items = new List<global::SelteRia.Model.WebPreferences.WP_Group>();
		using (var db = new TDSContext())
		{
			db.Database.SetCommandTimeout(600);

			while (count > 0)
			{
				var tempIds = itemIds.Skip(page * 2000).Take(2000).ToArray();
				foreach (var item in db.WP_Groups.Where(p => tempIds.Contains(p.ID)))
				{
					items.Add(new global::SelteRia.Model.WebPreferences.WP_Group(item));
					item.RecycledOn = DatesAndTimes.Now;
					item.RecycledBy = requestorId;
				}

				count = count - 2000;
				page++;
			}

			// All pages are saved together in one call.
			await db.SaveChangesAsync();
		}

		// The log is written only after the save succeeds and the context is disposed, so no db is
		// passed and the log is stored separately.
		await Log.MultiLog(Log.Operation.Recycle, Log.DataType.WPGroup, null, null, "ID", "{ID}", "ID", "ID", items.ToArray(), requestorId);
	}

	public static async Task RestoreWP_Group(long itemId, int requestorId)
	{
		await RestoreWP_Groups(new[] { itemId }, requestorId);
	}

	public static async Task RestoreWP_Groups(IEnumerable<long> itemIds, int requestorId)
	{
		await DataAccessSecurity.CheckWPGroupAccess(itemIds, requestorId);
		
		// Paging works as in RecycleWP_Groups, in pages of 2000 IDs.
		var page = 0;
		var count = itemIds.Count();

		var items = new List<global::SelteRia.Model.WebPreferences.WP_Group>();
		using (var db = new TDSContext())
		{
			db.Database.SetCommandTimeout(600);

			while (count > 0)
			{
				var tempIds = itemIds.Skip(page * 2000).Take(2000).ToArray();
				foreach (var item in db.WP_Groups.Where(p => tempIds.Contains(p.ID)))
				{
					items.Add(new global::SelteRia.Model.WebPreferences.WP_Group(item));
					// Clearing both fields makes the group count as non-recycled again for the
					// list filter and the uniqueness checks.
					item.RecycledOn = null;
					item.RecycledBy = null;
				}

				count = count - 2000;
				page++;
			}

			await db.SaveChangesAsync();
		}

		await Log.MultiLog(Log.Operation.Restore, Log.DataType.WPGroup, null, null, "ID", "{ID}", "ID", "ID", items.ToArray(), requestorId);
	}

	public static async Task DeleteWP_Group(long itemId, int requestorId)
	{
		await DeleteWP_Groups(new[] { itemId }, requestorId);
	}

	public static async Task DeleteWP_Groups(IEnumerable<long> itemIds, int requestorId)
	{
		await DataAccessSecurity.CheckWPGroupAccess(itemIds, requestorId);
		
		var page = 0;
		var count = itemIds.Count();

		var items = new List<global::SelteRia.Model.WebPreferences.WP_Group>();
		using (var db = new TDSContext())
		{
			db.Database.SetCommandTimeout(600);
			var files = new List<int>();

			while (count > 0)
			{
				var tempIds = itemIds.Skip(page * 2000).Take(2000).ToArray();
				// temp is a query rather than a list, so the foreach and both RemoveRange calls
				// each enumerate it again.
				IEnumerable<global::SelteRia.DBData.Primary.Model.WP_Group> temp = db.WP_Groups.Where(p => tempIds.Contains(p.ID));
				foreach (var item in temp)
				{
					if (!files.Contains(item.WP_FileID)) { files.Add(item.WP_FileID); }
					items.Add(new global::SelteRia.Model.WebPreferences.WP_Group(item));
				}

				// Subject rows are marked for removal along with their groups, and nothing is
				// deleted until the single save below.
				db.WP_GroupSubjects.RemoveRange(temp.SelectMany(a => a.WP_GroupSubjects));
				db.WP_Groups.RemoveRange(temp);

				count = count - 2000;
				page++;
			}

			await db.SaveChangesAsync();
		}

		// As with recycle and restore, the log is written after the context is disposed, using the
		// models taken before removal.
		await Log.MultiLog(Log.Operation.Delete, Log.DataType.WPGroup, null, null, "ID", "{ID}", "ID", "ID", items.ToArray(), requestorId);
	}
}
