using ImportExport;
using ITfoxtec.Identity.Saml2;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using SelteRia.Business.Logging;
using SelteRia.Business.Reference.DoF;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.DBData.Primary.SPs;
using SelteRia.Logging;
using SelteRia.Model.Daily;
using SelteRia.Model.ReferenceData;
using SelteRia.PerformanceLogs;
using ZenvaFen;
using ZenvaFen.Security;
using ZenvaFen.Security.Errors;

namespace SelteRia.Business.DailyOrganiser
{
	public class RoomAvailabilityReplacementData
	{
		public static async Task<int> GetRoomReplacementCount(int schoolId, int requestorId)
		{
			await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
			using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
			{
				return (await db.DO_RoomReplacements.CountAsync(x => x.RoomAvailability.Calendar.SchoolID == schoolId && !x.RoomAvailability.Calendar.Recycled && !x.RoomAvailability.Recycled &&
					x.RecycledOn == null && x.RoomAvailability.RecycledOn == null));

			}
		}

		public static async Task<IEnumerable<RoomReplacement>> GetRoomReplacement_List(int schoolId, int requestorId)
		{
			await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
			using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
			{
				return await db.DO_RoomReplacements.Where(x => x.RoomAvailability.Calendar.SchoolID == schoolId && !x.RoomAvailability.Calendar.Recycled && !x.RoomAvailability.Recycled &&
					x.RecycledOn == null && x.RoomAvailability.RecycledOn == null && x.RoomAvailability.CancelledOn == null)
					.Select(x => new RoomReplacement(x)).ToArrayAsync();
			}
		}
		public static async Task<IEnumerable<RoomReplacement>> GetRoomReplacement_List(int schoolId, bool notRecycled, int requestorId)
		{
			await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
			using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
			{
				if (notRecycled)
				{
					return await db.DO_RoomReplacements.Where(x => x.RoomAvailability.Calendar.SchoolID == schoolId && 
															!x.RoomAvailability.Calendar.Recycled && 
															!x.RoomAvailability.Recycled &&
															x.RecycledOn == null && 
															x.RoomAvailability.RecycledOn == null && 
															x.RoomAvailability.CancelledOn == null)
															.Select(x => new RoomReplacement(x)).ToArrayAsync();
				}
				else
				{
					return await db.DO_RoomReplacements.Where(x => x.RoomAvailability.Calendar.SchoolID == schoolId)
															.Select(x => new RoomReplacement(x)).ToArrayAsync();
				}

			}
		}

		public static async Task<IEnumerable<RoomReplacement>> GetRoomReplacement_ListForCalendar(int calendarId, int requestorId)
		{
			return await GetRoomReplacement_ListForCalendars(new int[] { calendarId }, requestorId);
		}

		public static async Task<IEnumerable<RoomReplacement>> GetRoomReplacement_ListForCalendars(int[] calendarIds, int requestorId)
		{
			await DataAccessSecurity.CheckCalendarListAccess(calendarIds, requestorId);
			using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
			{
				return await db.DO_RoomReplacements.Where(x => calendarIds.Contains(x.RoomAvailability.CalendarID) &&
				!x.RoomAvailability.Calendar.Recycled && !x.RoomAvailability.Recycled &&
					x.RecycledOn == null && x.RoomAvailability.RecycledOn == null && x.RoomAvailability.CancelledOn == null)
					.Select(x => new RoomReplacement(x)).ToArrayAsync();
			}
		}

		public static async Task<IEnumerable<RoomReplacement>> GetRoomReplacement_ListForCalendar(int calendarId, DateTime selectDate, int requestorId)
		{
			return await GetRoomReplacement_ListForCalendars(new int[] { calendarId }, selectDate, requestorId);
		}

		public static async Task<IEnumerable<RoomReplacement>> GetRoomReplacement_ListForCalendars(int[] calendarIds, DateTime selectDate, int requestorId)
		{
			await DataAccessSecurity.CheckCalendarListAccess(calendarIds, requestorId);
			using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
			{
				return await db.DO_RoomReplacements.Where(x => calendarIds.Contains(x.RoomAvailability.CalendarID) && x.RoomAvailability.Date == selectDate.Date &&
				!x.RoomAvailability.Calendar.Recycled && !x.RoomAvailability.Recycled &&
					x.RecycledOn == null && x.RoomAvailability.RecycledOn == null && x.RoomAvailability.CancelledOn == null)
					.Select(x => new RoomReplacement(x)).ToArrayAsync();
			}
		}

