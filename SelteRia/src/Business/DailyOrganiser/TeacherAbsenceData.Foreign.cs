/*
 * Adds a batch of new teacher absences for one school and returns the automatic replacements
 * created for them. It first drops earlier all-day absences on the same calendars that a timeframe
 * assignment already covers, and preloads calendar timeframes and librarian activities. Then it
 * checks access, validates each item and stages it with timeframe indexes and audit stamps.
 * Replacements come from PA lessons plus the librarian entries. All removals and additions are
 * written by the single SaveChangesAsync at the end, which runs only when the batch is not empty.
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
		/// Throws InvalidInputException, BusinessRuleException or a security error before anything
		/// is saved. An empty batch returns an empty list without any checks. The returned entries
		/// are the generated replacements, not the added absences.
		/// </summary>
		public static async Task<IEnumerable<TeacherAbsence>> AddTeacherAbsences(IEnumerable<TeacherAbsence> items, int schoolId, FileType? fileType, int? fileId, int requestorId, bool updateStats = true)
		{
			/// this could throw a security exception - all must belong to same school
			/// the first time will tell it all for this set
			List<TeacherAbsence> result = new List<TeacherAbsence>();
			using (var db = new DBData.Primary.TDSContext())
			{
				// EF Core reads this timeout in seconds, so commands here may run up to twenty
				// minutes.
				db.Database.SetCommandTimeout(1200);

				#region REMOVE ANY TEACHER ABSENCE NEVER SELECTED FOR A PREVIOUSLY MARKED DAY
				// Despite its name, dates holds the distinct calendar IDs of the batch.
				var dates = items.Select(a => a.CalendarID).Distinct();
				// Candidates are all-day absences with Counted 0 that are tied to neither a
				// timeframe activity nor a teacher activity.
				var preTASELECTEDAsCounted = await db.DO_TeacherAbsences
					.Where(a => dates.Contains(a.CalendarID) 
						&& a.Counted == 0 && a.AllDay 
						&& a.CalendarActivityTimeframeID == null 
						&& a.CalendarActivityTeacherID == null)
					.Distinct()
					.ToArrayAsync();
				var preCountedTASD = preTASELECTEDAsCounted.Select(p => p.Date).Distinct();
				// The database filter uses only the date. Calendar and teacher are matched in
				// memory on the next line.
				var timeframeAssignedDates = await db.DO_TeacherTimeframeAssignmentDates
					.Where(a => preCountedTASD.Contains(a.Date) )
					.Distinct()
					.ToArrayAsync();
				// An assignment matches when its calendar agrees with an absence and either its
				// teacher code or its class row equals the absence's teacher code or
				// direct-replacement ID.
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
					// An absence is removed only when a matching assignment exists on its exact
					// date whose timeframe number equals its TimeframeOrderNo. For example, order
					// 4 against assigned numbers {2, 4} is removed. The removal is tracked and
					// saved at the end.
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
				// Loaded once here so each item's timeframe count further down needs no extra
				// query.
				var timeframes = await db.DO_CalendarTimeframes.Where(a => allCalendarIds.Contains(a.CalendarID)).Distinct().ToArrayAsync();

				#endregion CIRCUMVENT TRUNCATED DBTIMEFRAMEINDEXES (FOR NOW?)

				#region MAKE LIST OF AUTOMATIC REPLACEMENTS FOR LIBRARIAN ACTIVITIES
				var allLibActivites = new List<(DateTime Date, DBData.Primary.Model.Archive_LessonDigest Lesson)>();
				foreach (var item in items)
				{
					var activites = new List<(DateTime Date, DBData.Primary.Model.Archive_LessonDigest Lesson)>();
					// The librarian is looked up per item, so a batch spanning several calendars
					// checks each calendar's own librarian.
					var librarianTeacher = await db.DO_Teachers.Where(t => t.DO_CalendarUpload.CalendarID == item.CalendarID && t.Librarian == true).FirstOrDefaultAsync();
					// Items whose teacher code contains "Add Tchr" get librarian entries as well
					// as the librarian's own items.
					if (librarianTeacher != null && (librarianTeacher.Code == item.TeacherCode || item.TeacherCode.Contains("Add Tchr")))
					{
						var lib = await Archive_LessonDigest.GetLibrarianActivities(item.CalendarID, item.Date.Date, db);
						foreach (var libActivity in lib)
						{
							// Each entry has Counted 0.3 and an empty TeacherCode. The duplicate
							// check further down recognises existing entries by these two values.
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

				// Both access checks cover the whole batch before any item is validated.
				if (items.Count() > 0)
				{
					/// the first time will tell it all for this set
					await DataAccessSecurity.CheckUserHasAccessTeacherAbsencesAsync(items.Select(p => p.ID).ToArray(), requestorId);
					await DataAccessSecurity.CheckCalendarAccess(items.Select(p => p.CalendarID).Distinct().ToArray(), requestorId);

					int? dofId = null;
					foreach (var item in items)
					{
						// Only new rows may be added. Existing ones go through update.
						if (item.ID != 0) throw new InvalidInputException("An existing teacher absence cannot be added, it must be updated");
						if (!item.Date.KindDateOnly()) throw new InvalidInputException("The value for 'date' input can not have a time component");
						// Requires a timeframe numbered 0 on the item's date in its calendar.
						// Items with TimeframeOrderNo 13, 15 or 19 are exempt from this check.
						if (await db.DO_CalendarTimeframes.Where(a => a.CalendarID.Equals(item.CalendarID) && a.Date.Equals(item.Date) && a.CalendarTimeframeNo == 0).FirstOrDefaultAsync() == null)
						{
							// teacher can have a replacement, having a pa break + 1 leson - 
							if (item.TimeframeOrderNo != 19 && item.TimeframeOrderNo != 13 && item.TimeframeOrderNo != 15)
								throw new BusinessRuleException("Timeframe #" + item.TimeframeOrderNo.ToString() + " on date " + item.Date.ToString() + " of calendar #" + item.CalendarID.ToString() + " not found");
						}

						var data = item.TeacherAbsenceData;
						// Only the stored row's code is trimmed. The duplicate lookup below still
						// compares item.TeacherCode.
						data.TeacherCode = data.TeacherCode.Trim();

						/// calendarActivityTeacherID - check the teacherCode matches
						if (data.CalendarActivityTeacherID != null)
						{
							var catData = await db.DO_CalendarActivities.Where(a => a.Id == data.CalendarActivityTeacherID).FirstOrDefaultAsync();
							if (catData == null) throw new BusinessRuleException($"Error adding absence: Unknown TeacherCalendarActivity ({data.CalendarActivityTeacherID})");
						}

						if (data.CalendarActivityTimeframeID != null)
						{
							// Loads all of the calendar's activities for that date and succeeds if
							// any has the given ID.
							CalendarActivityTimeframe catData = (await CalendarActivityData.GetCalendarActivities(schoolId, requestorId, item.CalendarID, item.Date, false, null))
								.Where(a => a.ID == data.CalendarActivityTimeframeID).FirstOrDefault();
							if (catData == null) throw new BusinessRuleException($"Error adding absence: Missing TimeframeCalendarActivity ({data.CalendarActivityTimeframeID})");
						}

						/// get existing data
						var exist = await db.DO_TeacherAbsences.Where(a => a.Date == item.Date && a.TeacherCode == item.TeacherCode && a.TimeframeOrderNo == item.TimeframeOrderNo).FirstOrDefaultAsync();
						// The uniqueness test covers date, teacher code and order number only, not
						// the calendar. It sees saved rows only, not rows staged earlier in this
						// batch.
						if (exist != null)
							throw new InvalidInputException("The date, code and timeframe order # combination already exists, please use update instead");

						dofId = dofId.HasValue ? dofId : data.Calendar.DOFID;

						/// update timeframes
						var timeframeCount = timeframes.Where(a => a.CalendarID == item.CalendarID && a.Date == item.Date).Count();
						// The count comes from the preloaded timeframes for this calendar and
						// date. It is 0 when none exist.
						item.TimeframeIndexes = TimeframeIndexCalculator.CalculateTimeframeIndexes(timeframeCount);
						data.TimeframeIndexes = item.TimeframeIndexes;

						data.CreatedOn = DatesAndTimes.Now;
						data.CreatedBy = requestorId;
						data.EditedOn = DatesAndTimes.Now;
						data.EditedBy = requestorId;
						// Staged only. The insert happens at SaveChangesAsync.
						db.DO_TeacherAbsences.Add(data);

						/// add automatic (pa) replacements on each
						var lessons = await TTS_Lesson.GetPAReplacements(item.CalendarID, item.TimeframeOrderNo, item.Date, item.TeacherCode, db);
						/// also get librarian "teaching" records 
						if (allLibActivites.Count > 0)
						{
							// Keeps librarian entries with the same date, timeframe order and
							// teacher code as the item. The date parts are compared so any time
							// component is ignored.
							var libs = allLibActivites.Where(b => b.Date.Date == item.Date.Date && b.Lesson.TimeframeOrderNo == item.TimeframeOrderNo && b.Lesson.TeacherCode == item.TeacherCode);
							lessons = lessons.Concat(libs.Select(x => x.Lesson).ToArray()).ToArray();
							foreach (var detail in libs)
							{
								// Earlier results are recognised as librarian entries by Counted
								// 0.3 and an empty teacher code.
								var duplicates = result.Where(r => r.Date == item.Date && r.Counted == 0.3M && r.TeacherCode == "").ToList();
								// A null group row or yard duty code on the entry acts as a
								// wildcard. A set value must equal the existing entry's value.
								if (duplicates.Any(a => a.TimeframeOrderNo == detail.Lesson.TimeframeOrderNo && a.CalendarID == item.CalendarID
								&& (detail.Lesson.GroupRowID == null || (detail.Lesson.GroupRowID != null && detail.Lesson.GroupRowID == a.GroupRowID))
								&& (detail.Lesson.YardDutyCode == null || (detail.Lesson.YardDutyCode != null && detail.Lesson.YardDutyCode == a.YardDutyAreaCode))))
								{
									continue;
								}

								// Replacements reach the result only here: once per librarian
								// entry not skipped, each time for every lesson including the PA
								// ones.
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

					// One save commits the earlier removals together with every staged absence.
					await db.SaveChangesAsync();

					// Each returned item gets RefreshIDs only after the save has run.
					foreach (var item in result)
						item.RefreshIDs();
				}
			}
			return result;
		}
	}
}
