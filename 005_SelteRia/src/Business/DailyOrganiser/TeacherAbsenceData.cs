using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using SelteRia.Model;
using SelteRia.Model.Daily;
using SelteRia.Model.Import;
using SelteRia.Logging;
using SelteRia.Model.Librarian;
using ZenvaFen;
using ZenvaFen.Extensions;
using ZenvaFen.Security;
using ZenvaFen.Security.Errors;
using ImportExport;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Model.CSV.DataFile;

namespace SelteRia.Business.DailyOrganiser
{
	public class TeacherAbsenceData
	{
		public static async Task<int> GetTeacherAbsenceCount(int schoolId, int requestorId)
		{
			await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

			using (var db = new DBData.Primary.TDSContext())
			{
				return await db.DO_TeacherAbsences.CountAsync(a => a.CalendarObject.DOF.School.Id == schoolId && a.RecycledOn == null);
			}
		}

		public static async Task<IEnumerable<TeacherAbsence>> GetTeacherAbsence_List(int schoolId, int requestorId)
		{
			return await GetTeacherAbsence_List(schoolId, true, requestorId);
		}

		public static async Task<IEnumerable<TeacherAbsence>> GetTeacherAbsence_List(int schoolId, bool notRecycled, int requestorId)
		{
			await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

			TeacherAbsence[] result = new TeacherAbsence[0];
			using (var db = new DBData.Primary.TDSContext())
			{
				result = await db.DO_TeacherAbsences.Where(a => a.CalendarObject.DOF.School.Id.Equals(schoolId) && a.RecycledOn.HasValue != notRecycled && !a.Obsolete)
					.Select(a => new TeacherAbsence(a)).ToArrayAsync();
			}
			return result;
		}

		public static async Task<IEnumerable<TeacherAbsence>> GetTeacherAbsence_List(int calendarId, DateTime date, int schoolId, bool notRecycled, int requestorId)
		{
			/// do the security check - could throw an exception
			await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

			TeacherAbsence[] result = new TeacherAbsence[0];
			using (var db = new DBData.Primary.TDSContext())
			{
				result = await db.DO_TeacherAbsences.Where(a => a.CalendarID.Equals(calendarId) && a.RecycledOn.HasValue != notRecycled && a.Date.Equals(date) && !a.Obsolete)
					.Select(a => new TeacherAbsence(a)).ToArrayAsync();
			}
			return result;
		}

		public static async Task<IEnumerable<TeacherAbsence>> GetTeacherAbsence_ListForCalendar(int calendarId, int requestorId)
		{
			return await GetTeacherAbsence_ListForCalendars(new[] { calendarId }, requestorId);
		}

		public static async Task<IEnumerable<TeacherAbsence>> GetTeacherAbsence_ListForCalendars(int[] calendarIds, int requestorId)
		{
			await DataAccessSecurity.CheckCalendarAccess(calendarIds, requestorId);

			using (var db = new DBData.Primary.TDSContext(useTracking: true))
			{
				return await db.DO_TeacherAbsences.Where(a => calendarIds.Contains(a.CalendarID) && !a.Obsolete)
					.Select(a => new TeacherAbsence(a)).ToArrayAsync();
			}
		}

		public static async Task<IEnumerable<TeacherAbsence>> GetTeacherAbsence_ListForTeacher(int teacherId, int requestorId)
		{
			return await GetTeacherAbsence_ListForTeachers(new[] { teacherId }, requestorId);
		}

		public static async Task<IEnumerable<TeacherAbsence>> GetTeacherAbsence_ListForTeachers(int[] teacherIds, int requestorId)
		{
			List<TeacherAbsence> returnItems = new List<TeacherAbsence>();
			using (var db = new DBData.Primary.TDSContext())
			{
				var items = await db.DO_TeacherAbsences.Where(a => teacherIds.Contains(a.TeacherID)).ToArrayAsync();
				if (items.Any())
					await DataAccessSecurity.CheckTeacherAbsenceAccess(items.Select(a => a.Id).ToArray(), requestorId);
				foreach (var item in items)
					returnItems.Add(new TeacherAbsence(item));
			}

			return returnItems;
		}