		public static async Task<IEnumerable<RoomReplacement>> GetRoomReplacement_ListForCalendar(int calendarId, DateTime startDate, DateTime endDate, int requestorId)
		{
			return await GetRoomReplacement_ListForCalendars(new int[] { calendarId }, startDate, endDate, requestorId);
		}

		public static async Task<IEnumerable<RoomReplacement>> GetRoomReplacement_ListForCalendars(int[] calendarIds, DateTime startDate, DateTime endDate, int requestorId)
		{
			await DataAccessSecurity.CheckCalendarListAccess(calendarIds, requestorId);
			using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
			{
				return await db.DO_RoomReplacements.Where(x => calendarIds.Contains(x.RoomAvailability.CalendarID) && startDate.Date <= x.RoomAvailability.Date && x.RoomAvailability.Date <= endDate.Date &&
				!x.RoomAvailability.Calendar.Recycled && !x.RoomAvailability.Recycled &&
					x.RecycledOn == null && x.RoomAvailability.RecycledOn == null && x.RoomAvailability.CancelledOn == null)
					.Select(x => new RoomReplacement(x)).ToArrayAsync();
			}
		}

		public static async Task<IEnumerable<RoomReplacement>> GetRoomReplacement_ListForRoom(int schoolId, int requestorId, int calendarId, DateTime date, string roomCode)
		{
			await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
			using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
			{
				return await db.DO_RoomReplacements.Where(x => x.RoomAvailability.CalendarID == calendarId && x.RoomAvailability.Date == date.Date &&
					x.ReplacementRoomCode == roomCode)
					.Select(y => new RoomReplacement(y)).ToArrayAsync();
			}
		}

		public static async Task<RoomReplacement> GetRoomReplacement(int itemId, int requestorId)
		{
			await DataAccessSecurity.CheckRoomReplacementAccess(itemId, requestorId);
			using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
			{
				return await db.DO_RoomReplacements.Where(a => a.Id.Equals(itemId)).Select(a => new RoomReplacement(a)).FirstOrDefaultAsync();
			}
		}

		public static RoomReplacement GetNewRoomReplacement(string name, int requestorId)
		{
			return new RoomReplacement(new DO_RoomReplacement()
			{
				Id = 0,
				RoomAvailabilityID = 0,
				DuplicateRoomReplacementID = null,
				GroupRowID = null,
				ReplacementRoomCode = null,
				NotRequired = false,
				Notes = null,
				CreatedOn = DatesAndTimes.Now,
				CreatedBy = requestorId,
				EditedOn = DatesAndTimes.Now,
				EditedBy = requestorId,
				RecycledOn = null,
				RecycledBy = null

			});
		}

		public static async Task<RoomReplacement> AddRoomReplacement(RoomReplacement item, int schoolId, int requestorId)
		{
			return (await AddRoomReplacements(new RoomReplacement[] { item }, schoolId, null, null, requestorId)).FirstOrDefault();
		}

		public static async Task<IEnumerable<RoomReplacement>> AddRoomReplacements(IEnumerable<RoomReplacement> items, int schoolId, FileType? fileType, int? fileId, int requestorId)
		{
			await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
			List<RoomReplacement> result = new List<RoomReplacement>();
			if (items.Any())
			{
				using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
				{
					foreach (RoomReplacement item in items)
					{
						DO_RoomReplacement temp = item.RoomReplacementData;
						db.DO_RoomReplacements.Add(temp);
						result.Add(new RoomReplacement(temp));
						foreach (RoomReplacement dupe in item.Duplicates)
						{
							DO_RoomReplacement demp = dupe.RoomReplacementData;
							demp.InverseDuplicateRoomReplacement.Add(temp);
							db.DO_RoomReplacements.Add(temp);
						}
					}
					try
					{
						await db.SaveChangesAsync();
					}
					catch (DbUpdateConcurrencyException)
					{
					}
					foreach (RoomReplacement item in result)
					{
						item.RefreshIDs();
					}

				}
			}
			return result;
		}

