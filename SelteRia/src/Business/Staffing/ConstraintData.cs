/*
 * Reads and writes staffing constraints and their linked classes, child constraints and splits,
 * all scoped to one staffing file. Every method that opens a database context first awaits an
 * access check, either on the file or on the constraint IDs. Adds and updates validate each item,
 * write the constraint row and its link rows, queue a log entry on the same context, save, and
 * then run two stored procedures that refresh the file's derived constraint data. Recycle and
 * restore set or clear RecycledOn and RecycledBy, delete removes rows, and these three log only
 * after saving. The single-item methods pass a one-element collection to their batch versions.
 */
using static SelteRia.Business.ImportExport;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.Logging;
using SelteRia.Model.Staffing;
using ZenvaFen;
using ZenvaFen.Security;
using ZenvaFen.Security.Errors;

namespace SelteRia.Business.Staffing
{
	public class ConstraintData
	{
		/// <summary>
		/// Counts every constraint in the file, recycled ones included, because no RecycledOn
		/// filter is applied.
		/// </summary>
		public static async Task<int> GetST_ConstraintCount(int fileId, int requestorId)
		{
			await DataAccessSecurity.CheckSTFileAccess(fileId, requestorId);

			int result = 0;
			using (TDSContext db = new TDSContext())
			{
				result = await db.ST_Constraints.Where(p => p.ST_FileID.Equals(fileId)).CountAsync();
			}
			return result;
		}

		public static async Task<IEnumerable<ST_Constraint>> GetST_Constraint_List(int fileId, bool notRecycled, int requestorId)
		{
			await DataAccessSecurity.CheckSTFileAccess(fileId, requestorId);

			List<ST_Constraint> result = new List<ST_Constraint>();

			using (TDSContext db = new TDSContext())
			{
				// With notRecycled true, only rows whose RecycledOn is null pass; with false, only
				// recycled rows pass.
				var constraintItems = await db.ST_Constraints.Where(p => p.ST_FileID.Equals(fileId) && (p.RecycledOn != null) != notRecycled).ToArrayAsync();
				var classItems = await db.ST_ConstraintClasses.Where(p => p.ST_FileID.Equals(fileId)).ToArrayAsync();
				var constraintConstraintItems = await db.ST_ConstraintConstraints.Where(p => p.ST_FileID.Equals(fileId)).ToArrayAsync();
				var splitItems = await db.ST_ConstraintSplits.Where(p => p.ST_FileID.Equals(fileId)).ToArrayAsync();

				// Each related table is grouped by constraint ID before it is joined, so each
				// GroupJoin finds at most one group per constraint. DefaultIfEmpty keeps
				// constraints that have no links. The chain therefore yields exactly one row per
				// constraint, and the a.a.a paths step back through each anonymous wrapper to
				// reach it. Child-constraint links are grouped by their parent ID, so they attach
				// to the parent constraint.
				var constraints = constraintItems
					.GroupJoin(classItems.GroupBy(a => a.ST_ConstraintID).Select(b => new { ST_ConstraintID = b.Key, Classes = b.ToArray() }),
					   a => a.ID,
					   b => b.ST_ConstraintID,
						(a, b2) => new { a, b2 })
					.SelectMany(a => a.b2.DefaultIfEmpty(),
					   (a, b) => new { a, b })
					.GroupJoin(constraintConstraintItems.GroupBy(a => a.ST_ParentConstraintID).Select(b => new { ST_ConstraintID = b.Key, Constraints = b.ToArray() }),
					   a => a.a.a.ID,
					   c => c.ST_ConstraintID,
						(a, c2) => new { a, c2 })
					.SelectMany(a => a.c2.DefaultIfEmpty(),
					   (a, c) => new { a, c })
					.GroupJoin(splitItems.GroupBy(a => a.ST_ConstraintID).Select(b => new { ST_ConstraintID = b.Key, Splits = b.ToArray() }),
					   a => a.a.a.a.a.ID,
					   d => d.ST_ConstraintID,
						(a, d2) => new { a, d2 })
					.SelectMany(a => a.d2.DefaultIfEmpty(),
					   (a, d) => new { Constraint = a.a.a.a.a.a, Classes = a.a.a.a.b, Constraints = a.a.c, Splits = d })
					.ToArray();

				foreach (var item in constraints)
				{
					result.Add(new ST_Constraint(item.Constraint));
				}
			}

			return result.ToArray();
		}