		public static async Task<IEnumerable<TeacherAbsence>> GetTeacherAbsence_ListForCalendar(int calendarId, DateTime date, int requestorId)
		{
			return await GetTeacherAbsence_ListForCalendars(new[] { calendarId }, date, requestorId);
		}

		public static async Task<IEnumerable<TeacherAbsence>> GetTeacherAbsence_ListForCalendars(int[] calendarIds, DateTime date, int requestorId)
		{
			await DataAccessSecurity.CheckCalendarAccess(calendarIds, requestorId);

			TeacherAbsence[] result = new TeacherAbsence[0];
			using (var db = new DBData.Primary.TDSContext())
			{
				result = await db.DO_TeacherAbsences.Where(a => calendarIds.Contains(a.CalendarID) && a.Date == date && !a.Obsolete)
					.Select(a => new TeacherAbsence(a)).ToArrayAsync();
			}
			return result;
		}

		public static async Task<IEnumerable<TeacherAbsence>> GetTeacherAbsence_ListForCalendar(int calendarId, DateTime startDate, DateTime endDate, int requestorId)
		{
			return await GetTeacherAbsence_ListForCalendars(new[] { calendarId }, startDate, endDate, requestorId);
		}

		public static async Task<IEnumerable<TeacherAbsence>> GetTeacherAbsence_ListForCalendars(int[] calendarIds, DateTime startDate, DateTime endDate, int requestorId)
		{
			await DataAccessSecurity.CheckCalendarAccess(calendarIds, requestorId);

			TeacherAbsence[] result = new TeacherAbsence[0];
			using (var db = new DBData.Primary.TDSContext())
			{
				result = await db.DO_TeacherAbsences.Where(a => calendarIds.Contains(a.CalendarID) && a.Date >= startDate && a.Date <= endDate && !a.Obsolete)
					.Select(a => new TeacherAbsence(a)).ToArrayAsync();
			}
			return result;
		}

		public static async Task<IEnumerable<TeacherAbsence>> GetTeacherAbsence_ListForTeacherAsync(int schoolId, int requestorId, int calendarId, DateTime date, string teacherCode)
		{
			/// do the security check - could throw an exception
			await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

			TeacherAbsence[] result = new TeacherAbsence[0];
			using (var db = new DBData.Primary.TDSContext())
			{
				result = await db.DO_TeacherAbsences.Where(x => x.CalendarID == calendarId && x.Date == date.Date && x.TeacherCode == teacherCode && !x.Obsolete)
					.Select(y => new TeacherAbsence(y)).ToArrayAsync();
			}
			return result;
		}

		public static async Task<TeacherAbsence> GetTeacherAbsence(int itemId, int requestorId)
		{
			// check to see if this user can see the teacher absence passed - could throw an exception for current user
			await DataAccessSecurity.CheckTeacherAbsenceAccess(itemId, requestorId);

			TeacherAbsence item = null;
			using (var db = new DBData.Primary.TDSContext())
			{
				item = await db.DO_TeacherAbsences.Where(a => a.Id == itemId)
					.Select(a => new TeacherAbsence(a)).FirstOrDefaultAsync();
			}
			return item;
		}

		public static TeacherAbsence GetNewTeacherAbsence(string name, int requestorId)
		{
			return new TeacherAbsence(new DBData.Primary.Model.DO_TeacherAbsence()
			{
				Id = 0,
				CalendarID = 0,
				Date = DatesAndTimes.Now,
				TimeframeOrderNo = 0,
				TeacherCode = null,
				TeacherAbsenceReasonID = 0,
				Counted = 0M,
				Load = 0M,
				AllDay = false,
				TimeframeIndexes = 0,
				CreatedOn = DatesAndTimes.Now,
				CreatedBy = requestorId,
				EditedOn = DatesAndTimes.Now,
				EditedBy = requestorId,
				RecycledOn = null,
				RecycledBy = null
			});
		}

