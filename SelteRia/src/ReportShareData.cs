/*
 * Stores shared reports as database rows with a matching storage blob, and controls who can see,
 * change or remove them. Every read applies the same rule: a share is visible to its creator, to
 * any user listed on it, or, when it lists no users, to anyone in its school, but only while
 * CreatedOnDate plus ExpireAfter days has not passed. Add writes the row before the blob, Get
 * guards GetData, and Cleanup uses Expired to remove both parts of stale shares. Each method opens
 * its own primary-database context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using ZenvaFen.Azure;
using ZenvaFen.Security.Errors;

namespace SelteRia
{
    public class ReportShareData
    {
        /// <summary>
        /// Counts the shares the requestor can see now, using the shared visibility and expiry
        /// rule; a share created with ExpireAfter 7 is counted until exactly 7 days after creation.
        /// </summary>
        public static async Task<int> Count(int schoolId, int requestorId)
        {
            using var ctx = new TDSContext(TDSContext.ConnectionType.Primary);
            return await ctx.ReportShares
                .Include(a => a.Users)
                .CountAsync(a => (a.CreatedByID == requestorId || a.Users.Any(a => a.UserID == requestorId) || (!a.Users.Any() && a.SchoolID == schoolId)) && a.CreatedOnDate.AddDays(a.ExpireAfter) >= DateTime.UtcNow)
                ;
        }

        /// <summary>
        /// Returns the same set that Count counts, with Users loaded so each share's UserIDs can be
        /// filled in.
        /// </summary>
        public static async Task<IEnumerable<ReportShare>> List(int schoolId, int requestorId)
        {
            using var ctx = new TDSContext(TDSContext.ConnectionType.Primary);
            var results = await ctx.ReportShares
                .Include(a => a.Users)
                .Where(a => (a.CreatedByID == requestorId || a.Users.Any(a => a.UserID == requestorId) || (!a.Users.Any() && a.SchoolID == schoolId)) && a.CreatedOnDate.AddDays(a.ExpireAfter) >= DateTime.UtcNow)
                .ToArrayAsync()
                ;
            // Copies the loaded user links into the plain UserIDs array that callers read, so they
            // don't need the Users navigation.
            foreach (var item in results)
                item.UserIDs = item.Users.Select(a => a.UserID).ToArray();
            return results;
        }

        /// <summary>
        /// Finds every share whose expiry time is already past, across all schools, with no access
        /// filter and without loading users.
        /// </summary>
        public static async Task<IEnumerable<ReportShare>> Expired()
        {
            using var ctx = new TDSContext(TDSContext.ConnectionType.Primary);
            return await ctx.ReportShares.Where(a => a.CreatedOnDate.AddDays(a.ExpireAfter) < DateTime.UtcNow).ToArrayAsync();
        }

        /// <summary>
        /// Deletes each expired share's blob and row, one share at a time.
        /// </summary>
        public static async Task Cleanup()
        {
            var expired = await Expired();
            foreach (var share in expired)
            {
                try
                {
                    // Each share is reloaded in a fresh context, so one share's failure does not
                    // affect the tracked state used for the others.
                    using var ctx = new TDSContext(TDSContext.ConnectionType.Primary);
                    var result = await ctx.ReportShares.FirstOrDefaultAsync(a => a.ID == share.ID);
                    // The row may already be gone, for example if Delete removed it after Expired
                    // ran; it is skipped.
                    if (result == null)
                        continue;

                    try
                    {
                        // A failed blob delete is ignored, so the row is still removed.
                        await StorageManagement.DeleteSchoolShareBlob(result.SchoolID, result.ID.ToString());
                    }
                    catch (Exception)
                    { }

                    ctx.ReportShares.Remove(result);
                        await ctx.SaveChangesAsync();
                }
                catch (Exception)
                { }
            }
        }

        /// <summary>
        /// Loads one share by ID under the visibility and expiry rule, and fills UserIDs from the
        /// loaded users.
        /// </summary>
        public static async Task<ReportShare> Get(Guid shareId, int schoolId, int requestorId)
        {
            using var ctx = new TDSContext(TDSContext.ConnectionType.Primary);
            var share = await ctx.ReportShares
                .Include(a => a.Users)
                .FirstOrDefaultAsync(a => a.ID == shareId && (a.CreatedByID == requestorId || a.Users.Any(a => a.UserID == requestorId) || (!a.Users.Any() && a.SchoolID == schoolId)) && a.CreatedOnDate.AddDays(a.ExpireAfter) >= DateTime.UtcNow)
                ;
            // A missing share, an expired share and a share with no access all give the same
            // exception, so callers cannot tell them apart.
            if (share == null)
                throw new UnauthorizedAccessException("No data found or you don't have access to the shared report requested");

            share.UserIDs = share.Users.Select(a => a.UserID).ToArray();
            return share;
        }

        /// <summary>
        /// Calls Get first so the access and expiry check runs before any blob is read; the blob is
        /// keyed by the share's school and its ID as a string.
        /// </summary>
        public static async Task<byte[]> GetData(Guid shareId, int schoolId, int requestorId)
        {
            var share = await Get(shareId, schoolId, requestorId);
            return await StorageManagement.GetSchoolShareBlob(share.SchoolID, share.ID.ToString());
        }

        /// <summary>
        /// Validates the input, fills in server-side fields, saves the row with its user links,
        /// then uploads the blob.
        /// </summary>
        public static async Task<ReportShare> Add(ReportShare share, byte[] data, int schoolId, int requestorId)
        {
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
            // Only the upper bound is checked here; values of 30 or less pass.
            if (share.ExpireAfter > 30)
                throw new InvalidInputException("Invalid share expiry received, expiries must be 30 days or less");
            if (share.UserIDs == null)
                throw new InvalidInputException("Invalid share user list received, at least one user should be shared to");

            // An empty ID is replaced with a new one, while a caller-supplied ID is kept.
            if (share.ID == Guid.Empty)
                share.ID = Guid.NewGuid();
            share.SchoolID = schoolId;
            share.CreatedByID = requestorId;
            share.CreatedOnDate = DateTime.UtcNow;
            var canPrint = share.CanPrint; // We force an initial "false" on DB dues to table default definition, so we need to reset it on a second save after creation, until EF has support for table defaults
            using (var ctx = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // UserIDs are turned into tracked user entities; an ID that matches no user is
                // dropped without error.
                share.Users = await ctx.Users.Where(a => share.UserIDs.Contains(a.UserID)).ToArrayAsync();
                await ctx.AddAsync(share);
                await ctx.SaveChangesAsync();
                share.CanPrint = canPrint;
                await ctx.SaveChangesAsync();
            }

            // The blob is written only after the row is saved, so a failed save leaves no blob
            // behind.
            await StorageManagement.SetSchoolShareBlob(schoolId, share.ID.ToString(), data);

            return share;
        }

        /// <summary>
        /// Only the share's creator can update it; the school and the creator are never changed
        /// here.
        /// </summary>
        public static async Task<ReportShare> Update(ReportShare share, int requestorId)
        {
            if (share == null)
                throw new InvalidInputException("No share information received");
            if (share.Name == null || share.Name.Length < 5)
                throw new InvalidInputException("Invalid share name received");
            if (share.Title == null || share.Title.Length < 5)
                throw new InvalidInputException("Invalid share title received");
            if (share.ExpireAfter > 30)
                throw new InvalidInputException("Invalid share expiry received, expiries must be 30 days or less");
            if (share.UserIDs == null)
                throw new InvalidInputException("Invalid share user list received, at least one user should be shared to");
            if (share.ID == Guid.Empty)
                throw new InvalidInputException("Invalid share ID received");

            share.CreatedOnDate = DateTime.UtcNow; // Force a re-date of the share on update - otherwise expiry will cause loss of abilities to print etc
            using (var ctx = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // Matching on CreatedByID as well as ID means a non-creator gets the same
                // exception as a missing share.
                var dbShare = await ctx.ReportShares.FirstOrDefaultAsync(a => a.ID == share.ID && a.CreatedByID == requestorId);
                if (dbShare == null)
                    throw new UnauthorizedAccessException("No data found or you don't have access to the shared report requested");
                dbShare.Name = share.Name;
                dbShare.Title = share.Title;
                dbShare.ExpireAfter = share.ExpireAfter;
                dbShare.CreatedOnDate = share.CreatedOnDate;
                dbShare.CanPrint = share.CanPrint;
                // Links whose user ID is missing from the new list are removed. IDs from the new
                // list that are not yet linked are then loaded from Users and added.
                var removals = dbShare.Users.Where(a => !share.UserIDs.Contains(a.UserID)).ToArray();
                foreach (var user in removals) // Remove any users no longer available on share
                    dbShare.Users.Remove(user);
                // Calculated after the removals, so only IDs that are not already linked are
                // looked up.
                var addIds = share.UserIDs.Except(dbShare.Users.Select(a => a.UserID));
                var users = await ctx.Users.Where(a => addIds.Contains(a.UserID)).ToArrayAsync(); // Now add in any new users
                foreach (var user in users)
                    dbShare.Users.Add(user);
                await ctx.SaveChangesAsync();
            }

            // Returns the caller's object with its new CreatedOnDate, not the tracked database
            // entity.
            return share;
        }

        /// <summary>
        /// Only the creator can delete a share, and expired shares can still be deleted.
        /// </summary>
        public static async Task Delete(Guid shareId, int requestorId)
        {
            using var ctx = new TDSContext(TDSContext.ConnectionType.Primary);
            var result = await ctx.ReportShares.FirstOrDefaultAsync(a => a.ID == shareId && a.CreatedByID == requestorId);
            if (result == null)
                throw new UnauthorizedAccessException("No data found or you don't have access to the shared report requested");

            try
            {
                // As in Cleanup, a failed blob delete does not stop the row from being removed.
                await StorageManagement.DeleteSchoolShareBlob(result.SchoolID, result.ID.ToString());
            }
            catch (Exception)
            { }

            ctx.ReportShares.Remove(result);
            await ctx.SaveChangesAsync();
        }
    }
}
