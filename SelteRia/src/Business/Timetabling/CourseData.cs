using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Logging;
using SelteRia.Model.Timetabling;
using ZenvaFen;
using TT_Course = SelteRia.Model.Timetabling.TT_Course;
using TT_Class = SelteRia.Model.Timetabling.TT_Class;

namespace SelteRia.Business.Timetabling
{
	public class CourseData
	{
		#region base queries
		/// <summary>
		/// Gets the number of Courses records
		/// </summary>
		/// <param name="fileId"></param>
		/// <param name="requestorId"></param>
		/// <returns></returns>
		public static async Task<int> GetTT_CourseCount(int fileId,
												int requestorId)
		{
			await DataAccessSecurity.CheckTTFileAccess(fileId, requestorId);
			var result = 0;
			using (var db = new TDSContext())
			{
				// The count covers every course in the file.
				result = await db.TT_Courses.
						Where(p => p.TT_FileID == fileId).
						CountAsync();
			}
			return result;
		}
		/// <summary>
		/// Gets a list of just the required base data for the main course management interface
		/// </summary>
		/// <param name="fileId"></param>
		/// <param name="requestorId"></param>
		/// <returns></returns>
		public static async Task<TT_CourseClashBaseData> GetTT_CourseClashBaseData(int fileId,
												int requestorId)
		{
			await DataAccessSecurity.CheckTTFileAccess(fileId, requestorId);
			var result = new TT_CourseClashBaseData();
			using (var db = new TDSContext())
			{
				// Each list call repeats its own access check and opens its own context.
				result.Courses = await GetTT_Course_List(fileId, requestorId);
				result.RollClasses = await RollClassData.GetTT_RollClass_List(fileId, requestorId);
				result.RollClassGroups = await RollClassGroupData.GetTT_RollClassGroup_List(fileId, requestorId);
				result.Days = await DayData.GetTT_Days_List(fileId, requestorId);
				result.Periods = await PeriodData.GetTT_Periods_List(fileId, requestorId);
				result.MRCGs = await MultiRollClassGroupData.GetTT_MultiRollClassGroup_List(fileId, requestorId);
				result.Meetings = await MeetingData.GetTT_Meeting_List(fileId, requestorId);
				result.Rooms = await RoomData.GetTT_Rooms_List(fileId, requestorId);
				result.Teachers = await TeacherData.GetTT_Teacher_List(fileId, true, requestorId);
				result.Classes = await GetTT_Class_List(fileId, requestorId);
				result.Subjects = await SubjectData.GetTT_Subject_List(fileId, true, requestorId);
				result.Faculties = await FacultyData.GetTT_Faculties_List(fileId, requestorId);
				result.YearLevels = await YearLevelData.GetTT_YearLevel_List(fileId, requestorId);
			}
			return result;
		}
		#endregion
		#region Courses
		/// <summary>
		/// Gets a list of all Courses
		/// </summary>
		/// <param name="fileId"></param>
		/// <param name="requestorId"></param>
		/// <returns></returns>
		public static async Task<IEnumerable<TT_Course>> GetTT_Course_List(int fileId,
												int requestorId)
		{
			await DataAccessSecurity.CheckTTFileAccess(fileId, requestorId);
			var result = new List<TT_Course>();
			using (var db = new TDSContext())
			{
				// All four tables are read once per file and joined in memory, instead of one
				// query per course.
				var temp = await db.TT_Courses.
							Where(p => p.TT_FileID == fileId).
							ToArrayAsync();
				var instances = await db.TT_CourseInstances.
							Where(p => p.TT_FileID == fileId).
							ToArrayAsync();
				var instanceGroups = instances.GroupBy(a => a.TT_CourseID);
				var teachers = await db.TT_CourseTeachers.
							Where(p => p.TT_FileID == fileId).
							ToArrayAsync();
				var teacherGroups = teachers.GroupBy(a => a.TT_CourseID);
				var rooms = await db.TT_CourseRooms.
							Where(p => p.TT_FileID == fileId).
							ToArrayAsync();
				var roomGroups = rooms.GroupBy(a => a.TT_CourseID);
				// Left-joins each course to its own period, teacher and room groups. Each group is
				// keyed by a course ID, so a course matches at most one group per join and appears
				// exactly once. A course with no rows of a kind gets a null group there. For
				// example, a course with 3 periods, no teachers and 1 room yields one item with 3
				// instances, a null teacher group and 1 room.
				var overall = temp
								.GroupJoin(instanceGroups, x => x.ID, y => y.Key, (base1, data) => new { base1, data })
								.SelectMany(temp0 => temp0.data.DefaultIfEmpty(), (temp0, data) => new { temp0.base1, dataInstance = data })
								.GroupJoin(teacherGroups, x => x.base1.ID, y => y.Key, (base1, data) => new { base1, data })
								.SelectMany(temp1 => temp1.data.DefaultIfEmpty(), (temp1, data) => new { temp1.base1, dataTeacher = data })
								.GroupJoin(roomGroups, x => x.base1.base1.ID, y => y.Key, (base1, data) => new { base1, data })
								.SelectMany(temp2 => temp2.data.DefaultIfEmpty(), (temp2, data) => new { temp2.base1.base1.base1, temp2.base1.base1.dataInstance, temp2.base1.dataTeacher, dataRoom = data });
				foreach (var item in overall.ToArray())
				{
					// A null group becomes an empty array, so the model never receives null child
					// lists.
					result.Add(new TT_Course(item.@base1,
											item.dataInstance != null ?
												item.dataInstance.ToArray() : new TT_CourseInstance[0],
											item.dataTeacher != null ? item.dataTeacher.ToArray() : new TT_CourseTeacher[0],
											item.dataRoom != null ? item.dataRoom.ToArray() : new TT_CourseRoom[0]));
				}
			}
			return result;
		}
		/// <summary>
		/// Gets a Course record by id
		/// </summary>
		/// <param name="itemId">The id of the Course to get</param>
		/// <param name="requestorId">Id of the user doing the requesting</param>
		/// <returns>The Course record</returns>
		public static async Task<TT_Course> GetTT_Course(int itemId,
												int requestorId)
		{
			// Access is checked against the course itself rather than a file.
			await DataAccessSecurity.CheckTTCourseAccess(itemId, requestorId);
			TT_Course result = null;
			using (var db = new TDSContext())
			{
				var item = await db.TT_Courses.
					Where(p => p.ID.Equals(itemId)).
					FirstOrDefaultAsync();
				// An unknown ID returns null rather than throwing.
				if (item != null)
				{
					result = new TT_Course(item,
											item.TT_CourseInstances,
											item.TT_CourseTeachers,
											item.TT_CourseRooms);
				}
			}
			return result;
		}