		public static async Task<TeacherAbsence> AddTeacherAbsence(TeacherAbsence item, int schoolId, int requestorId)
		{
			var result = await AddTeacherAbsences(new[] { item }, schoolId, null, null, requestorId, true);
			return result.FirstOrDefault();
		}

		public static async Task<IEnumerable<TeacherAbsence>> AddTeacherAbsences(IEnumerable<TeacherAbsence> items, int schoolId, FileType? fileType, int? fileId, int requestorId, bool updateStats = true)
		{
			/// this could throw a security exception - all must belong to same school
			/// the first time will tell it all for this set
			List<TeacherAbsence> result = new List<TeacherAbsence>();
			using (var db = new DBData.Primary.TDSContext(useTracking: true))
			{
				db.Database.SetCommandTimeout(1200);

				#region REMOVE ANY TEACHER ABSENCE NEVER SELECTED FOR A PREVIOUSLY MARKED DAY
				var dates = items.Select(a => a.CalendarID).Distinct();
				var preTASELECTEDAsCounted = await db.DO_TeacherAbsences
					.Where(a => dates.Contains(a.CalendarID) 
						&& a.Counted == 0 && a.AllDay 
						&& a.CalendarActivityTimeframeID == null 
						&& a.CalendarActivityTeacherID == null)
					.Distinct()
					.ToArrayAsync();
				var preCountedTASD = preTASELECTEDAsCounted.Select(p => p.Date).Distinct();
				var timeframeAssignedDates = await db.DO_TeacherTimeframeAssignmentDates
					.Where(a => preCountedTASD.Contains(a.Date) )
					.Distinct()
					.ToArrayAsync();
				timeframeAssignedDates = timeframeAssignedDates
					.Where(a => preTASELECTEDAsCounted.Any(b => b.CalendarID == a.TeacherTimeframeAssignment.CalendarID 
						&& (b.TeacherCode == a.TeacherTimeframeAssignment.TeacherObject.Code 
						|| b.TeacherLesson_DirectReplacementID == a.TeacherTimeframeAssignment.TeacherLesson_ClassRowID))).ToArray();
				foreach(var taad in preTASELECTEDAsCounted)
				{
					var tafs = timeframeAssignedDates.Where(a => a.Date == taad.Date 
						&& a.TeacherTimeframeAssignment.CalendarID == taad.CalendarID 
						&& (a.TeacherTimeframeAssignment.TeacherObject.Code == taad.TeacherCode 
						|| a.TeacherTimeframeAssignment.TeacherLesson_ClassRowID == taad.TeacherLesson_DirectReplacementID)).ToArray();
					if (tafs.Any() && tafs.Select(a => a.TeacherTimeframeAssignment.CalendarTimeframeObject.CalendarTimeframeNo).Contains(taad.TimeframeOrderNo))
						db.DO_TeacherAbsences.Remove(taad);
				}
				#endregion REMOVE ANY TEACHER ABSENCE NEVER SELECTED FOR A PREVIOUSLY MARKED DAY

				#region CIRCUMVENT TRUNCATED DBTIMEFRAMEINDEXES (FOR NOW?)

				/// as a work-around, we need the amount of timeframes per calendar date
				/// so we can bit-match the indexes when we save the teacher absence
				/// 
				/// get all calendar ids for informing
				var allCalendarIds = items.Select(a => a.CalendarID).ToArray();
				var timeframes = await db.DO_CalendarTimeframes.Where(a => allCalendarIds.Contains(a.CalendarID)).Distinct().ToArrayAsync();

				#endregion CIRCUMVENT TRUNCATED DBTIMEFRAMEINDEXES (FOR NOW?)

				#region MAKE LIST OF AUTOMATIC REPLACEMENTS FOR LIBRARIAN ACTIVITIES
				var allLibActivites = new List<(DateTime Date, DBData.Primary.Model.Archive_LessonDigest Lesson)>();
				foreach (var item in items)
				{
					var activites = new List<(DateTime Date, DBData.Primary.Model.Archive_LessonDigest Lesson)>();
					var librarianTeacher = await db.DO_Teachers.Where(t => t.DO_CalendarUpload.CalendarID == item.CalendarID && t.Librarian == true).FirstOrDefaultAsync();
					if (librarianTeacher != null && (librarianTeacher.Code == item.TeacherCode || item.TeacherCode.Contains("Add Tchr")))
					{
						var lib = await Archive_LessonDigest.GetLibrarianActivities(item.CalendarID, item.Date.Date, db);
						foreach (var libActivity in lib)
						{
							activites.Add((item.Date, new DBData.Primary.Model.Archive_LessonDigest()
							{
								TimeframeOrderNo = item.TimeframeOrderNo,
								DefaultDesignator = "LIB",
								Designator = "",
								TeacherCode = "",
								YardDutyArea = "",
								Duration = 8,
								ClassName = "",
								SubjectName = "",
								Size = 32,
								RoomGrouping = "",
								RoomName = "",
								YearLevel = "",
								TeacherPA = 0,
								StudentsPresent = 0,
								ActualSupervision = libActivity.DefaultStaffPerformingSupervisionCount,
								PrepLengthInMinutes = 0,
								StaffPerformingSupervision = "",
								TeacherLoad = 0,
								TeacherRemark = "",
								Counted = 0.3M,
								ExplanatoryNotes = "",
								KLA = "",
								Activity = "",
								OriginalTeacherCode = null,
								Pill = "",
								DefaultCalendarActivityDetailID = libActivity.ID,
								Obsolete = false,
								StudentCount = 0
							}));
						}
					}
					allLibActivites.AddRange(activites);
				}
				#endregion MAKE LIST OF AUTOMATIC REPLACEMENTS FOR LIBRARIAN ACTIVITIES

				if (items.Count() > 0)
				{
					/// the first time will tell it all for this set
					await DataAccessSecurity.CheckTeacherAbsenceAccess(items.Select(p => p.ID).ToArray(), requestorId);

					int? dofId = null;
					foreach (var item in items)
					{
						if (item.ID != 0) throw new InvalidInputException("An existing teacher absence cannot be added, it must be updated");
						if (!item.Date.KindDateOnly()) throw new InvalidInputException("The value for 'date' input can not have a time component");
						if (await db.DO_CalendarTimeframes.Where(a => a.CalendarID.Equals(item.CalendarID) && a.Date.Equals(item.Date) && a.CalendarTimeframeNo == 0).FirstOrDefaultAsync() == null)
						{
							// teacher can have a replacement, having a pa break + 1 leson - 
							if (item.TimeframeOrderNo != 19 && item.TimeframeOrderNo != 13 && item.TimeframeOrderNo != 15)
								throw new BusinessRuleException("Timeframe #" + item.TimeframeOrderNo.ToString() + " on date " + item.Date.ToString() + " of calendar #" + item.CalendarID.ToString() + " not found");
						}

						var data = item.TeacherAbsenceData;
						data.TeacherCode = data.TeacherCode.Trim();

						/// calendarActivityTeacherID - check the teacherCode matches
						if (data.CalendarActivityTeacherID != null)
						{
							var catData = await db.DO_CalendarActivities.Where(a => a.Id == data.CalendarActivityTeacherID).FirstOrDefaultAsync();
							if (catData == null) throw new BusinessRuleException($"Error adding absence: Unknown TeacherCalendarActivity ({data.CalendarActivityTeacherID})");
						}

						if (data.CalendarActivityTimeframeID != null)
						{
							CalendarActivityTimeframe catData = (await CalendarActivityData.GetCalendarActivities(schoolId, requestorId, item.CalendarID, item.Date, false, null))
								.Where(a => a.ID == data.CalendarActivityTimeframeID).FirstOrDefault();
							if (catData == null) throw new BusinessRuleException($"Error adding absence: Missing TimeframeCalendarActivity ({data.CalendarActivityTimeframeID})");
						}

						/// get existing data
						var exist = await db.DO_TeacherAbsences.Where(a => a.Date == item.Date && a.TeacherCode == item.TeacherCode && a.TimeframeOrderNo == item.TimeframeOrderNo).FirstOrDefaultAsync();
						if (exist != null)
							throw new InvalidInputException("The date, code and timeframe order # combination already exists, please use update instead");

						dofId = dofId.HasValue ? dofId : data.Calendar.DOFID;

						/// update timeframes
						var timeframeCount = timeframes.Where(a => a.CalendarID == item.CalendarID && a.Date == item.Date).Count();
						item.TimeframeIndexes = TimeframeIndexCalculator.CalculateTimeframeIndexes(timeframeCount);
						data.TimeframeIndexes = item.TimeframeIndexes;

						data.CreatedOn = DatesAndTimes.Now;
						data.CreatedBy = requestorId;
						data.EditedOn = DatesAndTimes.Now;
						data.EditedBy = requestorId;
						db.DO_TeacherAbsences.Add(data);

						/// add automatic (pa) replacements on each
						var lessons = await TTS_Lesson.GetPAReplacements(item.CalendarID, item.TimeframeOrderNo, item.Date, item.TeacherCode, db);
						/// also get librarian "teaching" records 
						if (allLibActivites.Count > 0)
						{
							var libs = allLibActivites.Where(b => b.Date.Date == item.Date.Date && b.Lesson.TimeframeOrderNo == item.TimeframeOrderNo && b.Lesson.TeacherCode == item.TeacherCode);
							lessons = lessons.Concat(libs.Select(x => x.Lesson).ToArray()).ToArray();
							foreach (var detail in libs)
							{
								var duplicates = result.Where(r => r.Date == item.Date && r.Counted == 0.3M && r.TeacherCode == "").ToList();
								if (duplicates.Any(a => a.TimeframeOrderNo == detail.Lesson.TimeframeOrderNo && a.CalendarID == item.CalendarID
								&& (detail.Lesson.GroupRowID == null || (detail.Lesson.GroupRowID != null && detail.Lesson.GroupRowID == a.GroupRowID))
								&& (detail.Lesson.YardDutyCode == null || (detail.Lesson.YardDutyCode != null && detail.Lesson.YardDutyCode == a.YardDutyAreaCode))))
								{
									continue;
								}

								result.AddRange(lessons.Select(a =>
									new TeacherReplacement(
										schoolId: schoolId,
										fileTypeId: fileType,
										fileId: fileId,
										originalTeacherAbsence: new TeacherAbsence(
											date: item.Date,
											timeframeOrderNo: item.TimeframeOrderNo,
											teacherAbsenceData: new DBData.Primary.Model.DO_TeacherAbsence(),
											schoolId: schoolId,
											requestorId: requestorId),
										teacherAbsenceId: 0,
										lesson: a,
										originalWorking: new TeacherReplacement(),
										isTimeframeAssigned: false,
										requestorId: requestorId))
									.ToArray()
									);
							}
						}
					}

					await db.SaveChangesAsync();

					foreach (var item in result)
						item.RefreshIDs();
				}
			}
			return result;
		}