		public static async Task<IEnumerable<ST_Constraint>> GetST_Constraint_ListForType(int fileId, ST_Constraint.ConstriantType type, bool notRecycled, int requestorId)
		{
			await DataAccessSecurity.CheckSTFileAccess(fileId, requestorId);

			List<ST_Constraint> result = new List<ST_Constraint>();

			using (TDSContext db = new TDSContext())
			{
				// Type is compared as its int value because the column stores an int. The recycled
				// rule is the same as in the list method, and no link rows are read.
				foreach (var item in await db.ST_Constraints.Where(p => p.ST_FileID.Equals(fileId) && p.Type == (int)type && (p.RecycledOn != null) != notRecycled).ToArrayAsync())
				{
					result.Add(new ST_Constraint(item));
				}
			}

			return result.ToArray();
		}

		public static async Task<ST_Constraint> GetST_Constraint(int itemId, int requestorId)
		{
			// Access is checked on the constraint itself rather than on a file.
			await DataAccessSecurity.CheckSTConstraintAccess(itemId, requestorId);

			ST_Constraint result = null;
			using (TDSContext db = new TDSContext())
			{
				var query = await db.ST_Constraints.Where(p => p.ID.Equals(itemId)).FirstOrDefaultAsync();

				// Null is returned when no row has this ID.
				if (query != null)
				{
					result = new ST_Constraint(query);
				}
			}
			return result;
		}

		public static ST_Constraint GetNewST_Constraint(string name, int requestorId)
		{
			// Builds a constraint that is not yet stored. FileID 0 is a placeholder that
			// AddST_Constraints replaces, and Minimum and Maximum start at 0.
			return new ST_Constraint(new DBData.Primary.Model.ST_Constraint()
			{
				ST_FileID = 0,
				ST_TeacherID = null,
				SubjectClassID = null,
				Type = 1,
				Name = name,
				Minimum = 0,
				Maximum = 0,
				CreatedBy = requestorId,
				EditedBy = requestorId,
				CreatedOn = DatesAndTimes.Now,
				EditedOn = DatesAndTimes.Now
			});
		}

		public static ConstraintClass GetNewST_ConstraintClass(string code, int requestorId)
		{
			return new ConstraintClass()
			{
				LinkID = 0,
				ClassID = 0
			};
		}

		public static ConstraintSplit GetNewST_ConstraintSplit(decimal split, int requestorId)
		{
			// A LinkID of 0 is how UpdateST_Constraints recognises a split that must be inserted.
			return new ConstraintSplit()
			{
				LinkID = 0,
				Split = split
			};
		}

		/// <summary>
		/// Add a new Constraint
		/// </summary>
		/// <param name="item"></param>
		/// <param name="requestorId"></param>
		/// <returns></returns>
		/// <exception cref="InvalidInputException"></exception>
		public static async Task<ST_Constraint> AddST_Constraint(int fileId, string name, int requestorId)
		{
			// Builds a fresh constraint from the name and sends it through the single-item add, so
			// the same validation, logging and stored procedures apply.
			return (await AddST_Constraint(GetNewST_Constraint(name, requestorId), fileId, requestorId));
		}

		/// <summary>
		/// Add a new Constraint
		/// </summary>
		/// <param name="item"></param>
		/// <param name="requestorId"></param>
		/// <returns></returns>
		/// <exception cref="InvalidInputException"></exception>
		public static async Task<ST_Constraint> AddST_Constraint(ST_Constraint item, int fileId, int requestorId)
		{
			// Returns null only if the batch add returns nothing.
			return (await AddST_Constraints([item], fileId, requestorId)).FirstOrDefault();
		}

