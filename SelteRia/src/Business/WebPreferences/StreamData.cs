/*
 * Reads and changes the streams of a web-preferences file and the group link rows that hang off
 * each stream. Every public path first awaits a DataAccessSecurity check on the file or stream
 * IDs, then opens its own primary TDSContext that is disposed when the method ends. Add and update
 * check the names, write stream and group rows, log through Log with the pending context, and then
 * save once. Recycle, restore and delete work through ID lists in pages of 2000, save once, and
 * log after the context is closed.
 */
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;
using SelteRia.Logging;
using SelteRia.Model.WebPreferences;
using ZenvaFen;
using ZenvaFen.Security.Errors;
using DBModel = SelteRia.DBData.Primary.Model;

namespace SelteRia.Business.WebPreferences
{
	public class StreamData
	{
		/// <summary>
		/// Counts every stream row of the file, recycled ones included.
		/// </summary>
		public static async Task<int> GetWP_StreamCount(int fileId, int requestorId)
		{
			await DataAccessSecurity.CheckWPFileAccess(fileId, requestorId);

			int result = 0;

			using (TDSContext db = new(TDSContext.ConnectionType.Primary))
			{
				result = db.WP_Streams.Where(p => p.WP_FileID.Equals(fileId)).Count();
			}

			return result;
		}

		/// <summary>
		/// The filter `RecycledOn.HasValue != notRecycled` picks one state. With notRecycled true,
		/// a recycled row gives true != true, which is false, so only live rows are kept. With
		/// false, only recycled rows are kept. Group rows are filtered by the same state.
		/// </summary>
		public static async Task<IEnumerable<WP_Stream>> GetWP_Stream_List(int fileId, bool notRecycled, int requestorId)
		{
			await DataAccessSecurity.CheckWPFileAccess(fileId, requestorId);

			List<WP_Stream> result = [];

			using (TDSContext db = new(TDSContext.ConnectionType.Primary))
			{
				var streamData = db.WP_Streams
					.Where(a => a.WP_FileID.Equals(fileId) && a.RecycledOn.HasValue != notRecycled).ToArray();

				// AsEnumerable moves the grouping into memory, so there is one entry per stream
				// ID, holding that stream's group rows.
				var streamGroupData = db.WP_StreamGroups
					.Where(a => a.WP_FileID.Equals(fileId) && a.RecycledOn.HasValue != notRecycled).AsEnumerable()
					.GroupBy(a => a.WP_StreamID)
					.Select(c => new { WP_StreamID = c.Key, Streams = c.ToArray() }).ToArray();

				var data = streamData.GroupJoin(streamGroupData, a => a.ID, b => b.WP_StreamID, (a, b2) => new { a, b2 })
					.SelectMany(a => a.b2.DefaultIfEmpty(), (a, b) => new { a.a, Streams = b }).ToArray();

				foreach (var item in data)
				{
					result.Add(new WP_Stream(item.a, item.Streams?.Streams ?? []));
				}
			}

			return [.. result];
		}

		/// <summary>
		/// Returns null when no row has the ID. The query runs twice, once for Any and once for
		/// First.
		/// </summary>
		public static async Task<WP_Stream> GetWP_Stream(long itemId, int requestorId)
		{
			await DataAccessSecurity.CheckWPStreamAccess(itemId, requestorId);

			WP_Stream? result = null;

			using (TDSContext db = new(TDSContext.ConnectionType.Primary))
			{
				var query = db.WP_Streams
					.Where(p => p.ID.Equals(itemId));

				if (query.Any())
				{
					result = new(query.First());
				}
			}

			return result;
		}
		/// <summary>
		/// Builds an unsaved stream with FileID 0 and an empty Name. AddWP_Streams rejects the
		/// empty name, so a name must be set before that call will succeed.
		/// </summary>
		public static WP_Stream GetNewWP_Stream(string code, int requestorId)
		{
			return new()
			{
				FileID = 0,
				Name = "",
				MinUnitValue = 0,
				MaxUnitValue = 0,
				Order = 0,
				Status = true,
				CreatedBy = requestorId,
				EditedBy = requestorId,
				CreatedOn = DatesAndTimes.Now,
				EditedOn = DatesAndTimes.Now
			};
		}