		public static async Task<TeacherAbsence> UpdateTeacherAbsence(int calendarId, TeacherAbsence item, int requestorId, int schoolId)
		{
			var result = await UpdateTeacherAbsences(calendarId, new[] { item }, null, null, requestorId, schoolId);
			return result.FirstOrDefault();
		}

		public static async Task<IEnumerable<TeacherAbsence>> UpdateTeacherAbsences(int calendarId, IEnumerable<TeacherAbsence> items, FileType? fileType, int? fileId, int requestorId, int schoolId)
		{
			List<TeacherAbsence> result = new List<TeacherAbsence>();
			int? dofId = null;
			if (items.Any())
			{
				await DataAccessSecurity.CheckTeacherAbsenceAccess(items.Select(p => p.ID).ToArray(), requestorId);

				using (var db = new DBData.Primary.TDSContext())
				{
					db.Database.SetCommandTimeout(1200);

					TypedLogChangeSetCollection<TeacherAbsence> logs = new TypedLogChangeSetCollection<TeacherAbsence>();
					foreach (var item in items)
					{
						if (item.ID == 0) 
							throw new InvalidInputException("A new teacher absence cannot be updated, it must be inserted");

						SelteRia.DBData.Primary.Model.DO_TeacherAbsence dItem = db.DO_TeacherAbsences
							.Where(p => p.Id.Equals(item.ID)).First();
						dofId = dofId ?? dItem.Calendar.DOFID;
						TypedLogChangeSet<TeacherAbsence> changeSet = new TypedLogChangeSet<TeacherAbsence>(item.ID, item.Date.ToString(), item.TeacherCode.ToString(), item, FileType.DOF, dofId, schoolId);
						logs.Add(changeSet);
						changeSet.LoggedChange(dItem, item, "CalendarID", "CalendarID");
						changeSet.LoggedChange(dItem, item, "Date");
						changeSet.LoggedChange(dItem, item, "TimeframeOrderNo");
						changeSet.LoggedChange(dItem, item, "TeacherCode");
						changeSet.LoggedChange(dItem, item, "TeacherAbsenceReasonID", "TeacherAbsenceReasonID");
						changeSet.LoggedChange(dItem, item, "Counted");
						changeSet.LoggedChange(dItem, item, "Load");

						dItem.EditedOn = DatesAndTimes.Now;
						dItem.EditedBy = requestorId;
						result.Add(new TeacherAbsence(dItem));
					}
					await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.TeacherAbsence, fileType, fileId, logs, requestorId, db);

					await db.SaveChangesAsync();

					foreach (var item in result)
						item.RefreshIDs();
				}
			}
			return result;
		}


