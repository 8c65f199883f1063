/*
 * Manages shared reports for a school. Each share's metadata is a row in the primary database
 * context, and its report bytes are a blob keyed by school ID and the share ID as a string. Reads
 * admit a requestor who created the share or is in its Users, while Update and Delete admit only
 * the creator. Add saves the row before writing the blob; Delete and Cleanup remove the blob
 * first, ignoring any failure there, and then remove the row. Every method opens and disposes its
 * own context.
 */
using System.Security.Claims;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using ZenvaFen.Azure;
using ZenvaFen.Security.Errors;

namespace SelteRia {
	public class ReportShareData {
		public static async Task<int> Count(int schoolId, int requestorId) {
			using (TDSContext ctx = new TDSContext(TDSContext.ConnectionType.Primary, false, true)) {
				// The whole test runs in one counting query, so a share counts once whether the
				// requestor created it, is listed in Users, or both.
				return await ctx.ReportShares.CountAsync(a => a.SchoolID == schoolId && (a.CreatedByID == requestorId || a.Users.Any(b => b.UserID == requestorId)));
			}
		}
		
		public static async Task<IEnumerable<ReportShare>> List(int schoolId, int requestorId) {
			using (TDSContext ctx = new TDSContext(TDSContext.ConnectionType.Primary, false, true)) {
				// Only the school filter runs in the query; the creator or Users test runs over
				// the loaded array.
				ReportShare[] data = await ctx.ReportShares.Where(a => a.SchoolID == schoolId).ToArrayAsync();
				// Returns copies whose Users hold only UserID, so no other user fields leave this
				// method.
				return data.Where(a => a.CreatedByID == requestorId || a.Users.Any(b => b.UserID == requestorId)).Select(a => new ReportShare() {
					ID = a.ID,
					SchoolID = a.SchoolID,
					CreatedByID = a.CreatedByID,
					Name = a.Name,
					Title = a.Title,
					Mime = a.Mime,
					ExpireAfter = a.ExpireAfter,
					CreatedOnDate = a.CreatedOnDate,
					CanPrint = a.CanPrint,
					Users = new List<User>(a.Users.Select(b => new User() { UserID = b.UserID }))
				}).ToArray();
			}
		}
		
		public static async Task<IEnumerable<ReportShare>> Expired() {
			using (TDSContext ctx = new TDSContext(TDSContext.ConnectionType.Primary, false, true)) {
				// A share expires once CreatedOnDate plus ExpireAfter days is before UTC now; for
				// example, one created on the 1st with ExpireAfter 7 is returned after the 8th.
				return await ctx.ReportShares.Where(a => a.CreatedOnDate.AddDays(a.ExpireAfter) < DateTime.UtcNow).ToArrayAsync();
			}
		}
		
		public static async Task Cleanup() {
			foreach (ReportShare share in await Expired()) {
				// Any failure for one share is swallowed, so the loop goes on to the next expired
				// share.
				try {
					using (TDSContext ctx = new TDSContext(TDSContext.ConnectionType.Primary, false, true)) {
						// The share is loaded again in a fresh context because Expired's context
						// is already disposed; null means the row is gone, so it is skipped.
						ReportShare result = await ctx.ReportShares.FirstOrDefaultAsync(a => a.ID == share.ID);
						if (result == null)
							continue;
						try {
							// A failed blob delete is ignored so the row is still removed.
							await StorageManagement.DeleteSchoolShareBlob(result.SchoolID, result.ID.ToString());
						}
						catch (Exception) { }
						ctx.ReportShares.Remove(result);
						await ctx.SaveChangesAsync();
					}
				}
				catch (Exception) { }
			}
		}

		public static async Task<ReportShare> Get(Guid shareId, int schoolId, int requestorId) {
			using (TDSContext ctx = new TDSContext(TDSContext.ConnectionType.Primary, false, true)) {
				// One query checks ID, school and access, so a missing share and a share hidden
				// from the requestor throw the same exception.
				ReportShare result = await ctx.ReportShares.FirstOrDefaultAsync(a => a.ID == shareId && a.SchoolID == schoolId && (a.CreatedByID == requestorId || a.Users.Any(b => b.UserID == requestorId)));
				if (result == null)
					throw new UnauthorizedAccessException("No data found or you don't have access to the shared report requested");
				ReportShare tmp = result;
				return new ReportShare() {
					ID = tmp.ID,
					SchoolID = tmp.SchoolID,
					CreatedByID = tmp.CreatedByID,
					Name = tmp.Name,
					Title = tmp.Title,
					Mime = tmp.Mime,
					ExpireAfter = tmp.ExpireAfter,
					CreatedOnDate = tmp.CreatedOnDate,
					CanPrint = tmp.CanPrint,
					Users = new List<User>(tmp.Users.Select(a => new User {
						UserID = a.UserID
					}))
				};
			}
		}

		public static async Task<byte[]> GetData(Guid shareId, int schoolId, int requestorId) {
			// Going through Get applies the same access check before the blob is read.
			ReportShare share = await Get(shareId, schoolId, requestorId);
			return await StorageManagement.GetSchoolShareBlob(share.SchoolID, share.ID.ToString());
		}