		public static async Task<WP_Stream> AddWP_Stream(string code, int fileId, int schoolId, int requestorId)
		{
			return await AddWP_Stream(GetNewWP_Stream(code, requestorId), fileId, schoolId, requestorId);
		}

		public static async Task<WP_Stream> AddWP_Stream(WP_Stream item, int fileId, int schoolId, int requestorId)
		{
			// Wraps the single item in a batch and hands back the first stream the batch returns.
			return (await AddWP_Streams([item], fileId, schoolId, requestorId)).FirstOrDefault();
		}
		/// <summary>
		/// Empty input returns an empty list without the access check and without opening a
		/// context.
		/// </summary>
		public static async Task<IEnumerable<WP_Stream>> AddWP_Streams(IEnumerable<WP_Stream> items, int fileId, int schoolId, int requestorId)
		{
			List<WP_Stream> result = [];
			if (items.Any())
			{
				await DataAccessSecurity.CheckWPFileAccess(fileId, requestorId);

				using (TDSContext db = new(TDSContext.ConnectionType.Primary))
				{
					// Command timeout in seconds, applied to every query on this context.
					db.Database.SetCommandTimeout(600);

					foreach (var item in items)
					{
						// Only items with ID 0 or below can be added; saved streams go through
						// UpdateWP_Streams.
						if (item.ID > 0)
						{
							throw new InvalidInputException("An existing group cannot be added, it must be updated");
						}
						else
						{
							// Uniqueness only counts saved, non-recycled streams in the same file,
							// so a recycled stream's name can be used again.
							if (db.WP_Streams.Where(p => p.Name == item.Name && p.WP_FileID == fileId && !p.RecycledOn.HasValue).Any())
							{
								throw new InvalidInputException("The given name is currently in use by another stream, please enter a unique name.");
							}

							if (item.Name is null || item.Name.Length.Equals(0))
							{
								throw new InvalidInputException("Streams must have a name");
							}
							else if (item.Name is not null && item.Name.Length > 80)
							{
								throw new InvalidInputException("Stream names may only be up to 80 characters long");
							}

							// When HasData is false, the creation and edit audit fields are
							// stamped with the requestor and the current time.
							if (!item.HasData)
							{
								item.CreatedOn = DatesAndTimes.Now;
								item.CreatedBy = requestorId;
								item.EditedOn = DatesAndTimes.Now;
								item.EditedBy = requestorId;
							}
							// The fileId argument always replaces whatever FileID the item
							// carried.
							item.FileID = fileId;

							var data = item.Data;

							db.WP_Streams.Add(data);

							if (item.Groups is not null)
							{
								foreach (WP_StreamGroup subItem in item.Groups)
								{
									// The link row points at the new entity through its navigation
									// property, not an ID. This lets the save fill in the stream
									// key that the database generates.
									db.WP_StreamGroups.Add(new()
									{
										WP_FileID = item.FileID,
										WP_Stream = data,
										WP_GroupID = subItem.GroupID,
										Order = subItem.Order,

										CreatedBy = requestorId,
										CreatedOn = DatesAndTimes.Now,
										EditedBy = requestorId,
										EditedOn = DatesAndTimes.Now
									});
								}
							}

							result.Add(item);
						}
					}

					// Logging happens before the save and is given the same context. The items
					// still carry their unsaved IDs at this point.
					await Log.MultiLog(Log.Operation.Add, Log.DataType.WPStream, default, default, "ID", default, "{Name}", "ID", "ID", [.. result], requestorId, schoolId, db);

					await db.SaveChangesAsync();

					// After the save, the result is rebuilt from each item's Data so that it
					// reflects the stored rows. RefreshIDs is then called on each one.
					result.Clear();
					foreach (var item in items)
					{
						result.Add(new WP_Stream(item.Data));
					}

					foreach (WP_Stream item in result)
					{
						item.RefreshIDs();
					}
				}
			}

			return result;
		}

		public static async Task<WP_Stream> UpdateWP_Stream(WP_Stream item, int requestorId)
		{
			return (await UpdateWP_Streams([item], requestorId)).FirstOrDefault();
		}