		public static async Task<IEnumerable<RoomReplacement>> AddRoomReplacements_V3(IEnumerable<RoomReplacement> items, int schoolId, FileType? fileType, int? fileId, int requestorId)
		{
			await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
			List<RoomReplacement> result = new List<RoomReplacement>();
			if (items.Any())
			{
				using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
				{
					foreach (RoomReplacement item in items)
					{
						DO_RoomReplacement temp = item.RoomReplacementData;
						temp.CreatedBy = requestorId;
						temp.CreatedOn = DatesAndTimes.Now;
						temp.EditedBy = requestorId;
						temp.EditedOn = DatesAndTimes.Now;
						db.DO_RoomReplacements.Add(temp);
						result.Add(new RoomReplacement(temp));
						if (item.Duplicates != null)
						{
							foreach (RoomReplacement dupe in item.Duplicates)
							{
								DO_RoomReplacement demp = dupe.RoomReplacementData;
								demp.InverseDuplicateRoomReplacement.Add(temp);
								db.DO_RoomReplacements.Add(temp);
							}
						}
					}
					try
					{
						await db.SaveChangesAsync();
						foreach (RoomReplacement item in result)
							item.RefreshIDs();
					}
					catch (DbUpdateConcurrencyException)
					{
					}
				}
			}
			return result;
		}

		public static async Task<RoomReplacement> UpdateRoomReplacement(int calendarId, RoomReplacement item, int requestorId)
		{
			return (await UpdateRoomReplacements(calendarId, new RoomReplacement[] { item }, null, null, requestorId)).FirstOrDefault();
		}

		public static async Task<IEnumerable<RoomReplacement>> UpdateRoomReplacements(int calendarId, IEnumerable<RoomReplacement> items, FileType? fileType, int? fileId, int requestorId, bool updateStats = true, bool isEditAllRoom = false)
		{
			await DataAccessSecurity.CheckRoomReplacementAccess(items.Select(p => p.ID).ToArray(), requestorId);
			List<RoomReplacement> result = new List<RoomReplacement>();
			if (items.Any())
			{
				int? dofId = null;
				int? schoolId = null;
				DO_Calendar calendar = null;

				Dictionary<int, List<DateTime>> calendarIds = new Dictionary<int, List<DateTime>>();
				using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
				{
					TypedLogChangeSetCollection<RoomReplacement> logs = new TypedLogChangeSetCollection<RoomReplacement>();
					foreach (RoomReplacement item in items)
					{
						if (item.ID == 0)
							throw new InvalidInputException("A new room availability replacement cannot be updated, it must be inserted");
						calendar = calendar ?? await db.DO_Calendars.FirstOrDefaultAsync(a => a.Id == item.CalendarID);
						dofId = calendar?.DOFID;
						schoolId = calendar?.SchoolID;
						DO_RoomReplacement dItem = await db.DO_RoomReplacements.FirstAsync(a => a.Id == item.ID);
						if (!dofId.HasValue)
						{
							dofId = dItem.RoomAvailability.Calendar.DOFID;
							schoolId = dItem.RoomAvailability.Calendar.SchoolID;
						}

						TypedLogChangeSet<RoomReplacement> changeSet = new TypedLogChangeSet
							<RoomReplacement>(item.ID, item.ID.ToString(), item.ID.ToString(), item, FileType.DOF, dofId, schoolId);

						logs.Add(changeSet);

						if (!calendarIds.ContainsKey(dItem.RoomAvailability.CalendarID.Value))
							calendarIds.Add(dItem.RoomAvailability.CalendarID.Value, new List<DateTime>());
						if (!calendarIds[dItem.RoomAvailability.CalendarID.Value].Contains(dItem.RoomAvailability.Date))
							calendarIds[dItem.RoomAvailability.CalendarID.Value].Add(dItem.RoomAvailability.Date);


						changeSet.LoggedChange(dItem, item, "RoomAvailabilityID", "RoomAvailabilityID");
						changeSet.LoggedChange(dItem, item, "DuplicateRoomReplacementID", "DuplicateRoomReplacementID");
						changeSet.LoggedChange(dItem, item, "GroupRowID");
						changeSet.LoggedChange(dItem, item, "ReplacementRoomCode");
						changeSet.LoggedChange(dItem, item, "NotRequired");
						changeSet.LoggedChange(dItem, item, "Notes");
						dItem.EditedOn = DatesAndTimes.Now;
						dItem.EditedBy = requestorId;
						result.Add(new RoomReplacement(dItem));
						if (item.Duplicates != null && item.Duplicates.Any())
						{
							if (item.ReplacementRoomCode.Length > 0)
							{
								List<RoomReplacement> duplicates = (await AddRoomReplacements_V3(item.Duplicates, schoolId.Value, null, null, requestorId)).ToList();
								duplicates.ForEach(a => { if (!result.Any(x => x.ID == a.ID)) result.Add(a); });

							}
							else
								await DeleteRoomReplacements_V3(item.Duplicates.Select(x => x.ID).ToArray(), requestorId);
						}
					}
					await Log.LogTypedChangeSet<RoomReplacement>(Log.Operation.Edit, Log.DataType.RoomReplacement, fileType, fileId, logs, requestorId, schoolId, db);
					await db.SaveChangesAsync();

					// Refresh so that the IDs of newly inserted items are up to date
					foreach (RoomReplacement item in result)
						item.RefreshIDs();
				}
			}
			return result;
		}

