/*
 * Reads, creates, updates and deletes timetable classes together with their student links and line
 * links, opening a new TDSContext for each call. Most entry points run a DataAccessSecurity check
 * on the file or class IDs before querying. The list reads load classes, student links and line
 * links in separate queries, then join them in memory into TT_Class models. The single-item add,
 * update and delete methods wrap their batch forms. The batch add and update validate each item,
 * log through the same context, save once, and then refresh IDs on the returned models.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using static SelteRia.Business.ImportExport;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Logging;
using SelteRia.Model.Timetabling;
using ZenvaFen.Security.Errors;
using TT_Class = SelteRia.Model.Timetabling.TT_Class;

namespace SelteRia.Business.Timetabling
{
    public class ClassData
    {
        /// <summary>
        /// Counts every class row in the file. There is no RecycledOn filter, so recycled classes
        /// are counted too.
        /// </summary>
        public static async Task<int> GetTT_ClassCount(int fileId, int requestorId)
        {
            await DataAccessSecurity.CheckTTFileAccess(fileId, requestorId);

			int result = 0;
			using (TDSContext db = new TDSContext())
			{
				result = await db.TT_Classes
					.Where(p => p.TT_FileID == fileId)
					.CountAsync();
			}
			return result;
        }

		/// <summary>
		/// Returns every class in the file, recycled ones included. Each class is paired with its
		/// student links and line links, and all three sets come from one query each.
		/// </summary>
		public static async Task<IEnumerable<TT_Class>> GetTT_Class_List(int fileId, int requestorId)
        {
            await DataAccessSecurity.CheckTTFileAccess(fileId, requestorId);

			List<TT_Class> result = new List<TT_Class>();
			using (TDSContext db = new TDSContext())
			{
				var classes = await db.TT_Classes
					.Where(a => a.TT_FileID == fileId)
					.ToArrayAsync();

				var classStudents = await db.TT_ClassStudents
					.Where(a => a.TT_FileID == fileId)
					.ToArrayAsync();

                // Left outer join of classes to student-link groups. There is one group per class
                // ID, so each class yields exactly one row. For example, with classes 1 and 2 and
                // links only for class 1, the rows are (1, group) and (2, null).
                var classStudentsByClass = classes
                    .GroupJoin(
                        classStudents.GroupBy(a => a.TT_ClassID).Select(b => new { TT_ClassID = b.Key, Students = b }),
                        a => a.ID,
                        b => b.TT_ClassID,
                        (a, b) => new { Class = a, Students = b }
                    )
                    .SelectMany(
                        a => a.Students.DefaultIfEmpty(),
                        (a, b) => new { a.Class, Students = b?.Students }
                    );

                var classLines = await db.TT_ClassLines
                    .Where(a => a.TT_FileID == fileId)
                    .ToArrayAsync();

				// A second left outer join adds the line-link groups in the same way. A class
				// without lines gets null Lines, and a class with neither kind of link still
				// appears once.
				foreach(var item in classStudentsByClass
					.GroupJoin(
						classLines.GroupBy(a => a.TT_ClassID).Select(b => new { TT_ClassID = b.Key, Lines = b }),
						a => a.Class.ID, b => b.TT_ClassID,
						(a, c) => new { a.Class, a.Students, Lines = c.DefaultIfEmpty() }
					)
					.SelectMany(
						a => a.Lines,
                        (a, b) => new { a.Class, a.Students, Lines = b?.Lines }
                    )
                    )
                {
					// Null groups become empty arrays, so the TT_Class constructor never receives
					// null link collections.
					result.Add(new TT_Class(item.Class, item.Students?.ToArray() ?? new TT_ClassStudent[0], item.Lines?.ToArray() ?? new TT_ClassLine[0]));
				}

			}
			return result;
        }

		/// <summary>
		/// Classes are looked up by ID across any file. Recycled classes are left out when notRecycled is true.
		/// </summary>
		public static async Task<IEnumerable<TT_Class>> GetTT_Class_List(long[] classIds, bool notRecycled, int requestorId)
        {
            // The access check covers the whole ID array before any row is read.
            await DataAccessSecurity.CheckTTClassAccess(classIds, requestorId);

			int count = classIds.Count();
			List<TT_Class> result = new List<TT_Class>();
			using (TDSContext db = new TDSContext())
			{
				// When notRecycled is false, the recycled test is short-circuited and every class
				// with a listed ID is returned.
				var classes = await db.TT_Classes
					.Where(a => classIds.Contains(a.ID) && (!notRecycled || !a.RecycledOn.HasValue))
					.ToArrayAsync();

				// Links are loaded for every requested ID, even for classes the recycled filter
				// dropped. Because the join below starts from classes, links of dropped classes
				// are discarded.
				var classStudents = await db.TT_ClassStudents
					.Where(a => classIds.Contains(a.TT_ClassID))
					.ToArrayAsync();

				var classStudentsByClass = classes
					.GroupJoin(
						classStudents.GroupBy(a => a.TT_ClassID).Select(b => new { TT_ClassID = b.Key, Students = b }),
						a => a.ID,
						b => b.TT_ClassID,
						(a, b) => new { Class = a, Students = b }
					)
					.SelectMany(
						a => a.Students.DefaultIfEmpty(),
						(a, b) => new { a.Class, Students = b?.Students }
					);

				var classLines = await db.TT_ClassLines
					.Where(a => classIds.Contains(a.TT_ClassID))
					.ToArrayAsync();

				foreach(var item in classStudentsByClass
					.GroupJoin(
						classLines.GroupBy(a => a.TT_ClassID).Select(b => new { TT_ClassID = b.Key, Lines = b }),
						a => a.Class.ID, b => b.TT_ClassID,
						(a, c) => new { a.Class, a.Students, Lines = c.DefaultIfEmpty() }
					)
					.SelectMany(
						a => a.Lines,
						(a, b) => new { a.Class, a.Students, Lines = b?.Lines }
					)
				)
				{
					result.Add(new TT_Class(item.Class, item.Students?.ToArray() ?? new TT_ClassStudent[0], item.Lines?.ToArray() ?? new TT_ClassLine[0]));
				}
				
			}
			return result;
        }
        
        /// <summary>
        /// Returns null when the ID has no row or the class is recycled.
        /// </summary>
        public static async Task<TT_Class> GetTT_Class(long itemId, int requestorId)
		{
            await DataAccessSecurity.CheckTTClassAccess(itemId, requestorId);

			TT_Class result = null;
			using (TDSContext db = new TDSContext())
			{
				var item = await db.TT_Classes.Where(p => p.ID.Equals(itemId)&& !p.RecycledOn.HasValue).FirstOrDefaultAsync();

				if (item != null)
				{
					// Uses the entity's own navigation collections instead of separate link
					// queries.
					result = new TT_Class(item, item.TT_ClassStudents, item.TT_ClassLines);
				}
			}
			return result;

		}
        
        /// <summary>
        /// Builds an unsaved class model in memory with the given code, empty BOS codes and no
        /// students or lines. No database or access check is involved.
        /// </summary>
        public static TT_Class GetNewTT_Class(string code, int requestorId)
        {
            return new TT_Class(new SelteRia.DBData.Primary.Model.TT_Class()
            {
            	Code = code,
            	BOSCode1 = string.Empty,
            	BOSCode2 = string.Empty,
            	BOSCode3 = string.Empty,
            }, new TT_ClassStudent[0], new TT_ClassLine[0]);
        }


        /// <summary>
        /// An empty result from the batch method gives null here.
        /// </summary>
        public static async Task<TT_Class> AddTT_Class(TT_Class item, int fileId, int schoolId, int requestorId)
        {
            var results = await AddTT_Classes(new[] { item }, fileId, schoolId, requestorId);
            return results.FirstOrDefault();
        }

        /// <summary>
        /// Validates and queues every item, then logs and saves the whole batch in one
        /// SaveChangesAsync call. An exception thrown inside the loop ends the method before that
        /// save.
        /// </summary>
        public static async Task<IEnumerable<TT_Class>> AddTT_Classes(IEnumerable<TT_Class> items, int fileId, int schoolId, int requestorId)
        {
			List<TT_Class> result = new List<TT_Class>();

            // Empty input returns an empty list with no access check and no database connection.
            if (items.Any())
            {
                await DataAccessSecurity.CheckTTFileAccess(fileId, requestorId);

				using (TDSContext db = new TDSContext())
				{
					// The command timeout is 600 seconds for this context's queries.
					db.Database.SetCommandTimeout(600);
					foreach (var item in items)
					{
						// Only items with an ID of zero or below are accepted as new.
						if (item.ID > 0)
						{
							throw new InvalidInputException("An existing class cannot be added, it must be updated");
						}

						// The uniqueness check compares against rows already saved in this file
						// and the classes added earlier in this batch. It runs before the null and
						// length checks on Code.
						if (result.Any(r => r.Code == item.Code) || db.TT_Classes.Any(a => a.Code == item.Code && a.TT_FileID == fileId))
						{
							throw new InvalidInputException("The given code is currently in use by another class, please enter a unique name.");
						}

						// An empty string and null are both rejected. Codes of 1 to 30 characters
						// and names of 1 to 60 characters pass these checks.
						if (item.Code == null || item.Code.Length == 0)
						{
							throw new InvalidInputException("Classes must have a code");
						}

						if (item.Code.Length > 30)
						{
							throw new InvalidInputException("Class codes may only be up to 30 characters long");
						}

						if (item.Name == null || item.Name.Length == 0)
						{
							throw new InvalidInputException("Classes must have a name");
						}

						if (item.Name.Length > 60)
						{
							throw new InvalidInputException("Class names may only be up to 60 characters long");
						}

                        // The file ID is set on the model before its entity is taken, and the link
                        // rows below also read item.FileID.
                        item.FileID = fileId;
                        var newitem = item.Data;

						db.TT_Classes.Add(newitem);

						// The returned model wraps the tracked entity, whose database ID is only
						// known after the save. That is why the models are refreshed at the end.
						result.Add(new TT_Class(newitem, newitem.TT_ClassStudents, newitem.TT_ClassLines));
						if (item.Students != null)
                        {
                            foreach (var subItem in item.Students)
                            {
                                // Each link references the new entity through its TT_Class
                                // navigation instead of an ID. Entity Framework then fills in the
                                // foreign key when the class is inserted in the same save.
                                // LessonType is always stored as an empty string.
                                db.TT_ClassStudents.Add(new TT_ClassStudent
                                {
                                    TT_FileID = item.FileID,
                                    TT_StudentID = subItem.StudentID,
                                    TT_Class = newitem,
                                    LessonPriority = subItem.LessonPriority,
                                    LessonType = "",
                                });
                            }
						}
						if (item.Lines != null)
						{
                            foreach (var subItem in item.Lines)
                            {
                                db.TT_ClassLines.Add(new TT_ClassLine
                                {
                                    TT_FileID = item.FileID,
                                    TT_LineID = subItem.LineID,
                                    TT_Class = newitem,
                                });
                            }
						}
					}
					// The log is written through the same context before SaveChangesAsync, so it
					// goes into that save.
					await Log.MultiLog(Log.Operation.Add, Log.DataType.TTClass,null,null, "ID", null, "{Name}", "ID", "ID", result.ToArray(), requestorId, schoolId, db);
                    await db.SaveChangesAsync();

					// After the save, each model picks up the IDs generated for its entity and
					// links.
					foreach (var item in result)
					{
						item.RefreshIds();
					}
				}

            }
            return result;
		}


		public static async Task<TT_Class> UpdateTT_Class(TT_Class item, int requestorId)
        {
            var results = await UpdateTT_Classes(new[] { item }, requestorId);
            return results.FirstOrDefault();
        }
        
        /// <summary>
        /// For each item, this loads the stored row, validates the item, records field changes, and
        /// syncs its student and line links. All changes are saved together at the end.
        /// </summary>
        public static async Task<IEnumerable<TT_Class>> UpdateTT_Classes(IEnumerable<TT_Class> items, int requestorId)
		{
            List<TT_Class> result = new List<TT_Class>();

            if (items.Any())
            {
				// The access check takes every incoming ID at once, before any row is loaded.
				await DataAccessSecurity.CheckTTClassAccess(items.Select(p => p.ID).ToArray(), requestorId);
				using (TDSContext db = new TDSContext())
				{
					db.Database.SetCommandTimeout(600);

					TypedLogChangeSetCollection<TT_Class> logs = new TypedLogChangeSetCollection<TT_Class>();


					foreach (var item in items)
					{
						{
							// This lookup runs before the ID check. An ID with no stored row makes
							// Single throw InvalidOperationException before the
							// InvalidInputException below is reached.
							var dItem = db.TT_Classes.Where(p => p.ID.Equals(item.ID)).Take(1).Single();

							if (item.ID == 0)
							{
								throw new InvalidInputException("A new class cannot be updated, it must be inserted");
							}

							// Uniqueness is checked within the stored row's file, excluding the
							// row itself. It compares only against saved rows, not against other
							// items in this batch.
							if (db.TT_Classes.Any(a => a.Code == item.Code && a.TT_FileID == dItem.TT_FileID && a.ID != item.ID))
							{
								throw new InvalidInputException("The given code is currently in use by another class, please enter a unique name.");
							}

							if (item.Code == null || item.Code.Length == 0)
							{
								throw new InvalidInputException("Classes must have a code");
							}

							if (item.Code.Length > 30)
							{
								throw new InvalidInputException("Class codes may only be up to 30 characters long");
							}

							if (item.Name == null || item.Name.Length == 0)
							{
								throw new InvalidInputException("Classes must have a name");
							}

							if (item.Name.Length > 60)
							{
								throw new InvalidInputException("Class names may only be up to 60 characters long");
							}


							// The change set is keyed by the class ID. The five LoggedChange calls
							// pass the stored entity and the incoming model for each logged field.
							TypedLogChangeSet<TT_Class> changeSet = new TypedLogChangeSet<TT_Class>(item.ID, item.ID.ToString(), item.ID.ToString(), item);
							logs.Add(changeSet);

							changeSet.LoggedChange(dItem, item, "Code");
							changeSet.LoggedChange(dItem, item, "Name");
							changeSet.LoggedChange(dItem, item, "BOSCode1");
							changeSet.LoggedChange(dItem, item, "BOSCode2");
							changeSet.LoggedChange(dItem, item, "BOSCode3");
							// The returned model wraps the stored entity dItem, not the incoming
							// model.
							result.Add(new TT_Class(dItem, dItem.TT_ClassStudents, dItem.TT_ClassLines));
							// Student links are synced by LinkID. Matching stored rows get the new
							// priority, LinkID 0 rows are inserted, and stored rows whose ID is
							// not listed are removed. For example, stored links 5 and 6 with
							// incoming LinkIDs 5 and 0 update 5, add one row, and remove 6.
							long[] studentIds = item.Students.Select(a => a.LinkID).ToArray();
							var existingStudents = db.TT_ClassStudents.Where(a => a.TT_ClassID.Equals(item.ID)).ToArray();

							foreach (var subItem in existingStudents.Join(item.Students, a => a.ID, b => b.LinkID, (a, b) => new { Exitsing = a, Inbound = b }))
							{
                                subItem.Exitsing.LessonPriority = subItem.Inbound.LessonPriority;
							}

							foreach (var subItem in item.Students.Where(a => a.LinkID == 0))
							{
                                db.TT_ClassStudents.Add(new TT_ClassStudent
                                {
                                    TT_FileID = item.FileID,
                                    TT_StudentID = subItem.StudentID,
                                    TT_ClassID = item.ID,
                                    LessonPriority = subItem.LessonPriority,
                                    LessonType = "",
                                });
							}
							// This query reads saved rows only, so links added above in this pass
							// are not matched by it and are kept.
							db.TT_ClassStudents.RemoveRange(db.TT_ClassStudents.Where(a => a.TT_ClassID.Equals(item.ID) && !studentIds.Contains(a.ID)));


							// Line links are only added or removed. Existing line links keep their
							// values.
							long[] lineIds = item.Lines.Select(a => a.LinkID).ToArray();
							foreach (var subItem in item.Lines.Where(a => a.LinkID == 0))
							{
								db.TT_ClassLines.Add(new TT_ClassLine
								{
                                    TT_FileID = item.FileID,
                                    TT_LineID = subItem.LineID,
                                    TT_ClassID = item.ID,
                                });
							}
							db.TT_ClassLines.RemoveRange(db.TT_ClassLines.Where(a => a.TT_ClassID.Equals(item.ID) && !lineIds.Contains(a.ID)));

						}
					}
					// One log call covers every change set and is queued in the same context
					// before the save.
					await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.TTClass, null, null, logs, requestorId, db);
					await db.SaveChangesAsync();

					foreach (var item in result)
					{
                        item.RefreshIds();
					}

				}
			}
			return result;
		}

		public static async Task DeleteTT_Class(long itemId, int requestorId)
		{
            await DeleteTT_Classes(new long[] { itemId }, requestorId);
		}

		/// <summary>
		/// Loads the matching classes, removes them in one save, and logs afterwards. The logged
		/// models carry empty student and line arrays.
		/// </summary>
		public static async Task DeleteTT_Classes(IEnumerable<long> itemIds, int requestorId)
		{
            await DataAccessSecurity.CheckTTClassAccess(itemIds, requestorId);

            int count = itemIds.Count();

            List<TT_Class> items = new List<TT_Class>();

            using (TDSContext db = new TDSContext())
			{
				db.Database.SetCommandTimeout(600);

				// temp is a query. It is enumerated to build the log models and then handed to
				// RemoveRange.
				var temp = db.TT_Classes.Where(p => itemIds.Contains(p.ID));
                foreach(var item in temp)
				{
					items.Add(new TT_Class(item, new TT_ClassStudent[0], new TT_ClassLine[0]));
				}
				db.TT_Classes.RemoveRange(temp);
				await db.SaveChangesAsync();

			}

            // The log is written after the save and without the context. A failure here leaves the
            // deletion already committed.
            await Log.MultiLog(Log.Operation.Delete, Log.DataType.TTClass, null, null, "ID", "{Name}", "ID", "ID", items.ToArray(), requestorId);
		}
        
        /// <summary>
        /// Removes a student's links to one class only where the class, student and file IDs all
        /// match. No error is raised when nothing matches.
        /// </summary>
        public static async Task DeleteTT_ClassStudents(long classId, long studentId, int fileId, int requestorId)
        {
            await DataAccessSecurity.CheckTTClassAccess(classId, requestorId);

			using (TDSContext db = new TDSContext())
			{
				db.TT_ClassStudents.RemoveRange(db.TT_ClassStudents.Where(p => p.TT_ClassID.Equals(classId) && p.TT_StudentID.Equals(studentId) && p.TT_FileID.Equals(fileId)));
				await db.SaveChangesAsync();
			}
		}
		
	}
}