		/// <summary>
		/// Add a list of new Constraints
		/// </summary>
		/// <param name="itemList"></param>
		/// <param name="requestorId"></param>
		/// <returns></returns>
		/// <exception cref="InvalidInputException"></exception>
		public static async Task<IEnumerable<ST_Constraint>> AddST_Constraints(IEnumerable<ST_Constraint> items, int fileId, int requestorId)
		{
			List<ST_Constraint> result = [];
			// An empty batch skips the access check and the database and returns an empty list.
			if (items.Any())
			{
				await DataAccessSecurity.CheckSTFileAccess(fileId, requestorId);

				using (TDSContext db = new TDSContext())
				{
					// The 600-second timeout applies to every command on this context, including
					// the stored procedures at the end.
					db.Database.SetCommandTimeout(600);

					// Evaluates to 0 when no file with this ID exists; the value is used only for
					// the log entry.
					int schoolId = await db.ST_Files.Where(a => a.ID == fileId)
						.Select(a => a.SchoolID)
						.FirstOrDefaultAsync();

					foreach (var item in items)
					{
						// An item that already has a positive ID is rejected, so existing
						// constraints must go through UpdateST_Constraints.
						if (item.ID > 0)
						{
							throw new InvalidInputException("An existing constriant cannot be added, it must be updated");
						}

						// Name uniqueness is enforced only for the two class group types, across
						// the whole file with recycled rows included. Each item is saved before
						// the next is checked, so a name repeated within one batch is rejected.
						// Items saved before such a throw stay in the database.
						if (item.Type == ST_Constraint.ConstriantType.ClassGroupComposite || item.Type == ST_Constraint.ConstriantType.ClassGroupConcurrent)
						{
							if (db.ST_Constraints.Where(a => a.ST_FileID == fileId && a.Name == item.Name).Any())
							{
								throw new InvalidInputException("The name provided for the class group is in use, please provide a unique name for the class group");
							}
						}

						if (item.Type == ST_Constraint.ConstriantType.MustSubject || item.Type == ST_Constraint.ConstriantType.MustClass)
						{
							// The non-negative rule applies only to these two types, so other
							// types may carry negative limits.
							if (item.Minimum < 0 || item.Maximum < 0)
							{
								throw new InvalidInputException("The minimum and maximum values must be greater than or equal to zero");
							}
						}

						// Audit stamps are filled only when HasData is false; otherwise the
						// caller's stamps are kept.
						if (!item.HasData)
						{
							item.CreatedOn = DatesAndTimes.Now;
							item.CreatedBy = requestorId;
							item.EditedOn = DatesAndTimes.Now;
							item.EditedBy = requestorId;
						}

						item.FileID = fileId;

						//EF - Constraint - Insert
						DBData.Primary.Model.ST_Constraint data = item.Data;

						db.ST_Constraints.Add(data);

						// Class, child-constraint and split links are taken from the item exactly
						// as given, with no check for duplicates.
						foreach (var subItem in item.Classes)
						{
							db.ST_ConstraintClasses.Add(new DBData.Primary.Model.ST_ConstraintClass()
							{
								ST_FileID = item.FileID,
								ST_ClassID = subItem.ClassID,
								ST_SplitID = subItem.SplitID,
								ST_Constraint = data,
								CreatedBy = requestorId,
								CreatedOn = DatesAndTimes.Now,
								EditedBy = requestorId,
								EditedOn = DatesAndTimes.Now,
							});
						}

						foreach (var subItem in item.Constraints)
						{
							db.ST_ConstraintConstraints.Add(new DBData.Primary.Model.ST_ConstraintConstraint()
							{
								ST_FileID = item.FileID,
								ST_ChildConstraintID = subItem.ConstraintID,
								ST_ParentConstraint = data,
								CreatedBy = requestorId,
								CreatedOn = DatesAndTimes.Now,
								EditedBy = requestorId,
								EditedOn = DatesAndTimes.Now,
							});
						}

						foreach (var subItem in item.Splits)
						{
							db.ST_ConstraintSplits.Add(new DBData.Primary.Model.ST_ConstraintSplit()
							{
								ST_FileID = item.FileID,
								Split = subItem.Split,
								ST_Constraint = data,
								CreatedBy = requestorId,
								CreatedOn = DatesAndTimes.Now,
								EditedBy = requestorId,
								EditedOn = DatesAndTimes.Now,
							});
						}

						// Saving inside the loop assigns this constraint its key before the next
						// item's name check runs.
						await db.SaveChangesAsync();

						result.Add(new ST_Constraint(data));
					}

					// The log entry is queued on the same context, and the save that follows
					// persists it.
					await Log.MultiLog(Log.Operation.Add, Log.DataType.STConstraint, null, null, "ID", null, "{Type}", null, "ID", result.ToArray(), requestorId, schoolId, db);

					await db.SaveChangesAsync();

					//This needs to trigger so the constraint, derived info gets updated and thins are clean
					await db.StoredProcedures.ST_EnsureStaffingConstraints(fileId);
					await db.StoredProcedures.ST_EnsureStaffingConstraintClasses(fileId);

					foreach(var item in result)
					{
						// RefreshIDs is called on the returned wrappers only after both saves and
						// the stored procedures have run.
						item.RefreshIDs();
					}
				}
			}

			return result;
		}