		public static async Task<ReportShare> Add(ReportShare share, byte[] data, int schoolId, int requestorId) {
			if (share == null)
				throw new InvalidInputException("No share information received");
			if (data == null || data.Length == 0)
				throw new InvalidInputException("No shared report data received");
			if (share.Name == null || share.Name.Length < 5)
				throw new InvalidInputException("Invalid share name received");
			if (share.Title == null || share.Title.Length < 5)
				throw new InvalidInputException("Invalid share title received");
			if (share.Mime == null || share.Mime.Length < 4)
				throw new InvalidInputException("Invalid share mime received");
			// Only values above 30 are rejected.
			if (share.ExpireAfter is > 30)
				throw new InvalidInputException("Invalid share expiry received, expiries must be 30 days or less");
			if (share.UserIDs == null)
				throw new InvalidInputException("Invalid share user list received, at least one user should be shared to");
			// A caller-supplied ID is kept unless it is empty.
			if (share.ID == Guid.Empty)
				share.ID = Guid.NewGuid();
			// School, creator and creation time come from the arguments and the clock, replacing
			// whatever the caller sent.
			share.SchoolID = schoolId;
			share.CreatedByID = requestorId;
			share.CreatedOnDate = DateTime.UtcNow;
            // The CanPrint value read here is assigned again after the first save, and a second
            // save follows.
            bool canPrint = share.CanPrint;
            using (TDSContext ctx = new TDSContext(TDSContext.ConnectionType.Primary, false, true)) {
				// Users are looked up from UserIDs; IDs with no matching user are dropped.
				share.Users = await ctx.Users.Where(a => share.UserIDs.Contains(a.UserID)).ToArrayAsync();
				await ctx.AddAsync(share);
				await ctx.SaveChangesAsync();
				share.CanPrint = canPrint;
				await ctx.SaveChangesAsync();
            }
			// The blob is written only after the row has been saved.
			await StorageManagement.SetSchoolShareBlob(schoolId, share.ID.ToString(), data);

			return share;
		}

		public static async Task<ReportShare> Update(ReportShare share, int requestorId) {
			if (share == null)
				throw new InvalidInputException("No share information received");
			if (share.Name == null || share.Name.Length < 5)
				throw new InvalidInputException("Invalid share name received");
			if (share.Title == null || share.Title.Length < 5)
				throw new InvalidInputException("Invalid share title received");
			if (share.ExpireAfter is > 30)
				throw new InvalidInputException("Invalid share expiry received, expiries must be 30 days or less");
			if (share.UserIDs == null)
				throw new InvalidInputException("Invalid share user list received, at least one user should be shared to");
			if (share.ID == Guid.Empty)
				throw new InvalidInputException("Invalid share ID received");

			// Resetting CreatedOnDate restarts the expiry window counted by Expired.
			share.CreatedOnDate = DateTime.UtcNow;
			using (TDSContext ctx = new TDSContext(TDSContext.ConnectionType.Primary, false, true)) {
				// Only the creator can update; others get the same exception as for a missing
				// share.
				ReportShare dbShare = await ctx.ReportShares.FirstOrDefaultAsync(a => a.ID == share.ID && a.CreatedByID == requestorId);
				if (dbShare == null)
					throw new UnauthorizedAccessException("No data found or you don't have access to the shared report requested");
				dbShare.Name = share.Name;
				dbShare.Title = share.Title;
				dbShare.ExpireAfter = share.ExpireAfter;
				dbShare.CreatedOnDate = share.CreatedOnDate;
				dbShare.CanPrint = share.CanPrint;

				// Users are synced in two steps. For example, current users {1,2,3} with requested
				// {2,4} remove 1 and 3 here, and then add 4 below.
				User[] removals = dbShare.Users.Where(a => !share.UserIDs.Contains(a.UserID)).ToArray();
				foreach (User user in removals)
					dbShare.Users.Remove(user);

				// This is computed against the users left after the removals, so only IDs not yet
				// linked are added.
				IEnumerable<int> addIds = share.UserIDs.Except(dbShare.Users.Select(a => a.UserID));
				foreach (User user in await ctx.Users.Where(a => addIds.Contains(a.UserID)).ToArrayAsync())
					dbShare.Users.Add(user);

				await ctx.SaveChangesAsync();
			}

			// Returns the caller's object, not the stored row; only CreatedOnDate was set here.
			return share;
		}

		public static async Task Delete(Guid shareId, int requestorId) {
			using (TDSContext ctx = new TDSContext(TDSContext.ConnectionType.Primary, false, true)) {
				// Only the creator can delete, and a failed blob delete still lets the row be
				// removed.
				ReportShare result = await ctx.ReportShares.FirstOrDefaultAsync(a => a.ID == shareId && a.CreatedByID == requestorId);
				if (result == null)
					throw new UnauthorizedAccessException("No data found or you don't have access to the shared report requested");
				try {
					await StorageManagement.DeleteSchoolShareBlob(result.SchoolID, result.ID.ToString());
				}
				catch (Exception) { }
				ctx.ReportShares.Remove(result);
				await ctx.SaveChangesAsync();
			}
		}
	}
}