		/// <summary>
		/// Returns the input items as passed in, not reloaded copies.
		/// </summary>
		public static async Task<IEnumerable<WP_Stream>> UpdateWP_Streams(IEnumerable<WP_Stream> items, int requestorId)
		{
			if (items.Any())
			{
				await DataAccessSecurity.CheckWPStreamAccess([.. items.Select(p => p.ID)], requestorId);

				using (TDSContext db = new(TDSContext.ConnectionType.Primary))
				{
					db.Database.SetCommandTimeout(600);

					TypedLogChangeSetCollection<WP_Stream> logs = [];
					foreach (WP_Stream item in items)
					{
						{
							// The stored row that is compared against the inbound item and
							// receives the edit stamp.
							var dbData = db.WP_Streams
								.Where(a => a.ID.Equals(item.ID)).FirstOrDefault();

							// The same name rule as in add, but the stream's own row is excluded
							// so that keeping its name passes.
							if (db.WP_Streams.Where(p => p.Name == item.Name && p.WP_FileID == dbData.WP_FileID && p.ID != item.ID && !p.RecycledOn.HasValue).Any())
							{
								throw new InvalidInputException("The given name is currently in use by another stream, please enter a unique name.");
							}

							if (item.Name is null || item.Name.Length.Equals(0))
							{
								throw new InvalidInputException("Streams must have a name");
							}
							else if (item.Name is not null && item.Name.Length > 80)
							{
								throw new InvalidInputException("Stream names may only be up to 80 characters long");
							}

							// The change set records which of the listed properties differ between
							// the stored row and the item. The stream row fields handled here are
							// the ones named below plus EditedBy and EditedOn.
							var changeSet = new TypedLogChangeSet<WP_Stream>(item.ID, item.ID.ToString(), item.ID.ToString(), item);

							logs.Add(changeSet);

							changeSet.LoggedChange(dbData, item, "Name");
							changeSet.LoggedChange(dbData, item, "MinUnitValue");
							changeSet.LoggedChange(dbData, item, "MaxUnitValue");
							changeSet.LoggedChange(dbData, item, "Instructions");
							changeSet.LoggedChange(dbData, item, "ReceiptInstructions");
							changeSet.LoggedChange(dbData, item, "SignatureRequiredMode");

							changeSet.LoggedChange(dbData, item, "Order");
							changeSet.LoggedChange(dbData, item, "Status");

							dbData.EditedBy = requestorId;
							dbData.EditedOn = DatesAndTimes.Now;

							long[] groupIds = item.Groups.Select(a => a.ID).ToArray();

							var existingGroups = db.WP_StreamGroups
								.Where(a => a.WP_StreamID.Equals(item.ID)).ToArray();

							// Links present both in storage and inbound only get their Order
							// updated; their GroupID is left as it is.
							var updatedGroups = existingGroups.Join(item.Groups, a => a.ID, b => b.ID, (a, b) => new { Exitsing = a, Inbound = b });
							foreach (var subItem in updatedGroups)
							{
								subItem.Exitsing.Order = subItem.Inbound.Order;
							}

							// An inbound link with ID 0 becomes a new row. Its WP_FileID is taken
							// from item.FileID.
							foreach (WP_StreamGroup subItem in item.Groups.Where(a => a.ID == 0))
							{
								db.WP_StreamGroups.Add(new()
								{
									WP_FileID = item.FileID,
									WP_Stream = dbData,
									WP_GroupID = subItem.GroupID,
									Order = subItem.Order,

									CreatedBy = requestorId,
									CreatedOn = DatesAndTimes.Now,
									EditedBy = requestorId,
									EditedOn = DatesAndTimes.Now
								});
							}

							// The removal query reads the database, so links added just above are
							// not yet stored and cannot match it.
							db.WP_StreamGroups.RemoveRange(db.WP_StreamGroups
								.Where(a => a.WP_StreamID.Equals(item.ID) && !groupIds.Contains(a.ID)));
						}
					}

					// The change sets are written with the pending context before the single save.
					await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.WPStream, default, default, logs, requestorId, db);

					await db.SaveChangesAsync();
				}
			}

			return items;
		}