		public static async Task<int> CopyST_Constraint(int fileId, int currentFileId, ST_Constraint.ConstriantType type, int requestorId)
		{
			// The caller needs access to both files.
			await DataAccessSecurity.CheckSTFileAccess([fileId, currentFileId], requestorId);

			using (TDSContext db = new TDSContext())
			{
				// Returns the integer produced by the stored procedure, with the type passed as
				// its int value.
				return await db.StoredProcedures.ST_CopyClassConstraints(fileId, currentFileId, (int)type);
			}
		}

		/// <summary>
		/// Update a list of Constraints
		/// </summary>
		/// <param name="itemList"></param>
		/// <param name="requestorId"></param>
		/// <returns></returns>
		/// <exception cref="InvalidInputException"></exception>
		public static async Task<ST_Constraint> UpdateST_Constraint(ST_Constraint item, int requestorId)
		{
			// Returns null when the batch update yields nothing.
			return (await UpdateST_Constraints([item], requestorId)).FirstOrDefault();
		}

		/// <summary>
		/// Update a list of Constraints
		/// </summary>
		/// <param name="itemList"></param>
		/// <param name="requestorId"></param>
		/// <returns></returns>
		/// <exception cref="InvalidInputException"></exception>
		public static async Task<IEnumerable<ST_Constraint>> UpdateST_Constraints(IEnumerable<ST_Constraint> items, int requestorId)
		{
			List<ST_Constraint> result = [];
			List<DBData.Primary.Model.ST_Constraint> temp = [];
			if (items.Any())
			{
				// Access is checked on every constraint ID in the batch before any row is read.
				await DataAccessSecurity.CheckSTConstraintAccess(items.Select(p => p.ID).ToArray(), requestorId);

				using (TDSContext db = new TDSContext())
				{
					db.Database.SetCommandTimeout(600);

					TypedLogChangeSetCollection<ST_Constraint> logs = [];

					foreach (var item in items)
					{
						// ID 0 marks an unsaved constraint, which must go through
						// AddST_Constraints instead.
						if (item.ID == 0)
						{
							throw new InvalidInputException("A new constriant cannot be updated, it must be inserted");
						}

						if (item.Type == ST_Constraint.ConstriantType.ClassGroupComposite || item.Type == ST_Constraint.ConstriantType.ClassGroupConcurrent)
						{
							// On update a class group must have a non-empty name. The uniqueness
							// query excludes the constraint itself by ID and uses the file ID
							// carried by the item.
							if (item.Name == null || item.Name.Length == 0)
							{
								throw new InvalidInputException("Please provide a name for the class group");
							}

							if (db.ST_Constraints.Where(a => a.ST_FileID == item.FileID && a.Name == item.Name && a.ID != item.ID).Any())
							{
								throw new InvalidInputException("The name provided for the class group is in use, please provide a unique name for the class group");
							}
						}

						if (item.Type == ST_Constraint.ConstriantType.MustSubject || item.Type == ST_Constraint.ConstriantType.MustClass)
						{
							if (item.Minimum < 0 || item.Maximum < 0)
							{
								throw new InvalidInputException("The minimum and maximum values must be greater than or equal to zero");
							}
						}

						// Looked up for each item, so a batch may span files. The value is null
						// when the file row is missing.
						int? schoolId = (await db.ST_Files.Where(a => a.ID == item.FileID).FirstOrDefaultAsync())?.SchoolID;
						TypedLogChangeSet<ST_Constraint> changeSet = new TypedLogChangeSet<ST_Constraint>(item.ID, item.Type.ToString(), item.ID.ToString(), item, null, null, schoolId);
						logs.Add(changeSet);

						// The row is loaded through this context so it is tracked, and the edits
						// below are saved by the single SaveChangesAsync after the loop.
						var dItem = await db.ST_Constraints.Where(p => p.ID.Equals(item.ID)).FirstOrDefaultAsync();

						//EF - Constraint - Update
						changeSet.LoggedChange(dItem, item, "ST_TeacherID", "TeacherID");
						changeSet.LoggedChange(dItem, item, "SubjectClassID");
						changeSet.LoggedChange(dItem, "Type", (int)item.Type);
						changeSet.LoggedChange(dItem, item, "Name");
						changeSet.LoggedChange(dItem, item, "Minimum");
						changeSet.LoggedChange(dItem, item, "Maximum");

						dItem.EditedOn = DatesAndTimes.Now;
						dItem.EditedBy = requestorId;

						int[] constraintIds = item.Constraints.Select(a => a.LinkID).ToArray();

						var existingClasses = await db.ST_ConstraintClasses.Where(a => a.ST_ConstraintID.Equals(item.ID)).ToArrayAsync();
						var existingConstraints = await db.ST_ConstraintConstraints.Where(a => a.ST_ParentConstraintID.Equals(item.ID)).ToArrayAsync();
						var existingSplits = await db.ST_ConstraintSplits.Where(a => a.ST_ConstraintID.Equals(item.ID)).ToArrayAsync();

						// Existing link rows whose ID equals an incoming LinkID are overwritten
						// first. These entities are changed in place, so the insert and remove
						// steps below compare against the new values.
						foreach (var subItem in existingClasses.Join(item.Classes, a => a.ID, a => a.LinkID, (a, b) => new { a, b }))
						{
							subItem.a.ST_ClassID = subItem.b.ClassID;
							subItem.a.ST_SplitID = subItem.b.SplitID;
						}

						foreach (var subItem in existingConstraints.Join(item.Constraints, a => a.ID, a => a.LinkID, (a, b) => new { a, b }))
						{
							subItem.a.ST_ChildConstraintID = subItem.b.ConstraintID;
						}

						foreach (var subItem in existingSplits.Join(item.Splits, a => a.ID, a => a.LinkID, (a, b) => new { a, b }))
						{
							subItem.a.Split = subItem.b.Split;
						}

						// Inserts only incoming classes whose ClassID and SplitID pair matches no
						// existing row. For example, an existing row 5 for class 10 with incoming
						// {LinkID 5, class 12} and {LinkID 0, class 14} first becomes class 12.
						// Class 12 then matches row 5, and only class 14 is added.
						foreach (var subItem in item.Classes.GroupJoin(existingClasses, a => new { a.ClassID, a.SplitID, ConstraintID = item.ID }, a => new { ClassID = a.ST_ClassID, SplitID = a.ST_SplitID, ConstraintID = a.ST_ConstraintID }, (a, b2) => new { a, b2 }).SelectMany(a => a.b2.DefaultIfEmpty(), (a, b) => new { a = a.a, b }).Where(a => a.b == null).Select(a => a.a))
						{
							db.ST_ConstraintClasses.Add(new DBData.Primary.Model.ST_ConstraintClass()
							{
								ST_FileID = item.FileID,
								ST_ClassID = subItem.ClassID,
								ST_SplitID = subItem.SplitID,
								ST_Constraint = dItem,
								CreatedBy = requestorId,
								CreatedOn = DatesAndTimes.Now,
								EditedBy = requestorId,
								EditedOn = DatesAndTimes.Now,
							});
						}

						// Child constraints are inserted when no existing link already points to
						// the same child ID.
						foreach (var subItem in item.Constraints.GroupJoin(existingConstraints, a => new { ConstraintID = a.ConstraintID }, a => new { ConstraintID = a.ST_ChildConstraintID }, (a, b2) => new { a, b2 }).SelectMany(a => a.b2.DefaultIfEmpty(), (a, b) => new { a = a.a, b }).Where(a => a.b == null).Select(a => a.a))
						{
							db.ST_ConstraintConstraints.Add(new DBData.Primary.Model.ST_ConstraintConstraint()
							{
								ST_FileID = item.FileID,
								ST_ChildConstraintID = subItem.ConstraintID,
								ST_ParentConstraint = dItem,
								CreatedBy = requestorId,
								CreatedOn = DatesAndTimes.Now,
								EditedBy = requestorId,
								EditedOn = DatesAndTimes.Now,
							});
						}

						// Splits are matched only by LinkID, so any split with LinkID 0 is
						// inserted even if an equal value already exists.
						foreach (var subItem in item.Splits.Where(a => a.LinkID == 0))
						{
							db.ST_ConstraintSplits.Add(new DBData.Primary.Model.ST_ConstraintSplit()
							{
								ST_FileID = item.FileID,
								Split = subItem.Split,
								ST_Constraint = dItem,
								CreatedBy = requestorId,
								CreatedOn = DatesAndTimes.Now,
								EditedBy = requestorId,
								EditedOn = DatesAndTimes.Now,
							});
						}

						// Removes existing class links whose pair is absent from the incoming
						// list. Continuing the example, row 5 now holds class 12, which is
						// present, so it is kept.
						db.ST_ConstraintClasses.RemoveRange(existingClasses.GroupJoin(item.Classes, a => new { ClassID = a.ST_ClassID, SplitID = a.ST_SplitID }, a => new { a.ClassID, a.SplitID }, (a, b2) => new { a, b2 }).SelectMany(a => a.b2.DefaultIfEmpty(), (a, b) => new { a = a.a, b }).Where(a => a.b == null && a.a.ST_ConstraintID.Equals(item.ID)).Select(a => a.a));
						// Child links are removed when their child ID is no longer listed.
						db.ST_ConstraintConstraints.RemoveRange(existingConstraints.GroupJoin(item.Constraints, a => a.ST_ChildConstraintID, a => a.ConstraintID, (a, b2) => new { a, b2 }).SelectMany(a => a.b2.DefaultIfEmpty(), (a, b) => new { a = a.a, b }).Where(a => a.b == null && a.a.ST_ParentConstraintID.Equals(item.ID)).Select(a => a.a));
						// This query reads from the database, so the splits added just above are
						// not yet there and cannot be removed. Stored splits whose ID is not among
						// the incoming LinkIDs are deleted.
						db.ST_ConstraintSplits.RemoveRange(db.ST_ConstraintSplits.Where(a => a.ST_ConstraintID.Equals(item.ID) && !item.Splits.Select(b => b.LinkID).Contains(a.ID)));

						//Add it to the temps so it can be used to make the out items
						temp.Add(dItem);
					}

					// The change sets are logged on the same context and saved with the edits in
					// one SaveChangesAsync.
					await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.STConstraint, null, null, logs, requestorId, db);

					await db.SaveChangesAsync();

					//This needs to trigger so the constraint, derived info gets updated and thins are clean
					foreach (int fileId in items.GroupBy(a => a.FileID).Select(a => a.Key))
					{
						await db.StoredProcedures.ST_EnsureStaffingConstraints(fileId);
						await db.StoredProcedures.ST_EnsureStaffingConstraintClasses(fileId);
					}

					//fill the outs
					foreach (var item in temp)
					{
						// Results are built from the tracked rows, which now hold the saved
						// values.
						result.Add(new ST_Constraint(item));
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Recycle a Constraint
		/// </summary>
		/// <param name="itemId"></param>
		/// <param name="requestorId"></param>
		/// <returns></returns>
		/// <exception cref="NotFoundException"></exception>
		/// <exception cref="InvalidInputException"></exception>
		public static async Task RecycleST_Constraint(int itemId, int requestorId)
		{
			await RecycleST_Constraints([itemId], requestorId);
		}

		public static async Task RecycleST_Constraints(IEnumerable<int> itemIds, int requestorId)
		{
			// IDs that match no row pass through the query below without error.
			await DataAccessSecurity.CheckSTConstraintAccess(itemIds, requestorId);

			List<ST_Constraint> items = new List<ST_Constraint>();
			using (TDSContext db = new TDSContext())
			{
				db.Database.SetCommandTimeout(600);

				var queryEntity = await db.ST_Constraints.Where(p => itemIds.Contains(p.ID)).ToArrayAsync();

				foreach (var entityItem in queryEntity)
				{
					// The snapshot is taken before the recycle stamp is set, so the log shows each
					// constraint as it was.
					items.Add(new ST_Constraint(entityItem));

					entityItem.RecycledOn = DatesAndTimes.Now;
					entityItem.RecycledBy = requestorId;
				}

				// The school for the log is taken from the first item's file only.
				int schoolId = await db.ST_Files.Where(a => a.ID == items.FirstOrDefault().FileID)
						.Select(a => a.SchoolID)
						.FirstOrDefaultAsync();
				// The save comes before the log call, so logging runs only after the change is
				// stored.
				await db.SaveChangesAsync();

				await Log.MultiLog(Log.Operation.Recycle, Log.DataType.STConstraint, null, null, "ID", "{Name}", "ID", "ID", items.ToArray(), requestorId, schoolId);
			}
		}

		/// <summary>
		/// Restore a Constraint
		/// </summary>
		/// <param name="itemId"></param>
		/// <param name="requestorId"></param>
		/// <returns></returns>
		/// <exception cref="NotFoundException"></exception>
		/// <exception cref="InvalidInputException"></exception>
		public static async Task RestoreST_Constraint(int itemId, int requestorId)
		{
			await RestoreST_Constraints([itemId], requestorId);
		}

		public static async Task RestoreST_Constraints(IEnumerable<int> itemIds, int requestorId)
		{
			await DataAccessSecurity.CheckSTConstraintAccess(itemIds, requestorId);

			List<ST_Constraint> items = new List<ST_Constraint>();
			using (TDSContext db = new TDSContext())
			{
				db.Database.SetCommandTimeout(600);

				var queryEntity = await db.ST_Constraints.Where(p => itemIds.Contains(p.ID)).ToArrayAsync();
				foreach (var entityItem in queryEntity)
				{
					items.Add(new ST_Constraint(entityItem));

					// Both recycle fields are cleared, which returns the row to the list queries
					// that pass notRecycled true.
					entityItem.RecycledOn = null;
					entityItem.RecycledBy = null;
				}

				int schoolId = await db.ST_Files.Where(a => a.ID == items.FirstOrDefault().FileID)
						.Select(a => a.SchoolID)
						.FirstOrDefaultAsync();
				await db.SaveChangesAsync();

				await Log.MultiLog(Log.Operation.Restore, Log.DataType.STConstraint, null, null, "ID", "{Name}", "ID", "ID", items.ToArray(), requestorId, schoolId);
			}
		}

		/// <summary>
		/// Delete a Constraint
		/// </summary>
		/// <param name="itemId"></param>
		/// <param name="requestorId"></param>
		/// <returns></returns>
		/// <exception cref="NotFoundException"></exception>
		/// <exception cref="InvalidInputException"></exception>
		public static async Task DeleteST_Constraint(int itemId, int requestorId)
		{
			await DeleteST_Constraints([itemId], requestorId);
		}

		/// <summary>
		/// Delete a list of Constraintss
		/// </summary>
		/// <param name="itemIds"></param>
		/// <param name="requestorId"></param>
		/// <returns></returns>
		/// <exception cref="NotFoundException"></exception>
		/// <exception cref="InvalidInputException"></exception>
		public static async Task DeleteST_Constraints(IEnumerable<int> itemIds, int requestorId)
		{
			await DataAccessSecurity.CheckSTConstraintAccess(itemIds, requestorId);

			List<ST_Constraint> items = new List<ST_Constraint>();
			using (TDSContext db = new TDSContext())
			{
				db.Database.SetCommandTimeout(600);

				var queryEntity = await db.ST_Constraints.Where(p => itemIds.Contains(p.ID)).ToArrayAsync();
				foreach (var entityItem in queryEntity)
				{
					items.Add(new ST_Constraint(entityItem));

					// Only the constraint rows are removed here.
					db.ST_Constraints.Remove(entityItem);
				}

				//As the table is based and cascade, we don't have to delete the records as they will disappear
				int schoolId = await db.ST_Files.Where(a => a.ID == items.FirstOrDefault().FileID)
						.Select(a => a.SchoolID)
						.FirstOrDefaultAsync();

				await db.SaveChangesAsync();

				await Log.MultiLog(Log.Operation.Delete, Log.DataType.STConstraint, null, null, "ID", "{Name}", "{Name}", "ID", items.ToArray(), requestorId, schoolId);
			}
		}

		/// <summary>
		/// Removes every constraint of this type in the file, recycled or not.
		/// </summary>
		public static async Task DeleteST_Constraints(ST_Constraint.ConstriantType type, int fileId, int requestorId)
		{
			await DataAccessSecurity.CheckSTFileAccess(fileId, requestorId);

			using (TDSContext db = new TDSContext())
			{
				db.Database.SetCommandTimeout(600);

				var queryEntity = await db.ST_Constraints.Where(p => p.ST_FileID == fileId && p.Type == (int)type).ToArrayAsync();

				// Snapshots are taken before removal for use in the log.
				var items = queryEntity.Select(a => new ST_Constraint(a)).ToArray();

				foreach (var entityItem in queryEntity)
				{
					db.ST_Constraints.Remove(entityItem);
				}

				int schoolId = await db.ST_Files.Where(a => a.ID == fileId)
						.Select(a => a.SchoolID)
						.FirstOrDefaultAsync();

				await db.SaveChangesAsync();

				await Log.MultiLog(Log.Operation.Delete, Log.DataType.STConstraint, null, null, "ID", "{Name}", "{Name}", "ID", items.ToArray(), requestorId, schoolId);
			}
		}

		public static async Task ConvertST_Constraint(int fileId, int requestorId)
		{
			await DataAccessSecurity.CheckSTFileAccess(fileId, requestorId);

			using (TDSContext db = new TDSContext())
			{
				// The requestor ID is passed to the stored procedure, which does the whole
				// operation.
				await db.StoredProcedures.ST_EnsureStaffingAllocationConstraints(fileId, requestorId);
			}
		}
	}
}
