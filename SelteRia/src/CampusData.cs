/*
 * Loads, counts, adds, updates and deletes a school's campuses together with their address and
 * term date records, opening a new primary database context for each call. Reads trim each
 * campus's terms to the last seven years by the UTC year and hand the trimmed list to
 * TermDateData.SetTermGeography. Writes validate the whole submitted batch first and throw before
 * the main save, stamp audit fields with the requestor and the UTC time, then save and log through
 * Log. Updates and deletes check campus access first and refuse to drop a term or campus that
 * archived timetables or Daily Organisers still reference, with term removal also blocked by LISS
 * or SIF integrations. After saving, updates move linked Daily Organiser calendars to the new term
 * span and rebuild their days.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using SelteRia.Business;
using SelteRia.Business.DailyOrganiser;
using static SelteRia.Business.ImportExport;
using SelteRia.DBData.Primary.Model;
using SelteRia.Logging;
using ZenvaFen.Security.Errors;
using Debug = System.Diagnostics.Debug;
using Environment = System.Environment;

namespace SelteRia
{
    /// <summary>
    /// Methods relating to loading and managing CampusData
    /// </summary>
    public partial class CampusData
    {
        /// <summary>
        /// Count total number of campuses at the school
        /// </summary>
        /// <returns>A task and requested count</returns>
        public static async Task<int> CountCampus(int schoolId, int requestorId)
        {
            // The context lives only for this call and is disposed when the using block ends.
            using (var ctx = new DBData.Primary.TDSContext(DBData.Primary.TDSContext.ConnectionType.Primary, false, true))
            {
                // The count runs in the database, so no rows are loaded, and a school with no
                // campuses gives zero.
                return await ctx.Campuses.CountAsync(a => a.SchoolID == schoolId);
            }
        }

        /// <summary>
        /// Lists campuses on the specified school
        /// </summary>
        /// <returns>A task returning the requested list</returns>
        public static async Task<IEnumerable<DBData.Primary.Model.Campus>> ListCampus(int schoolId, int requestorId)
        {
            using (var ctx = new DBData.Primary.TDSContext(DBData.Primary.TDSContext.ConnectionType.Primary, false, true))
            {
                // One query loads the address and every term with its ranges and their direct
                // children; the terms are trimmed afterwards in memory, not in the query.
                var result = await ctx.Campuses
                    .Include(a => a.Address)
                    .Include(a => a.Terms)
                    .ThenInclude(a => a.Ranges)
                    .ThenInclude(a => a.Children)
                    .Where(a => a.SchoolID == schoolId)
                    .ToArrayAsync();

                foreach (var campus in result)
                {
                    // With current UTC year Y, terms for year Y-7 and later are kept, so a term
                    // for Y-8 is dropped from the returned campus.
                    campus.Terms = campus.Terms.Where(a => a.Year >= DateTime.UtcNow.Year - 7).ToList();
                    // Geography is set only on the trimmed list, so dropped terms are never passed
                    // to it.
                    TermDateData.SetTermGeography(campus.Terms);
                }
                
                return result;
            }
        }

        /// <summary>
        /// Gets the corresponding campus from the database
        /// </summary>
        /// <returns>A task and requested campus</returns>
        public static async Task<DBData.Primary.Model.Campus> GetCampus(int campusId, int requestorId)
        {
            using (var ctx = new DBData.Primary.TDSContext(DBData.Primary.TDSContext.ConnectionType.Primary, false, true))
            {
                // The lookup is by campus ID alone, with no school filter, and loads the same
                // graph as ListCampus.
                var campus = await ctx.Campuses
                    .Include(a => a.Address)
                    .Include(a => a.Terms)
                    .ThenInclude(a => a.Ranges)
                    .ThenInclude(a => a.Children)
                    .FirstOrDefaultAsync(a => a.ID == campusId);
                
                // FirstOrDefaultAsync yields null for an unknown ID, in which case null is
                // returned.
                if (campus == null)
                    return null;
                // The same seven-year window as ListCampus is applied.
                campus.Terms = campus.Terms.Where(a => a.Year >= DateTime.UtcNow.Year - 7).ToList();
                TermDateData.SetTermGeography(campus.Terms);
                return campus;
            }
        }

        /// <summary>
        /// Adds the submitted collection of campuses to the database
        /// </summary>
        /// <returns>A task and the added campus</returns>
        /// <exception cref="ArgumentException">Thrown when campus limit has been exceeded</exception>
        /// <exception cref="InvalidInputException">Thrown when each campus name has less than 3 characters or the campus exists already (name comparison)</exception>
        /// <exception cref="InvalidInputException">Thrown when submission contains existing records which must be updated</exception>
        /// <exception cref="InvalidInputException">Thrown when a term is created for a year past 5 years into the future of 7 years into the past</exception>
        public static async Task<IEnumerable<DBData.Primary.Model.Campus>> AddCampus(IEnumerable<DBData.Primary.Model.Campus> items, int schoolId, int requestorId)
        {
            ///Instantitate DB Context
            using (var ctx = new DBData.Primary.TDSContext(DBData.Primary.TDSContext.ConnectionType.Primary, false, true))
            {
                /// Check campus limits for school
                var limit = await SchoolAttributeData.GetAttribute(schoolId, "CampusLimit", requestorId, 1);
                // Existing campuses are loaded only to be counted against the limit.
                var existing = await ctx.Campuses.Where(a => a.SchoolID == schoolId).ToArrayAsync();
                // With a limit of 3 and 2 existing campuses, adding 1 gives 3 and passes, while
                // adding 2 gives 4 and throws. The batch is enumerated many times below, so it
                // must yield the same objects on each pass for the stamping to reach
                // AddRangeAsync.
                if (existing.Length + items.Count() > limit)
                    throw new ArgumentException("Adding new campuses would exceed your configured limit.");

                /// Check items
                if (items.Any(a => a.ID > 0))
                    throw new InvalidInputException("Existing records cannot be added, they must be updated");

                // Every name must be non-null, since Length is read directly; "ab" is rejected and
                // "abc" passes.
                if (items.Any(a => a.Name.Length < 3))
                    throw new InvalidInputException("Each campus must have a name with at least 3 characters");

                var names = items.Select(a => a.Name).ToArray();
                // Duplicates inside the batch use default string equality, so "Main" and "main"
                // count as different names here.
                if (names.GroupBy(a => a).Any(a => a.Count() > 1))
                    throw new InvalidInputException("Each campus must have a unique name");

                /// Check name collision
                if (await ctx.Campuses.AnyAsync(a => a.SchoolID == schoolId && names.Contains(a.Name)))
                    throw new InvalidInputException("Each campus must have a unique name");

                /// Check terms
                if (items.Any(a => a.Terms.Any(b => b.Year < DateTime.Now.Year - 7 || b.Year > DateTime.Now.Year + 5)))
                    throw new InvalidInputException("Term dates can only be entered for 5 years into the future and 7 years into the past");

                // The key pairs each year with its campus name, so two campuses may share a year
                // but one campus may not define the same year twice.
                var years = items.SelectMany(a => a.Terms.Select(b => new { b.Year, CampusName = a.Name })).ToArray();
                if (years.GroupBy(a => a).Any(a => a.Count() > 1))
                    throw new InvalidInputException("There can be only one term date definition per year");

                /// Add records
                foreach (var item in items)
                {
                    // SchoolID is always taken from the parameter, overriding any submitted value.
                    item.SchoolID = schoolId;

                    // Created and edited stamps are both set to the requestor and now, and any
                    // recycled values submitted are cleared.
                    item.CreatedBy = requestorId;
                    item.CreatedOn = DateTime.UtcNow;
                    item.EditedBy = requestorId;
                    item.EditedOn = DateTime.UtcNow;
                    item.RecycledBy = null;
                    item.RecycledOn = null;

                    /// Ensure non-null address
                    if (item.Address == null)
                        item.Address = new Address();

                    /// Ensure address fields are valid
                    item.Address.Line1 = item.Address.Line1 ?? "";
                    // Null address text fields become empty strings, as Line1 does just above.
                    item.Address.Line2 = item.Address.Line2 ?? "";
                    item.Address.City = item.Address.City ?? "";
                    item.Address.Postcode = item.Address.Postcode ?? "";
                    // State and Country are overwritten with the fixed value 1 whatever the
                    // submission held.
                    item.Address.State = 1;
                    item.Address.Country = 1;

                    item.Address.CreatedBy = requestorId;
                    item.Address.CreatedOn = DateTime.UtcNow;
                    item.Address.EditedBy = requestorId;
                    item.Address.EditedOn = DateTime.UtcNow;
                    item.Address.RecycledBy = null;
                    item.Address.RecycledOn = null;

                    // Only the term rows are stamped; their ranges are left as submitted.
                    foreach (var termDates in item.Terms)
                    {
                        termDates.CreatedBy = requestorId;
                        termDates.CreatedOn = DateTime.UtcNow;
                        termDates.EditedBy = requestorId;
                        termDates.EditedOn = DateTime.UtcNow;
                        termDates.RecycledBy = null;
                        termDates.RecycledOn = null;
                    }
                }

                /// Save in DB
                await ctx.Campuses.AddRangeAsync(items);
                // One SaveChangesAsync call writes all campuses, addresses and terms, which EF
                // Core wraps in a transaction by default.
                await ctx.SaveChangesAsync();
            }
            
            /// Log action
            await Log.MultiLog(Log.Operation.Add, Log.DataType.Campus, "ID", "Name", "Name", "Name", items, requestorId);
            // The same submitted objects are returned, now carrying the school and audit values
            // set above.
            return items;
        }

        /// <summary>
        /// Updates existing campuses, their addresses and term dates from a submitted batch.
        /// Validation throws before any change is tracked. Each campus is matched to its loaded row
        /// by ID, its terms and ranges are merged, and loaded terms missing from the submission are
        /// removed unless something still links to them. Blocking reasons from all campuses are
        /// gathered and thrown together. After the save, Daily Organiser calendars of kept terms
        /// are given the new term span and their days are rebuilt.
        /// </summary>
        public static async Task<IEnumerable<DBData.Primary.Model.Campus>> UpdateCampus(IEnumerable<DBData.Primary.Model.Campus> items, int schoolId, int requestorId)
        {
            /// Check access
            await DataAccessSecurity.CheckCampusAccess(items.Select(a => a.ID), requestorId);
            // Change sets collected per campus, logged just before the save.
            var logs = new TypedLogChangeSetCollection<DBData.Primary.Model.Campus>();
            var errors = new List<string>();

            // Maps campus ID to a list of (term ID, earliest range start, latest range end) for
            // the calendar pass after the save.
            var reprocessCampusTerms = new Dictionary<int, List<Tuple<int, DateTime, DateTime>>>();

            using (var ctx = new DBData.Primary.TDSContext(DBData.Primary.TDSContext.ConnectionType.Primary, false, true))
            {
                /// Check items
                if (items.Any(a => a.ID == 0))
                    throw new InvalidInputException("New records cannot be updated, they must be added");

                if (items.Any(a => a.Name.Length < 3))
                    throw new InvalidInputException("Each campus must have a name with at least 3 characters");

                var names = items.Select(a => a.Name).ToArray();
                if (names.GroupBy(a => a).Any(a => a.Count() > 1))
                    throw new InvalidInputException("Each campus must have a unique name");

                /// Check name collision
                var collisions = await ctx.Campuses.Where(a => a.SchoolID == schoolId && names.Contains(a.Name)).ToArrayAsync();
                // A name may match only its own row. Renaming campus 1 to "B" while campus 2 holds
                // "B" throws, and so does swapping the names of two campuses in one request.
                if (collisions.Any(a => items.Any(b => b.Name == a.Name && b.ID != a.ID)))
                    throw new InvalidInputException("Each campus must have a unique name");

                /// Check terms
                if (items.Any(a => a.Terms.Any(b => b.Year < DateTime.Now.Year - 7 || b.Year > DateTime.Now.Year + 5)))
                    throw new InvalidInputException("Term dates can only be entered for 5 years into the future and 7 years into the past");

                // Term ID is kept so the database check below can tell a submitted row apart from
                // a different stored row for the same year.
                var years = items.SelectMany(a => a.Terms.Select(b => new { Year = b.Year, CampusID = a.ID, TermID = b.ID })).ToArray();
                // Grouping by campus and year rejects two terms for the same year on one campus,
                // while different campuses may share a year.
                if (years.GroupBy(a => new { a.CampusID, a.Year }).Any(a => a.Count() > 1))
                    throw new InvalidInputException("There can be only one term date definition per year");

                var yearNumbers = years.Select(a => a.Year).ToArray();
                var termCollisions = await ctx.TermDates.Where(a => yearNumbers.Contains(a.Year) && a.Campus.SchoolID == schoolId).ToArrayAsync();
                // A stored term for the same campus and year with another ID blocks the request,
                // so submitting a new term (ID 0) for a year the campus already has throws even if
                // the old term is omitted.
                if (termCollisions.Any(a => years.Any(b => b.CampusID == a.CampusID && b.Year == a.Year && b.TermID != a.ID)))
                    throw new InvalidInputException("There can be only one term date definition per year");

                /// Get daily organiser data
                var archiveGroups = await ctx.ArchiveGroups.Where(a => a.SchoolID == schoolId).ToArrayAsync();
                // These school-wide lists are loaded once and then searched in memory for each
                // term that is dropped.
                var archiveTimetables = await ctx.Archive_TDs.Where(a => a.SchoolID == schoolId).ToArrayAsync();
                var dailyOrganisers = await ctx.DO_Calendars.Where(a => a.SchoolID == schoolId).ToArrayAsync();
                var lissIntegrations = await ctx.LISSConsumptions.Where(a => a.SchoolID == schoolId).ToArrayAsync();
                var sifIntegrations = await ctx.SIFConsumptions.Where(a => a.SchoolID == schoolId).ToArrayAsync();

                /// Get campus data
                var ids = items.Select(a => a.ID).ToArray();
                // Only campuses of this school are loaded, so submitted IDs from another school
                // find no row.
                var dbItems = await ctx.Campuses
                    .Include(a => a.Address)
                    .Include(a => a.Terms)
                    .ThenInclude(a => a.Ranges)
                    .ThenInclude(a => a.Children)
                    .Where(a => a.SchoolID == schoolId && ids.Contains(a.ID))
                    .ToArrayAsync();

                foreach (var item in items)
                {
                    var dbItem = dbItems.FirstOrDefault(a => a.ID == item.ID);
                    // Items with no loaded row are skipped without error.
                    if (dbItem == null)
                        continue;

                    var changeSet = new TypedLogChangeSet<DBData.Primary.Model.Campus>(item.ID, item.Name, item.ID.ToString(), item);
                    // No Name or Logo value is assigned in this method; any copy onto the loaded
                    // row rests on LoggedChange.
                    changeSet.LoggedChange(dbItem, item, "Name");
                    changeSet.LoggedChange(dbItem, item, "Logo");

                    // Editing a campus always clears its recycled values.
                    dbItem.EditedBy = requestorId;
                    dbItem.EditedOn = DateTime.UtcNow;
                    dbItem.RecycledBy = null;
                    dbItem.RecycledOn = null;

                    var address = item.Address;
                    // The loaded campus must have an address, since its audit fields are set
                    // directly below.
                    var dbAddress = dbItem.Address;
                    changeSet.LoggedChange(dbAddress, address, "Line1");
                    changeSet.LoggedChange(dbAddress, address, "Line2");
                    changeSet.LoggedChange(dbAddress, address, "City");
                    changeSet.LoggedChange(dbAddress, address, "Postcode");
                    changeSet.LoggedChange(dbAddress, address, "State");
                    changeSet.LoggedChange(dbAddress, address, "Country");

                    dbAddress.EditedBy = requestorId;
                    dbAddress.EditedOn = DateTime.UtcNow;
                    dbAddress.RecycledBy = null;
                    dbAddress.RecycledOn = null;
                    
                    // The change set is added even when no field differs.
                    logs.Add(changeSet);

                    foreach (var term in item.Terms)
                    {
                        // The ID > 0 guard means a submitted term with ID 0 never matches and is
                        // added as a new term.
                        var matchTerm = dbItem.Terms.FirstOrDefault(a => a.ID == term.ID && term.ID > 0);
                        if (matchTerm == null)
                        {
                            term.CreatedOn = DateTime.UtcNow;
                            term.CreatedBy = requestorId;
                            term.EditedOn = DateTime.UtcNow;
                            term.EditedBy = requestorId;
                            term.RecycledOn = null;
                            term.RecycledBy = null;
                            // New terms get fresh audit stamps before being attached to the loaded
                            // campus.
                            dbItem.Terms.Add(term);
                        }
                        else
                        {
                            matchTerm.EditedOn = DateTime.UtcNow;
                            matchTerm.EditedBy = requestorId;
                            matchTerm.RecycledOn = null;
                            matchTerm.RecycledBy = null;

                            // Matched ranges are updated and unmatched ones attached before the
                            // removal pass, so a new range with ID 0 survives it because the
                            // submission also holds ID 0.
                            foreach (var range in term.Ranges)
                            {
                                var match = matchTerm.Ranges.FirstOrDefault(a => a.ID == range.ID && range.ID > 0);
                                if(match != null)
                                    TermDateData.UpdateRanges(range, match);
                                else
                                    matchTerm.Ranges.Add(range);
                            }

                            // The snapshot lets ranges be removed from the collection while
                            // looping; stored ranges absent from the submission are dropped.
                            foreach (var range in matchTerm.Ranges.ToArray())
                            {
                                if(term.Ranges.Any(a => a.ID == range.ID) == false)
                                    matchTerm.Ranges.Remove(range);
                            }
                        }
                    }

                    // Iterating a snapshot allows terms to be removed from dbItem.Terms inside the
                    // loop.
                    foreach (var dbTerm in dbItem.Terms.ToArray())
                    {
                        // A stored term with no submitted counterpart is a candidate for removal.
                        var matchTerm = item.Terms.FirstOrDefault(a => a.ID == dbTerm.ID);
                        if (matchTerm == null)
                        {
                            var linkedArchiveGroups = archiveGroups.Where(a => a.TermDatesID == dbTerm.ID);
                            var linkedArchiveGroupIDs = linkedArchiveGroups.Select(a => a.ID).ToArray();
                            var linkedArchiveTimetables = archiveTimetables.Where(a => linkedArchiveGroupIDs.Contains(a.ArchiveGroupID));

                            var linkedDailyOrganisers = dailyOrganisers.Where(a => a.TermDatesID == dbTerm.ID);
                            var linkedLissIntegrations = lissIntegrations.Where(a => a.TermDatesID == dbTerm.ID);
                            var linkedSifIntegrations = sifIntegrations.Where(a => a.TermDatesID == dbTerm.ID);

                            // Any link blocks removal; every blocking reason is recorded with the
                            // term year instead of stopping at the first.
                            if (linkedArchiveTimetables.Any() || linkedDailyOrganisers.Any() || linkedLissIntegrations.Any() || linkedSifIntegrations.Any())
                            {
                                if(linkedArchiveTimetables.Any())
                                {
                                    errors.Add($"There are published timetables linked to the {dbTerm.Year} Term Dates");
                                }

                                if (linkedDailyOrganisers.Any())
                                {
                                    errors.Add($"There are Daily Organisers linked to the {dbTerm.Year} Term Dates");
                                }

                                if (linkedLissIntegrations.Any())
                                {
                                    errors.Add($"There are LISS integrations linked to the {dbTerm.Year} Term Dates");
                                }

                                if (linkedSifIntegrations.Any())
                                {
                                    errors.Add($"There are SIF integrations linked to the {dbTerm.Year} Term Dates");
                                }
                            }
                            else
                            {
                                // Archive groups tied to the term are removed only when none of
                                // their archived timetables exist.
                                foreach(var linkedArchiveGroup in linkedArchiveGroups)
                                {
                                    ctx.ArchiveGroups.Remove(linkedArchiveGroup);
                                }

                                // The term is dropped from the campus collection, which the save
                                // then applies.
                                dbItem.Terms.Remove(dbTerm); 
                            }
                        }
                        else
                        {
                            // A submitted term that matches a stored one is queued for the
                            // calendar pass.
                            if (!reprocessCampusTerms.ContainsKey(item.ID))
                            {
                                reprocessCampusTerms.Add(item.ID, new List<Tuple<int, DateTime, DateTime>>());
                            }

                            // Each kept term must carry at least one range, since Min and Max
                            // throw on an empty sequence. Ranges starting on days 3 and 10 and
                            // ending on days 8 and 20 give the span day 3 to day 20.
                            var startDate = matchTerm.Ranges.Select(a => a.StartDate).Min();
                            var endDate = matchTerm.Ranges.Select(a => a.EndDate).Max();

                            reprocessCampusTerms[item.ID].Add(new Tuple<int, DateTime, DateTime>(matchTerm.ID, startDate, endDate));
                        }
                    }
                }

                if (errors.Any())
                {
                    // Reasons from every campus are joined by newlines and thrown before
                    // SaveChangesAsync, so none of the tracked changes are written.
                    throw new Exception(string.Join('\n', errors));
                }

                /// Log changes
                await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.Campus, logs, requestorId, ctx);

                /// Save DB
                await ctx.SaveChangesAsync();

                // This pass runs after the main save; each calendar is saved on its own, so a
                // failure here leaves the campus changes already stored.
                foreach (var entry in reprocessCampusTerms)
                {
                    foreach (var term in entry.Value)
                    {
                        // Only a calendar of this school, campus and term is moved; terms without
                        // one are skipped.
                        var linkedCalendar = await ctx.DO_Calendars.FirstOrDefaultAsync(a => a.SchoolID == schoolId && a.CampusID == entry.Key && a.TermDatesID == term.Item1);
                        if (linkedCalendar != null)
                        {
                            linkedCalendar.StartDate = term.Item2;
                            linkedCalendar.EndDate = term.Item3;
                            // The new dates are saved before the days are rebuilt from the
                            // calendar ID.
                            await ctx.SaveChangesAsync();

                            await CalendarDaysData.SetDOCalendarDays(linkedCalendar.Id);
                        }
                    }
                }
            }

            // The submitted objects are returned, not the reloaded rows.
            return items;
        }

        /// <summary>
        /// Deletes campuses of a school by ID, with their terms and archive groups. A campus still
        /// linked to archived timetables or Daily Organisers is not removed, and all such reasons
        /// are gathered and thrown together before anything is saved.
        /// </summary>
        public static async Task DeleteCampus(IEnumerable<int> itemIds, int schoolId, int requestorId)
        {
            // Access is checked for every requested ID before any data is read.
            await DataAccessSecurity.CheckCampusAccess(itemIds, requestorId);
            var errors = new List<string>();

            // Declared outside the context so the loaded campuses can still be logged after it is
            // disposed.
            IEnumerable<Campus> dbItems;
            using (var ctx = new DBData.Primary.TDSContext(DBData.Primary.TDSContext.ConnectionType.Primary, false, true))
            {
                /// Get daily organiser data
                var archiveGroups = await ctx.ArchiveGroups.Where(a => a.SchoolID == schoolId).ToArrayAsync();
                var archiveTimetables = await ctx.Archive_TDs.Where(a => a.SchoolID == schoolId).ToArrayAsync();
                var dailyOrganisers = await ctx.DO_Calendars.Where(a => a.SchoolID == schoolId).ToArrayAsync();

                // The includes load terms, ranges and five nested levels of range children, so
                // that graph is in the context when the terms are removed. IDs outside this school
                // are not loaded and are ignored.
                dbItems = await ctx.Campuses
                    .Include(a => a.Terms)
                    .ThenInclude(a => a.Ranges)
                    .ThenInclude(a => a.Children)
                    .ThenInclude(a => a.Children)
                    .ThenInclude(a => a.Children)
                    .ThenInclude(a => a.Children)
                    .ThenInclude(a => a.Children)
                    .Where(a => a.SchoolID == schoolId && itemIds.Contains(a.ID))
                    .ToArrayAsync();

                foreach (var campus in dbItems)
                {
                    // Archive groups are matched by campus here, where UpdateCampus matches them
                    // by term.
                    var linkedArchiveGroups = archiveGroups.Where(a => a.CampusID == campus.ID);
                    var linkedArchiveGroupIDs = linkedArchiveGroups.Select(a => a.ID).ToArray();
                    var linkedArchiveTimetables = archiveTimetables.Where(a => linkedArchiveGroupIDs.Contains(a.ArchiveGroupID));
                    var linkedDailyOrganisers = dailyOrganisers.Where(a => a.CampusID == campus.ID);

                    // A campus with any archived timetable or Daily Organiser is kept and each
                    // reason recorded.
                    if (linkedArchiveTimetables.Any() || linkedDailyOrganisers.Any())
                    {
                        if (linkedArchiveTimetables.Any())
                        {
                            errors.Add("There are published timetables linked to " + campus.Name);
                        }

                        if (linkedDailyOrganisers.Any())
                        {
                            errors.Add("There are Daily Organisers linked to the " + campus.Name);
                        }
                    }
                    else
                    {
                        foreach (var linkedArchiveGroup in linkedArchiveGroups)
                        {
                            ctx.ArchiveGroups.Remove(linkedArchiveGroup);
                        }

                        // Terms are removed through the context before the campus itself.
                        foreach (var term in campus.Terms)
                        {
                            ctx.TermDates.Remove(term);
                        }

                        ctx.Campuses.Remove(campus);
                    }
                }

                if (errors.Any())
                {
                    // Any blocked campus throws before the save, so no campus in the batch is
                    // deleted.
                    throw new Exception(string.Join('\n', errors));
                }

                // Reaching the save means every loaded campus was marked for removal.
                await ctx.SaveChangesAsync();
            }

            // Logging uses the campuses loaded above, which at this point are exactly those
            // deleted.
            await Log.MultiLog(Log.Operation.Delete, Log.DataType.Campus, "ID", "Name", "Name", "Name", dbItems, requestorId);
        }
    }
}