		public static async Task<IEnumerable<RoomReplacement>> UpdateRoomReplacements_V3(IEnumerable<RoomReplacement> items, FileType? fileType, int? fileId, int requestorId, bool updateStats = true)
		{
			await DataAccessSecurity.CheckRoomReplacementAccess(items.Select(p => p.ID).ToArray(), requestorId);
			List<RoomReplacement> result = new List<RoomReplacement>();
			if (items.Any())
			{
				int? dofId = null;
				int? schoolId = null;
				using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
				{
					Dictionary<int, List<DateTime>> calendarIds = new Dictionary<int, List<DateTime>>();

					TypedLogChangeSetCollection<RoomReplacement> logs = new TypedLogChangeSetCollection<RoomReplacement>();
					foreach (RoomReplacement item in items)
					{
						if (item.ID == 0)
							throw new InvalidInputException("A new room availability replacement cannot be updated, it must be inserted");

						DO_Calendar calendar = await db.DO_Calendars.FirstOrDefaultAsync(a => a.Id == item.CalendarID);
						dofId = calendar?.DOFID;
						schoolId = calendar?.SchoolID;
						DO_RoomReplacement dItem = await db.DO_RoomReplacements.FirstAsync(a => a.Id == item.ID);
						if (!dofId.HasValue)
						{
							dofId = dItem.RoomAvailability.Calendar.DOFID;
							schoolId = dItem.RoomAvailability.Calendar.SchoolID;
						}

						TypedLogChangeSet<RoomReplacement> changeSet = new TypedLogChangeSet
							<RoomReplacement>(item.ID, item.ID.ToString(), item.ID.ToString(), item, FileType.DOF, dofId, schoolId);

						logs.Add(changeSet);

						if (!calendarIds.ContainsKey(dItem.RoomAvailability.CalendarID.Value))
							calendarIds.Add(dItem.RoomAvailability.CalendarID.Value, new List<DateTime>());
						if (!calendarIds[dItem.RoomAvailability.CalendarID.Value].Contains(dItem.RoomAvailability.Date))
							calendarIds[dItem.RoomAvailability.CalendarID.Value].Add(dItem.RoomAvailability.Date);


						changeSet.LoggedChange(dItem, item, "RoomAvailabilityID", "RoomAvailabilityID");
						changeSet.LoggedChange(dItem, item, "DuplicateRoomReplacementID", "DuplicateRoomReplacementID");
						changeSet.LoggedChange(dItem, item, "GroupRowID");
						changeSet.LoggedChange(dItem, item, "ReplacementRoomCode");
						changeSet.LoggedChange(dItem, item, "NotRequired");
						changeSet.LoggedChange(dItem, item, "Notes");
						dItem.EditedOn = DatesAndTimes.Now;
						dItem.EditedBy = requestorId;
						result.Add(new RoomReplacement(dItem));
						if (item.Duplicates != null && item.Duplicates.Any())
						{
							if (item.ReplacementRoomCode.Length > 0)
							{
								List<RoomReplacement> duplicates = (await AddRoomReplacements_V3(item.Duplicates, schoolId.Value, null, null, requestorId)).ToList();
								duplicates.ForEach(a => { if (!result.Any(x => x.ID == a.ID)) result.Add(a); });
							}
							else
							await DeleteRoomReplacements_V3(
								item.Duplicates.Select(x => x.ID).ToArray(),requestorId,null);
						}
					}
					await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.RoomReplacement, fileType, fileId, logs, requestorId, schoolId, db);
					await db.SaveChangesAsync();

					// Refresh so that the IDs of newly inserted items are up to date
					foreach (RoomReplacement item in result) item.RefreshIDs();
				}
			}
			return result;
		}