		/// <summary>
		/// Insert teacher absences using the tracking context from a controller - no auto PA - IMPORTABLE version includes logging
		/// </summary>
		/// <param name="items"></param>
		/// <param name="schoolId"></param>
		/// <param name="requestorId"></param>
		/// <returns></returns>
		public static async Task<IEnumerable<TeacherAbsence>> AddTeacherAbsences_V3(IEnumerable<TeacherAbsence> items, int schoolId, int requestorId)
		{
			/// this could throw a security exception - all must belong to same school
			/// the first time will tell it all for this set
			List<TeacherAbsence> result = new List<TeacherAbsence>();
			if (items.Any())
			{
				await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

				using (var db = new DBData.Primary.TDSContext(useTracking: true))
				{
					db.Database.SetCommandTimeout(1200);

					/// this is a new function for new items only - do not allow any that already exist
					if (items.Where(a => a.ID > 0).Any()) throw new InvalidInputException("An existing teacher absence cannot be added, it must be updated");

					foreach (var item in items)
					{
						item.CreatedBy = requestorId;
						item.CreatedOn = DatesAndTimes.Now;
						item.EditedBy = requestorId;
						item.EditedOn = DatesAndTimes.Now;
						var data = item.TeacherAbsenceData;
						db.DO_TeacherAbsences.Add(data);
						result.Add(new TeacherAbsence(data));
					}

					await db.SaveChangesAsync();

					foreach (var item in result)
						item.RefreshIDs();

					var calendarIds = items.Select(a => a.CalendarID).Distinct().ToArray();
					var calendar = await db.DO_Calendars.Where(a => calendarIds.Contains(a.Id)).FirstOrDefaultAsync();
					await Log.MultiLog(Log.Operation.Add, Log.DataType.TeacherAbsence, FileType.DOF, calendar?.DOFID, "ID", null, "{Date}", "TeacherCode", "TimeframeOrderNo", result.ToArray(), requestorId, schoolId, db); 
					await db.SaveChangesAsync();
				}
			}
			return result;
		}

