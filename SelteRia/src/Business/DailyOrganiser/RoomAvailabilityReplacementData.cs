/*
 * Updates existing room replacements and sets replacement room codes, logging each change set
 * through the same primary database context that saves the entity edits. UpdateRoomReplacements
 * checks update access for every item ID and loads each stored row and its calendar details. It
 * logs the listed fields, stamps the editor, and inserts or deletes attached duplicates depending
 * on the item's room code, then saves once at the end. AssignReplacementRoom checks access for one
 * replacement, logs the code change, sets it and saves.
 */
using static SelteRia.Business.ImportExport;
using ITfoxtec.Identity.Saml2;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Logging;
using SelteRia.Model.Daily;
using ZenvaFen;
using ZenvaFen.Security;
using ZenvaFen.Security.Errors;

namespace SelteRia.Business.DailyOrganiser
{
	public partial class RoomAvailabilityReplacementData
	{

		public static async Task<IEnumerable<RoomReplacement>> UpdateRoomReplacements(int calendarId, IEnumerable<RoomReplacement> items, FileType? fileType, int? fileId, int requestorId, bool updateStats = true, bool isEditAllRoom = false)
		{
			// The access check covers every item ID and runs before any database work.
			await DataAccessSecurity.ValidateAccessToRoomAvailabilityReplacementForUpdateAsync(items.Select(p => p.ID).ToArray(), requestorId);
			List<RoomReplacement> result = new List<RoomReplacement>();
			// An empty input returns an empty list without opening a context.
			if (items.Any())
			{
				int? dofId = null;
				int? schoolId = null;
				DO_Calendar calendar = null;

				// Maps each touched availability's calendar ID to its dates, with each date added
				// once per calendar.
				Dictionary<int, List<DateTime>> calendarIds = new Dictionary<int, List<DateTime>>();
				using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
				{
					TypedLogChangeSetCollection<RoomReplacement> logs = new TypedLogChangeSetCollection<RoomReplacement>();
					foreach (RoomReplacement item in items)
					{
						// An ID of 0 marks an unsaved item, which this path rejects.
						if (item.ID == 0)
							throw new InvalidInputException("A new room availability replacement cannot be updated, it must be inserted");
						// The calendar is looked up once, from the first item's CalendarID, and
						// reused for every later item.
						calendar = calendar ?? await db.DO_Calendars.FirstOrDefaultAsync(a => a.Id == item.CalendarID);
						dofId = calendar?.DOFID;
						schoolId = calendar?.SchoolID;
						// FirstAsync throws when no stored replacement has the item's ID.
						DO_RoomReplacement dItem = await db.DO_RoomReplacements.FirstAsync(a => a.Id == item.ID);
						// When no calendar was found, the DOF and school IDs come from the stored
						// row's own availability calendar.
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
						// A non-empty room code inserts the duplicates under the resolved school,
						// adding only IDs not already in the result. An empty code deletes them by
						// ID.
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
					// Logs are written on the same context before the single save, so they are
					// persisted together with the entity edits.
					await Log.LogTypedChangeSet<RoomReplacement>(Log.Operation.Edit, Log.DataType.RoomReplacement, fileType, fileId, logs, requestorId, schoolId, db);
					await db.SaveChangesAsync();

					// Refresh so that the IDs of newly inserted items are up to date
					foreach (RoomReplacement item in result)
						item.RefreshIDs();
				}
			}
			return result;
		}

		public static async Task AssignReplacementRoom(int calendarId, DateTime date, int repId, string roomCode, bool allInComp, int requestorId)
		{
			await DataAccessSecurity.ValidateAccessToRoomAvailabilityReplacementForUpdateAsync(new int[] { repId }, requestorId);
			using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
			{
				// Filtering on the replacement ID yields at most one availability and replacement
				// pair.
				IEnumerable<KeyValuePair<DO_RoomAvailability, DO_RoomReplacement>> updates = await db.DO_RoomReplacements
					.Where(x => x.Id == repId)
					.Select(x => new KeyValuePair<DO_RoomAvailability, DO_RoomReplacement>(x.RoomAvailability, x)).ToArrayAsync();
				foreach (KeyValuePair<DO_RoomAvailability, DO_RoomReplacement> update in updates)
				{
					string useRoomCode = roomCode;
					TypedLogChangeSet<RoomReplacement> logSet = new TypedLogChangeSet<RoomReplacement>(update.Value.Id, update.Value.Id.ToString(), update.Value.Id.ToString(), new RoomReplacement(update.Value), FileType.DOF, update.Key.Calendar.DOFID, update.Key.Calendar.SchoolID);
					// The change is logged while the entity still holds its previous code, which
					// is overwritten on the next line.
					logSet.LoggedChange(update.Value, "ReplacementRoomCode", (object)useRoomCode);

					update.Value.ReplacementRoomCode = useRoomCode;
					update.Value.EditedBy = requestorId;
					update.Value.EditedOn = DatesAndTimes.Now;
					// The DOF ID from the availability's calendar is passed as the file ID,
					// alongside FileType.DOF.
					await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.RoomReplacement, FileType.DOF, update.Key.Calendar.DOFID, new TypedLogChangeSetCollection<RoomReplacement> { logSet }, requestorId, update.Key.Calendar.SchoolID, db);

					// The day's room is the replacement's own code; the archived lessons keep the timetabled room.
					await db.SaveChangesAsync();
				}
			}
		}

	}
}