		public static async Task RecycleWP_Stream(long itemId, int requestorId)
		{
			await RecycleWP_Streams([itemId], requestorId);
		}
		/// <summary>
		/// Marks streams as recycled by setting RecycledOn and RecycledBy; the rows stay in the
		/// table.
		/// </summary>
		public static async Task RecycleWP_Streams(IEnumerable<long> itemIds, int requestorId)
		{
			await DataAccessSecurity.CheckWPStreamAccess(itemIds, requestorId);

			int page = 0;

			int count = itemIds.Count();
			List<WP_Stream> items = [];

			using (TDSContext db = new(TDSContext.ConnectionType.Primary))
			{
				db.Database.SetCommandTimeout(600);

				// Works in pages of 2000 IDs. For 4500 IDs, pages 0, 1 and 2 take 2000, 2000 and
				// 500, and count goes 4500, 2500, 500, then -1500, which ends the loop. IDs that
				// match no row are passed over.
				while (count > 0)
				{
					long[] tempIds = [.. itemIds.Skip(page * 2000).Take(2000)];

					foreach (DBModel.WP_Stream item in db.WP_Streams.Where(p => tempIds.Contains(p.ID)))
					{
						items.Add(new(item));
						item.RecycledOn = DatesAndTimes.Now;
						item.RecycledBy = requestorId;
					}

					count -= 2000;
					page++;
				}

				// One save covers every page.
				await db.SaveChangesAsync();
			}

			// Logs after the context is disposed, so no context is passed in.
			await Log.MultiLog(Log.Operation.Recycle, Log.DataType.WPStream, default, default, "ID", "{Name}", "ID", "ID", [.. items], requestorId);
		}
		public static async Task RestoreWP_Stream(long itemId, int requestorId)
		{
			await RestoreWP_Streams([itemId], requestorId);
		}
		/// <summary>
		/// Reverses recycling by clearing RecycledOn and RecycledBy, paging through the IDs the
		/// same way as RecycleWP_Streams.
		/// </summary>
		public static async Task RestoreWP_Streams(IEnumerable<long> itemIds, int requestorId)
		{
			await DataAccessSecurity.CheckWPStreamAccess(itemIds, requestorId);

			int page = 0;

			int count = itemIds.Count();
			List<WP_Stream> items = [];

			using (TDSContext db = new(TDSContext.ConnectionType.Primary))
			{
				db.Database.SetCommandTimeout(600);

				while (count > 0)
				{
					long[] tempIds = [.. itemIds.Skip(page * 2000).Take(2000)];

					foreach (DBModel.WP_Stream item in db.WP_Streams.Where(p => tempIds.Contains(p.ID)))
					{
						items.Add(new(item));
						item.RecycledOn = null;
						item.RecycledBy = null;
					}

					count -= 2000;
					page++;
				}

				await db.SaveChangesAsync();
			}

			await Log.MultiLog(Log.Operation.Restore, Log.DataType.WPStream, default, default, "ID", "{Name}", "ID", "ID", [.. items], requestorId);
		}

		public static async Task DeleteWP_Stream(long itemId, int requestorId)
		{
			await DeleteWP_Streams([itemId], requestorId);
		}
		/// <summary>
		/// Removes stream rows and their group link rows for good, unlike recycling.
		/// </summary>
		public static async Task DeleteWP_Streams(IEnumerable<long> itemIds, int requestorId)
		{
			await DataAccessSecurity.CheckWPStreamAccess(itemIds, requestorId);

			int page = 0;

			int count = itemIds.Count();
			List<WP_Stream> items = [];

			using (TDSContext db = new(TDSContext.ConnectionType.Primary))
			{
				db.Database.SetCommandTimeout(600);

				List<int> files = [];

				while (count > 0)
				{
					long[] tempIds = [.. itemIds.Skip(page * 2000).Take(2000)];
					// temp is a query, not a list. The foreach, the SelectMany and the RemoveRange
					// each run it against the database again.
					IEnumerable<DBModel.WP_Stream> temp = db.WP_Streams.Where(p => tempIds.Contains(p.ID));

					foreach (DBModel.WP_Stream item in temp)
					{
						if (!files.Contains(item.WP_FileID))
						{
							files.Add(item.WP_FileID);
						}

						items.Add(new(item));
					}

					// Link rows are queued for removal before their streams; both removals are
					// applied by the single save.
					db.WP_StreamGroups.RemoveRange(temp.SelectMany(a => a.WP_StreamGroups));
					db.WP_Streams.RemoveRange(temp);

					count -= 2000;
					page++;
				}

				await db.SaveChangesAsync();
			}

			await Log.MultiLog(Log.Operation.Delete, Log.DataType.WPStream, default, default, "ID", "{Name}", "ID", "ID", [.. items], requestorId);
		}
	}
}