		/// <summary>
		/// Returns a new Course instance
		/// </summary>
		/// <param name="code">The code to give the new instance</param>
		/// <param name="requestorId">The user creating this</param>
		/// <returns></returns>
		public static TT_Course GetNewTT_Course(string code, int requestorId)
		{
			// The returned course has no ID, so it must go through AddTT_Course, not an update.
			return new TT_Course(new DBData.Primary.Model.TT_Course(),
										new TT_CourseInstance[0],
										new TT_CourseTeacher[0],
										new TT_CourseRoom[0]);
		}

		/// <summary>
		/// Adds the Courses record
		/// </summary>
		/// <param name="item">The Course to add</param>
		/// <param name="fileId">The TT_File to associate this with</param>
		/// <param name="schoolId">The id of the school the current user is operating within</param>
		/// <param name="requestorId">For logging who did the insert</param>
		/// <returns></returns>
		public static async Task<TT_Course> AddTT_Course(TT_Course item,
								int fileId,
								int schoolId,
								int requestorId)
		{
			// With a single item the batch returns one course. FirstOrDefault only yields null if
			// nothing comes back.
			return (await AddTT_Courses(new TT_Course[] { item }, fileId, schoolId, requestorId)).FirstOrDefault();
		}
		/// <summary>
		/// Adds the Courses records
		/// </summary>
		/// <param name="items">The Courses to add</param>
		/// <param name="fileId">The TT_File to associate this with</param>
		/// <param name="schoolId">The id of the school the current user is operating within</param>
		/// <param name="requestorId">For logging who did the insert</param>
		/// <returns></returns>
		public static async Task<IEnumerable<TT_Course>> AddTT_Courses(IEnumerable<TT_Course> items,
								int fileId,
								int schoolId,
								int requestorId)
		{
			var result = new List<TT_Course>();
			// An empty input skips the access check and database work and returns an empty list.
			if (items.Any())
			{
				await DataAccessSecurity.CheckTTFileAccess(fileId, requestorId);
				using (var db = new TDSContext())
				{
					// The timeout is 600 seconds, allowing for large batches.
					db.Database.SetCommandTimeout(600);
					foreach (var item in items)
					{
						// Any positive ID means the course already exists. One such item throws
						// before anything is saved, so the whole batch is rejected.
						if (item.ID > 0)
						{
							throw new Exception("An existing course cannot be added, it must be updated");
						}
						// The file passed in overrides whatever file the item carried.
						item.FileID = fileId;
						//make sure any class id of 0 is stored as null
						item.ClassID = item.ClassID == 0 ? null : item.ClassID;
						var data = item.Data;
						// Only links with LinkID 0 are attached on insert. A non-zero LinkID is
						// ignored here.
						foreach (var subItem in item.Teachers.Where(a => a.LinkID == 0))
						{
							data.TT_CourseTeachers.Add(new TT_CourseTeacher
							{
								TT_FileID = fileId,
								TT_TeacherID = subItem.TeacherID
							});
						}
						foreach (var subItem in item.Instances.Where(a => a.LinkID == 0))
						{
							data.TT_CourseInstances.Add(new TT_CourseInstance
							{
								Key = Guid.NewGuid(),
								TT_FileID = fileId,
								TT_PeriodID = subItem.PeriodID,
								CreatedOn = DatesAndTimes.Now,
								CreatedBy = requestorId,
								EditedOn = DatesAndTimes.Now,
								EditedBy = requestorId
							});
						}
						foreach (var subItem in item.Rooms.Where(a => a.LinkID == 0))
						{
							data.TT_CourseRooms.Add(new TT_CourseRoom
							{
								TT_FileID = fileId,
								TT_RoomID = subItem.RoomID
							});
						}
						// Child rows are added through the course's navigation collections, so the
						// save links them to the new course.
						db.TT_Courses.Add(data);
						result.Add(new TT_Course(data,
											data.TT_CourseInstances,
											data.TT_CourseTeachers,
											data.TT_CourseRooms));

					}
					// The log is given this context before SaveChangesAsync, so its entries are
					// written in the same save as the courses.
					await Log.MultiLog(Log.Operation.Add, Log.DataType.TTCourse, null, null, "ID", null, "{ID}", "ID", "ID", result.ToArray(), requestorId, schoolId, db);
					await db.SaveChangesAsync();
					//ensure object (and childs) have actual not temporary ids
					foreach (var item in result)
					{
						// IDs only exist after SaveChangesAsync, so the returned models are
						// refreshed here to carry the database values.
						item.RefreshIds();
					}
				}
			}
			return result;
		}
		/// <summary>
		/// Updates the Courses record
		/// </summary>
		/// <param name="item">The Course to update</param>
		/// <param name="requestorId">For logging who did the udpate</param>
		/// <returns></returns>
		public static async Task<TT_Course> UpdateTT_Course(TT_Course item,
								int requestorId)
		{
			// This wraps the batch update for a single course.
			return (await UpdateTT_Courses(new TT_Course[] { item }, requestorId)).FirstOrDefault();
		}
		/// <summary>
		/// Updates the Courses records
		/// </summary>
		/// <param name="items">The Courses to update</param>
		/// <param name="requestorId">For logging who did the udpate</param>
		/// <returns></returns>
		public static async Task<IEnumerable<TT_Course>> UpdateTT_Courses(IEnumerable<TT_Course> items,
								int requestorId)
		{
			var result = new List<TT_Course>();
			if (items.Any())
			{
				// Access is checked for every course ID in one call before any change is made.
				await DataAccessSecurity.CheckTTCourseAccess(items.Select(p => p.ID).ToArray(), requestorId);
				using (var db = new TDSContext())
				{
					db.Database.SetCommandTimeout(600);
					var logs = new TypedLogChangeSetCollection<TT_Course>();
					foreach (var item in items)
					{
						var dItem = await db.TT_Courses.
							Where(p => p.ID.Equals(item.ID)).
							FirstOrDefaultAsync();
						// An item with ID 0 is rejected with an error and the batch is not saved.
						if (item.ID == 0)
						{
							throw new Exception("A new course cannot be updated, it must be inserted");
						}
						// There is one change set per course, identified by its ID in both text
						// fields.
						var logChangeSet = new TypedLogChangeSet<TT_Course>(item.ID,
											item.ID.ToString(),
											item.ID.ToString(),
											item,
											null,
											null,
											null);
						logs.Add(logChangeSet);
						//make sure any class id of 0 is stored as null
						item.ClassID = item.ClassID == 0 ? null : item.ClassID;
						// Each tracked field is compared after ClassID is normalised, so a 0 from
						// the client and a stored null are compared as equal values.
						logChangeSet.LoggedChange(dItem, item, nameof(dItem.TT_ClassID), nameof(item.ClassID));
						logChangeSet.LoggedChange(dItem, item, nameof(dItem.TT_RollClassGroupID), nameof(item.RollClassGroupID));
						logChangeSet.LoggedChange(dItem, item, nameof(dItem.ShareTeachers));
						logChangeSet.LoggedChange(dItem, item, nameof(dItem.ShareRooms));
						logChangeSet.LoggedChange(dItem, item, nameof(dItem.Row));
						var teacherIds = item.Teachers.Select(a => a.LinkID).ToArray();
						var existingTeachers = await db.TT_CourseTeachers.
							Where(a => a.TT_CourseID.Equals(item.ID)).
							ToArrayAsync();
						// An incoming teacher whose LinkID equals an existing row ID updates that
						// row in place. LinkID 0 marks a new row, and an existing row whose ID is
						// absent from the incoming LinkIDs is deleted below.
						foreach (var subItem in existingTeachers.Join(item.Teachers, a => a.ID, b => b.LinkID, (a, b) => new { Exitsing = a, Inbound = b }))
						{
							subItem.Exitsing.TT_TeacherID = subItem.Inbound.TeacherID;
						}
						foreach (var subItem in item.Teachers.Where(a => a.LinkID == 0))
						{
							db.TT_CourseTeachers.Add(new TT_CourseTeacher
							{
								TT_FileID = item.FileID,
								TT_CourseID = item.ID,
								TT_TeacherID = subItem.TeacherID
							});
						}
						// This query reads the database, so rows added just above but not yet
						// saved are not returned and are not removed. The 0 LinkIDs in teacherIds
						// match no stored row.
						var toDeleteTeachers = await db.TT_CourseTeachers.
							Where(a => a.TT_CourseID.Equals(item.ID) && !teacherIds.Contains(a.ID)).
							ToArrayAsync();
						db.TT_CourseTeachers.RemoveRange(toDeleteTeachers);
						var roomIds = item.Rooms.Select(a => a.LinkID).ToArray();
						var existingRooms = await db.TT_CourseRooms.
							Where(a => a.TT_CourseID.Equals(item.ID)).
							ToArrayAsync();
						foreach (var subItem in existingRooms.Join(item.Rooms, a => a.ID, b => b.LinkID, (a, b) => new { Exitsing = a, Inbound = b }))
						{
							subItem.Exitsing.TT_RoomID = subItem.Inbound.RoomID;
						}
						foreach (var subItem in item.Rooms.Where(a => a.LinkID == 0))
						{
							db.TT_CourseRooms.Add(new TT_CourseRoom
							{
								TT_FileID = item.FileID,
								TT_CourseID = item.ID,
								TT_RoomID = subItem.RoomID
							});
						}
						// The same keep, update or delete rule applies to rooms, keyed by row ID
						// against LinkID.
						var toDeleteRooms = await db.TT_CourseRooms.
							Where(a => a.TT_CourseID.Equals(item.ID) && !roomIds.Contains(a.ID)).
							ToArrayAsync();
						db.TT_CourseRooms.RemoveRange(toDeleteRooms);
						var instanceIds = item.Instances.Select(a => a.LinkID).ToArray();
						var existingInstances = await db.TT_CourseInstances.
							Where(a => a.TT_CourseID.Equals(item.ID)).
							ToArrayAsync();
						foreach (var subItem in existingInstances.Join(item.Instances, a => a.ID, b => b.LinkID, (a, b) => new { Exitsing = a, Inbound = b }))
						{
							subItem.Exitsing.TT_PeriodID = subItem.Inbound.PeriodID;
						}
						foreach (var subItem in item.Instances.Where(a => a.LinkID == 0))
						{
							db.TT_CourseInstances.Add(new TT_CourseInstance
							{
								Key = Guid.NewGuid(),
								TT_FileID = item.FileID,
								TT_CourseID = item.ID,
								TT_PeriodID = subItem.PeriodID,
								CreatedOn = DatesAndTimes.Now,
								CreatedBy = requestorId,
								EditedOn = DatesAndTimes.Now,
								EditedBy = requestorId
							});
						}
						// The same rule applies to periods. New periods get a fresh Key and start
						// with matching created and edited stamps.
						var toDeleteInstances = await db.TT_CourseInstances.
							Where(a => a.TT_CourseID.Equals(item.ID) && !instanceIds.Contains(a.ID)).
							ToArrayAsync();
						db.TT_CourseInstances.RemoveRange(toDeleteInstances);

						// The result is built from the tracked database row, so it reflects the
						// fields as loaded from the database.
						result.Add(new TT_Course(dItem,
											dItem.TT_CourseInstances,
											dItem.TT_CourseTeachers,
											dItem.TT_CourseRooms));
					}
					await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.TTCourse, null, null, logs, requestorId, db);

					await db.SaveChangesAsync();
					//ensure object (and childs) have actual not temporary ids
					foreach (var item in result)
					{
						// The refresh must follow the save, for the same reason as after an add.
						item.RefreshIds();
					}
				}
			}
			return result;
		}
		/// <summary>
		/// Deletes the Courses record
		/// </summary>
		/// <param name="itemId">The id of the Course to delete</param>
		/// <param name="requestorId">For logging who did the delete</param>
		public static async Task DeleteTT_Course(long itemId,
								int requestorId)
		{
			// This wraps the batch delete for a single ID.
			await DeleteTT_Courses(new long[] { itemId }, requestorId);
		}
		/// <summary>
		/// Deletes the Courses records
		/// </summary>
		/// <param name="itemIds">The ids of the Courses to delete</param>
		/// <param name="requestorId">For logging who did the delete</param>
		public static async Task DeleteTT_Courses(IEnumerable<long> itemIds,
								int requestorId)
		{
			await DataAccessSecurity.CheckTTCourseAccess(itemIds, requestorId);
			var items = new List<TT_Course>();
			using (var db = new TDSContext())
			{
				db.Database.SetCommandTimeout(600);
				//get ids before they get deleted
				var temp = await db.TT_Courses.
					Where(p => itemIds.Contains(p.ID)).
					ToArrayAsync();
				foreach (var item in temp)
				{
					// Children are not loaded, so only the course's own fields reach the delete
					// log.
					items.Add(new TT_Course(item, new TT_CourseInstance[0], new TT_CourseTeacher[0], new TT_CourseRoom[0]));
				}
				db.TT_Courses.RemoveRange(temp);
				await db.SaveChangesAsync();
			}
			// This log call gets no context and runs after the using block, so it is written
			// separately from the delete.
			await Log.MultiLog(Log.Operation.Delete, Log.DataType.TTCourse, null, null, "ID", "{ID}", "ID", "ID", items.ToArray(), requestorId);
		}
		#endregion
		#region local lists
		/// <summary>
		/// Gets a list of Classes in /just/ the timetable which are in use
		/// </summary>
		/// <param name="fileId">The TT_File to restrict this list to</param>
		/// <param name="requestorId">Id of the user doing the requesting</param>
		/// <returns>List of Classes</returns>
		private static async Task<IEnumerable<TT_Class>> GetTT_Class_List(int fileId,
												int requestorId)
		{
			await DataAccessSecurity.CheckTTFileAccess(fileId, requestorId);
			var result = new List<TT_Class>();
			using (var db = new TDSContext())
			{
				// Recycled classes are excluded, so only classes in use are listed.
				var temp = await db.TT_Classes.
					Where(p => p.TT_FileID.Equals(fileId) && !p.RecycledOn.HasValue).
					ToArrayAsync();
				foreach (var item in temp)
				{
					result.Add(new TT_Class(item));
				}
			}
			return result;
		}
		#endregion
	}
}