		/// <summary>
		/// Updates teacher absences using the tracking context from a controller - IMPORTABLE version has logging 
		/// </summary>
		/// <param name="items"></param>
		/// <param name="requestorId"></param>
		/// <returns></returns>
		public static async Task<IEnumerable<TeacherAbsence>> UpdateTeacherAbsences_V3(IEnumerable<TeacherAbsence> items, int requestorId)
		{
			/// this could throw a security exception - all must belong to same school
			/// the first time will tell it all for this set
			List<TeacherAbsence> result = new List<TeacherAbsence>();
			if (items.Any())
			{
				await DataAccessSecurity.CheckTeacherAbsenceAccess(items.Select(p => p.ID).ToArray(), requestorId);

				using (var db = new DBData.Primary.TDSContext(useTracking: true))
				{
					db.Database.SetCommandTimeout(1200);

					TypedLogChangeSetCollection<TeacherAbsence> logs = new TypedLogChangeSetCollection<TeacherAbsence>();
					foreach (var item in items)
					{
						if (item.ID == 0) 
							throw new InvalidInputException("A new teacher absence cannot be updated, it must be inserted");

						TypedLogChangeSet<TeacherAbsence> changeSet = new TypedLogChangeSet<TeacherAbsence>(item.ID, item.Date.ToString(), item.TeacherCode.ToString(), item);
						logs.Add(changeSet);
						DBData.Primary.Model.DO_TeacherAbsence dItem = await db.DO_TeacherAbsences.Where(a => a.Id == item.ID).FirstOrDefaultAsync();
						changeSet.LoggedChange(dItem, item, "Date");
						changeSet.LoggedChange(dItem, item, "TimeframeOrderNo");
						changeSet.LoggedChange(dItem, item, "TeacherCode");
						changeSet.LoggedChange(dItem, item, "TeacherAbsenceReasonID", "TeacherAbsenceReasonID");
						changeSet.LoggedChange(dItem, item, "CalendarActivityTeacherID", "CalendarActivityTeacherID");
						changeSet.LoggedChange(dItem, item, "CalendarActivityTimeframeID", "CalendarActivityTimeframeID");
						changeSet.LoggedChange(dItem, item, "Counted");
						changeSet.LoggedChange(dItem, item, "Load");
						dItem.EditedOn = DatesAndTimes.Now;
						dItem.EditedBy = requestorId;

						// all this object has changed, hence the update 
						// - anyway it is part of the search result that we're tracking
						// so calling update is a bit old school but it has no cost in this context where we have tracking on
						result.Add(new TeacherAbsence(dItem));
					}

					int[] calendarIds = items.Select(a => a.CalendarID).Distinct().ToArray();
					var calendar = await db.DO_Calendars.Where(a => calendarIds.Contains(a.Id)).FirstOrDefaultAsync();
					await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.TeacherAbsence, FileType.DOF, calendar?.DOFID, logs, requestorId, db);
					await db.SaveChangesAsync();

					foreach (var item in result)
						item.RefreshIDs();
				}
			}
			return result;
		}

		/// <summary>
		/// Delete a teacher absence - if the calendarID isn't passed, it will take it from the teacher absence pased
		/// It will also inform you if you try to remove an ID that isn't in the current DB
		/// </summary>
		/// <param name="itemId"></param>
		/// <param name="calendarId"></param>
		/// <param name="requestorId"></param>
		/// <returns></returns>
		public static async Task DeleteTeacherAbsence(int itemId, int calendarId, int requestorId)
		{
			await DeleteTeacherAbsences(new[] { itemId }, calendarId, requestorId);
		}

		public static async Task DeleteTeacherAbsences(IEnumerable<int> itemIds, int calendarId, int requestorId, TDSContext db = null)
		{
			await DataAccessSecurity.CheckTeacherAbsenceAccess(itemIds, requestorId);

			if (db == null)
			{
				db = new TDSContext(useTracking: true);
			}
			using (db)
			{
				/// check that all these itemIds exist
				var dbCount = await db.DO_TeacherAbsences.Where(a => itemIds.Contains(a.Id)).CountAsync();
				if (dbCount != itemIds.Count()) throw new InvalidInputException("One or more Id passed is not in the database");

				if (calendarId == 0)
					calendarId = (await db.DO_TeacherAbsences.Where(a => itemIds.Contains(a.Id)).FirstOrDefaultAsync()).CalendarID;

				var calDate = await db.DO_Calendars.Where(a => a.Id == calendarId).Select(a => a.Date).FirstOrDefaultAsync();
				if (calDate == null) throw new DataSecurityException("ERROR - Unable to retrieve date for timeframe during deleting absence");
				var data = await db.DO_TeacherAbsences
					.Where(a => itemIds.Contains(a.Id))
					.ToArrayAsync();
				var absItems = data.Select(a => new TeacherAbsence(a)).ToList();

				List<TeacherReplacement> absReplacements = new List<TeacherReplacement>();
				bool done = false;
				int count = 5;
				while (done == false && count > 0)
				{
					try
					{
						var dataReplacement = await db.DO_TeacherReplacements
							.Where(a => itemIds.Contains(a.TeacherAbsenceID))
							.ToArrayAsync();
						absReplacements.AddRange(dataReplacement.Select(a => new TeacherReplacement(a)));

						if (absReplacements.Any())
							db.DO_TeacherReplacements.RemoveRange(dataReplacement);

						db.DO_TeacherAbsences.RemoveRange(data);
						await db.SaveChangesAsync();

						int[] calendarIds = data.Select(a => a.CalendarID).Distinct().ToArray();
						var calendar = await db.DO_Calendars.Where(a => calendarIds.Contains(a.Id)).FirstOrDefaultAsync();

						if (absReplacements.Any())
							await Log.MultiLog(Log.Operation.Delete, Log.DataType.TeacherReplacement, FileType.DOF, calendar?.DOFID, "ID", "{ReplacementTeacherCode}", "ReplacementTeacherCode", "TimeframeOrderNo", absReplacements.ToArray(), requestorId);
						await Log.MultiLog(Log.Operation.Delete, Log.DataType.TeacherAbsence, FileType.DOF, calendar?.DOFID, "ID", "{Date}", "TeacherCode", "TeacherCode", absItems.ToArray(), requestorId, db);

						await db.SaveChangesAsync();
						done = true;
					}
					catch (DbUpdateConcurrencyException)
					{
						//do nothing - it has been deleted already
					}
					finally
					{
						count--;
					}
				}
			}
		}

		public static async Task DeleteTeacherAbsences_V3(IEnumerable<int> itemIds, int requestorId)
		{
			await DataAccessSecurity.CheckTeacherAbsenceAccess(itemIds, requestorId);

			List<TeacherAbsence> absItems = new List<TeacherAbsence>();
			List<TeacherReplacement> absReplacements = new List<TeacherReplacement>();
			using (var db = new DBData.Primary.TDSContext(useTracking: true))
			{
				var data = await db.DO_TeacherAbsences
					.Where(a => itemIds.Contains(a.Id))
					.ToArrayAsync();
				absItems.AddRange(data.Select(a => new TeacherAbsence(a)));

				bool done = false;
				int count = 5;
				while (!done && count > 0)
				{
					try
					{
						var dataReplacement = await db.DO_TeacherReplacements
							.Where(a => itemIds.Contains(a.TeacherAbsenceID))
							.ToArrayAsync();
						absReplacements.AddRange(dataReplacement.Select(a => new TeacherReplacement(a)));

						if (absReplacements.Any())
							db.DO_TeacherReplacements.RemoveRange(dataReplacement);

						db.DO_TeacherAbsences.RemoveRange(data);
						await db.SaveChangesAsync();

						int[] calendarIds = data.Select(a => a.CalendarID).Distinct().ToArray();
						var calendar = await db.DO_Calendars.Where(a => calendarIds.Contains(a.Id)).FirstOrDefaultAsync();

						if (absReplacements.Any())
							await Log.MultiLog(Log.Operation.Delete, Log.DataType.TeacherReplacement, FileType.DOF, calendar?.DOFID, "ID", "{ReplacementTeacherCode}", "ReplacementTeacherCode", "TimeframeOrderNo", absReplacements.ToArray(), requestorId);
						await Log.MultiLog(Log.Operation.Delete, Log.DataType.TeacherAbsence, FileType.DOF, calendar?.DOFID, "ID", "{Date}", "TeacherCode", "TeacherCode", absItems.ToArray(), requestorId, db);

						await db.SaveChangesAsync();
						done = true;
					}
					catch (DbUpdateConcurrencyException)
					{
						//do nothing - it has been deleted already
					}
					finally
					{
						count--;
					}
				}
			}
		}
	}
}