		public static async Task AssignReplacementRoom(int calendarId, DateTime date, int repId, string roomCode, bool allInComp, int requestorId)
		{
			await DataAccessSecurity.CheckRoomReplacementAccess(new int[] { repId }, requestorId);
			using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
			{
				IEnumerable<KeyValuePair<DO_RoomAvailability, DO_RoomReplacement>> updates = await db.DO_RoomReplacements
					.Where(x => x.Id == repId)
					.Select(x => new KeyValuePair<DO_RoomAvailability, DO_RoomReplacement>(x.RoomAvailability, x)).ToArrayAsync();
				foreach (KeyValuePair<DO_RoomAvailability, DO_RoomReplacement> update in updates)
				{
					string useRoomCode = roomCode;
					TypedLogChangeSet<RoomReplacement> logSet = new TypedLogChangeSet<RoomReplacement>(update.Value.Id, update.Key.Calendar.ImportDOFID, update.Key.Calendar.ImportDOFID, new RoomReplacement(update.Value), FileType.DOF, update.Key.Calendar.DOFID, update.Key.Calendar.SchoolID);
					logSet.LoggedChange(update.Key, "ReplacementRoomCode", useRoomCode);

					update.Value.ReplacementRoomCode = useRoomCode;
					update.Value.EditedBy = requestorId;
					update.Value.EditedOn = DatesAndTimes.Now;
					await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.RoomReplacement, FileType.DOF, update.Key.Calendar.DOFID, logSet, requestorId, update.Key.Calendar.SchoolID, db);

					await db.SaveChangesAsync();
					Archive_LessonDigest[] lessons = await db.Archive_LessonDigests.Where(x => x.DoFRoomReplacementID == update.Value.Id).ToArrayAsync();
					foreach (Archive_LessonDigest digest in lessons)
					{
						digest.RoomCodes = useRoomCode;
						digest.EditedBy = requestorId;
					}
					await db.SaveChangesAsync();
				}
			}
		}

		private static async Task RemoveDuplicateReplacement(DO_RoomReplacement replacement, IEnumerable<string> roomCodes, TDSContext db)
		{
			List<DO_RoomReplacement> duplicates = await db.DO_RoomReplacements.Where(a => a.DuplicateRoomReplacementID == replacement.Id).ToListAsync();
			List<string> codes = roomCodes.ToList();
			foreach (DO_RoomReplacement duplicate in duplicates)
			{
				await RemoveDuplicateReplacement(duplicate, codes, db);
				if (duplicate.ReplacementRoomCode?.Length > 0 && !codes.Contains(duplicate.ReplacementRoomCode))
					codes.Add(duplicate.ReplacementRoomCode);
				db.DO_RoomReplacements.Remove(duplicate);
			}
		}

		public static async Task<string> AssignNote(int calendarId, DateTime date, int replacementId, string note, int requestorId)
		{
			await DataAccessSecurity.CheckRoomReplacementAccess(replacementId, requestorId);
			using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
			{
				DO_RoomReplacement replacement = db.DO_RoomReplacements.First(a => a.Id == replacementId);
				int schoolId = replacement.RoomAvailability.Calendar.SchoolID;

				TypedLogChangeSet<RoomReplacement> logset = new TypedLogChangeSet<RoomReplacement>(replacement.Id, replacement.Id.ToString(), replacement.Id.ToString(), new RoomReplacement(replacement), FileType.DOF, replacement.RoomAvailability.Calendar.DOFID, schoolId);
				logset.LoggedChange(replacement, "Notes", note);

				replacement.Notes = string.IsNullOrWhiteSpace(note) ? null : note;
				replacement.EditedBy = requestorId;
				replacement.EditedOn = DatesAndTimes.Now;
				await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.RoomReplacement, FileType.DOF, replacement.RoomAvailability.Calendar.DOFID, logset, requestorId, schoolId, db);
				await db.SaveChangesAsync();
				return string.IsNullOrWhiteSpace(note) ? null : Encoding.UTF8.GetString(Encoding.ASCII.GetBytes(note));
			}
		}

		public static async Task DeleteReplacementRoom(int calendarId, DateTime date, int repId, bool allInComp, int requestorId)
		{
			await DataAccessSecurity.CheckRoomReplacementAccess(new int[] { repId }, requestorId);
			await AssignReplacementRoom(calendarId, date, repId, null, allInComp, requestorId);
		}

		public static async Task DeleteRoomReplacement(int itemId, int requestorId)
		{
			await DeleteRoomReplacements(new int[] { itemId }, requestorId);
		}

		public static async Task DeleteRoomReplacements(IEnumerable<int> itemIds, int requestorId)
		{
			await DataAccessSecurity.CheckRoomReplacementAccess(itemIds.ToArray(), requestorId);
			using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
			{
				DO_RoomReplacement[] del = await db.DO_RoomReplacements.Where(a => itemIds.Contains(a.Id)).ToArrayAsync();
				int? dofId = null;
				int? schoolId = null;
				foreach (DO_RoomReplacement item in del)
				{
					if (!dofId.HasValue)
					{
						dofId = item.RoomAvailability.Calendar.DOFID;
						schoolId = item.RoomAvailability.Calendar.SchoolID;
					}
					RoomReplacement log = new RoomReplacement(item)
					{ EditedOn = DatesAndTimes.Now, EditedBy = requestorId };
					await POILogData.AddPOILog(dofId, schoolId, "FlagReplacementRoomDoesNotExistPD",
						$"Flag Replacement Room Permanently Does Not Exist id {item.Id} permanently deleted and will no longer be visible on the webtool.", "", po => log.LogPreviousStateToPOILog(po), requestorId);
					
					db.DO_RoomReplacements.Remove(item);

				}

				await db.SaveChangesAsync();
			}


		}
		public static async Task DeleteRoomReplacements_V3(IEnumerable<int> itemIds, int requestorId, TDSContext db = null)
		{
			await DataAccessSecurity.CheckRoomReplacementAccess(itemIds.ToArray(), requestorId);
			db = db ?? new TDSContext(TDSContext.ConnectionType.Primary);
			{
				DO_RoomReplacement[] del = await db.DO_RoomReplacements.Where(a => itemIds.Contains(a.Id)).ToArrayAsync();
				int? dofId = null;
				int? schoolId = null;
				foreach (DO_RoomReplacement item in del)
				{
					if (!dofId.HasValue)
					{
						dofId = item.RoomAvailability.Calendar.DOFID;
						schoolId = item.RoomAvailability.Calendar.SchoolID;
					}
					RoomReplacement log = new RoomReplacement(item)
					{ EditedOn = DatesAndTimes.Now, EditedBy = requestorId };
					await POILogData.AddPOILog(dofId, schoolId, "FlagReplacementRoomDoesNotExistPD",
						$"Flag Replacement Room Permanently Does Not Exist id {item.Id} permanently deleted and will no longer be visible on the webtool.", "", po => log.LogPreviousStateToPOILog(po), requestorId,db);

					db.DO_RoomReplacements.Remove(item);

				}

				await db.SaveChangesAsync();
			}
		}

	}
}
