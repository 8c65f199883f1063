/*
 * Provides static data access for room replacement records, reading, creating, updating,
 * annotating and deleting DO_RoomReplacement rows through a TDSContext on the primary connection
 * and handing them to callers wrapped in Model.Daily.RoomReplacement. Each public entry point
 * first awaits a DataAccessSecurity check against the school, the calendars or the replacement
 * ids, then opens its own context; the V3 delete can instead work inside a context the caller
 * passes in. Single-item and single-calendar overloads wrap their argument in a one-element array
 * and delegate to the plural versions, so each filter is written once. A replacement can own
 * duplicate rows linked through DuplicateRoomReplacementID: the add methods attach them to the
 * parent's InverseDuplicateRoomReplacement, the V3 update inserts or deletes them depending on the
 * room code, and RemoveDuplicateReplacement walks the duplicate chain recursively. Edits and
 * deletions are logged against the DOF id of the owning calendar.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Logging;
using ZenvaFen;
using ZenvaFen.Security.Errors;

namespace SelteRia.Business.DailyOrganiser
{
    public partial class RoomAvailabilityReplacementData
    {
        #region GetRoomReplacementCount

        /// <summary>
        /// Counts the replacements whose room availability belongs to a calendar of the given
        /// school. CountAsync runs the count in the database, so no rows are loaded.
        /// </summary>
        public static async Task<int> GetRoomReplacementCount( int schoolId, int requestorId )
        {
            await DataAccessSecurity.CheckSchoolAccess( schoolId, requestorId );
            using ( TDSContext db = new TDSContext( TDSContext.ConnectionType.Primary, false, false ) )
            {
                return await db.DO_RoomReplacements.Where( x => x.RoomAvailability.Calendar.SchoolID == schoolId ).CountAsync();
            }
        }

        #endregion

        #region GetRoomReplacement_List

        /// <summary>
        /// Returns every replacement for the school whether or not its calendar is recycled.
        /// ToArrayAsync runs inside the using block, so the query finishes before the context is
        /// disposed.
        /// </summary>
        public static async Task<IEnumerable<Model.Daily.RoomReplacement>> GetRoomReplacement_List( int schoolId,
            int requestorId )
        {
            await DataAccessSecurity.CheckSchoolAccess( schoolId, requestorId );
            using ( TDSContext db = new TDSContext( TDSContext.ConnectionType.Primary, false, false ) )
            {
                return await db.DO_RoomReplacements.Where( x => x.RoomAvailability.Calendar.SchoolID == schoolId )
                    .Select( y => new Model.Daily.RoomReplacement( y ) )
                    .ToArrayAsync();
            }
        }

        /// <summary>
        /// notRecycled chooses the side of the recycle test. For example, true keeps replacements
        /// whose calendar has a null RecycledOn. False gives (RecycledOn == null) == false, so only
        /// replacements on recycled calendars are kept.
        /// </summary>
        public static async Task<IEnumerable<Model.Daily.RoomReplacement>> GetRoomReplacement_List( int schoolId,
            bool notRecycled, int requestorId )
        {
            await DataAccessSecurity.CheckSchoolAccess( schoolId, requestorId );
            using ( TDSContext db = new TDSContext( TDSContext.ConnectionType.Primary, false, false ) )
            {
                return await db.DO_RoomReplacements
                    .Where( x => x.RoomAvailability.Calendar.SchoolID == schoolId &&
                                 (x.RoomAvailability.Calendar.RecycledOn == null) == notRecycled )
                    .Select( y => new Model.Daily.RoomReplacement( y ) ).ToArrayAsync();
            }
        }

        /// <summary>
        /// Wraps the id in a one-element array so the calendar filter lives only in
        /// GetRoomReplacement_ListForCalendars.
        /// </summary>
        public static async Task<IEnumerable<Model.Daily.RoomReplacement>> GetRoomReplacement_ListForCalendar(
            int calendarId, int requestorId )
        {
            return await GetRoomReplacement_ListForCalendars( new int[] { calendarId }, requestorId );
        }

        /// <summary>
        /// Filters with an explicit join from each replacement to its DO_RoomAvailabilities row on
        /// RoomAvailabilityID, and calendarIds.Contains becomes an IN list in SQL. The access check
        /// receives the whole array. An empty array matches no rows, so the result is empty.
        /// </summary>
        public static async Task<IEnumerable<Model.Daily.RoomReplacement>> GetRoomReplacement_ListForCalendars(
            int[] calendarIds, int requestorId )
        {
            await DataAccessSecurity.CheckCalendarAccess( calendarIds, requestorId );
            // The empty array is only a starting value; the query result replaces it.
            IEnumerable<Model.Daily.RoomReplacement> result = new Model.Daily.RoomReplacement[ 0 ];
            using ( TDSContext db = new TDSContext( TDSContext.ConnectionType.Primary, false, false ) )
            {
                result = await db.DO_RoomReplacements
                    .Join( db.DO_RoomAvailabilities, p => p.RoomAvailabilityID, q => q.Id, ( p, q ) => new { p, q } )
                    .Where( x => calendarIds.Contains( x.q.CalendarID.Value ) )
                    .Select( x => new Model.Daily.RoomReplacement( x.p ) )
                    .ToArrayAsync();
            }

            return result;
        }

        /// <summary>
        /// Single-calendar form of the one-day query; the date is passed through unchanged.
        /// </summary>
        public static async Task<IEnumerable<Model.Daily.RoomReplacement>> GetRoomReplacement_ListForCalendar(
            int calendarId, DateTime selectDate, int requestorId )
        {
            return await GetRoomReplacement_ListForCalendars( new int[] { calendarId }, selectDate, requestorId );
        }

        /// <summary>
        /// Date.Equals compares the stored Date with selectDate exactly, time of day included.
        /// Unlike GetRoomReplacement_ListForRoom, which uses date.Date, selectDate is not cut down
        /// to its day here.
        /// </summary>
        public static async Task<IEnumerable<Model.Daily.RoomReplacement>> GetRoomReplacement_ListForCalendars(
            int[] calendarIds, DateTime selectDate, int requestorId )
        {
            await DataAccessSecurity.CheckCalendarAccess( calendarIds, requestorId );
            IEnumerable<Model.Daily.RoomReplacement> result = new Model.Daily.RoomReplacement[ 0 ];
            using ( TDSContext db = new TDSContext( TDSContext.ConnectionType.Primary, false, false ) )
            {
                result = await db.DO_RoomReplacements
                    .Join( db.DO_RoomAvailabilities, p => p.RoomAvailabilityID, q => q.Id, ( p, q ) => new { p, q } )
                    .Where( x => calendarIds.Contains( x.q.CalendarID.Value ) && x.q.Date.Equals( selectDate ) )
                    .Select( x => new Model.Daily.RoomReplacement( x.p ) )
                    .ToArrayAsync();
            }

            return result;
        }

        /// <summary>
        /// Single-calendar form of the date-range query.
        /// </summary>
        public static async Task<IEnumerable<Model.Daily.RoomReplacement>> GetRoomReplacement_ListForCalendar(
            int calendarId, DateTime startDate, DateTime endDate, int requestorId )
        {
            return await GetRoomReplacement_ListForCalendars( new int[] { calendarId }, startDate, endDate,
                requestorId );
        }

        /// <summary>
        /// Both bounds are inclusive. For example, a start of 1 March and an end of 3 March, both
        /// at midnight, match rows dated 1, 2 and 3 March at midnight but not 3 March at 10:00. If
        /// startDate is later than endDate, nothing matches.
        /// </summary>
        public static async Task<IEnumerable<Model.Daily.RoomReplacement>> GetRoomReplacement_ListForCalendars(
            int[] calendarIds, DateTime startDate, DateTime endDate, int requestorId )
        {
            await DataAccessSecurity.CheckCalendarAccess( calendarIds, requestorId );
            IEnumerable<Model.Daily.RoomReplacement> result = new Model.Daily.RoomReplacement[ 0 ];
            using ( TDSContext db = new TDSContext( TDSContext.ConnectionType.Primary, false, false ) )
            {
                result = await db.DO_RoomReplacements
                    .Join( db.DO_RoomAvailabilities, p => p.RoomAvailabilityID, q => q.Id, ( p, q ) => new { p, q } )
                    .Where( x => calendarIds.Contains( x.q.CalendarID.Value ) && x.q.Date >= startDate &&
                                 x.q.Date <= endDate )
                    .Select( x => new Model.Daily.RoomReplacement( x.p ) )
                    .ToArrayAsync();
            }

            return result;
        }

        /// <summary>
        /// Narrows to one calendar, one school, one day and one replacement room code. The argument
        /// is cut down to its day with date.Date before it is compared with the stored Date.
        /// </summary>
        public static async Task<IEnumerable<Model.Daily.RoomReplacement>> GetRoomReplacement_ListForRoom(
            int schoolId, int requestorId, int calendarId, DateTime date, string roomCode )
        {
            await DataAccessSecurity.CheckSchoolAccess( schoolId, requestorId );
            using ( TDSContext db = new TDSContext( TDSContext.ConnectionType.Primary, false, false ) )
            {
                return await db.DO_RoomReplacements
                    .Where( x => x.RoomAvailability.CalendarID == calendarId &&
                                 x.RoomAvailability.Calendar.SchoolID == schoolId &&
                                 x.RoomAvailability.Date == date.Date &&
                                 x.ReplacementRoomCode == roomCode )
                    .Select( y => new Model.Daily.RoomReplacement( y ) ).ToArrayAsync();
            }
        }

        /// <summary>
        /// Runs the update-level access check on this single id even though it only reads.
        /// FirstOrDefaultAsync returns null when no row has the id.
        /// </summary>
        public static async Task<Model.Daily.RoomReplacement> GetRoomReplacement( int itemId, int requestorId )
        {
            await DataAccessSecurity.ValidateAccessToRoomAvailabilityReplacementForUpdateAsync( itemId, requestorId );
            using ( TDSContext db = new TDSContext( TDSContext.ConnectionType.Primary, false, false ) )
            {
                return await db.DO_RoomReplacements.Where( a => a.Id.Equals( itemId ) )
                    .Select( a => new Model.Daily.RoomReplacement( a ) ).FirstOrDefaultAsync();
            }
        }

        /// <summary>
        /// Builds an unsaved replacement in memory and does not touch the database. Id 0 marks it
        /// as new: UpdateRoomReplacements_V3 rejects such items, so they must go through the add
        /// methods. The creation and edit stamps are both set to now and the requestor.
        /// </summary>
        public static Model.Daily.RoomReplacement GetNewRoomReplacement( string name, int requestorId )
        {
            return new Model.Daily.RoomReplacement( new DO_RoomReplacement()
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
            } );
        }

        #endregion

        #region AddRoomReplacement

        /// <summary>
        /// Sends the item as a one-element batch with no file type or file id. Because one item
        /// always yields one result entry, FirstOrDefault returns that item's wrapper.
        /// </summary>
        public static async Task<Model.Daily.RoomReplacement> AddRoomReplacement( Model.Daily.RoomReplacement item, int schoolId, int requestorId )
        {
            return ( await AddRoomReplacements( new Model.Daily.RoomReplacement[] { item }, schoolId, null, null, requestorId ) ).FirstOrDefault();
        }

        /// <summary>
        /// Adds each item's entity to the context, then adds each of its Duplicates and links them
        /// through the parent's InverseDuplicateRoomReplacement, so EF Core fills in their
        /// DuplicateRoomReplacementID from the parent key at save. Only top-level items appear in
        /// the result. Audit fields stay as supplied, and item.Duplicates is enumerated without a
        /// null check. An empty input returns an empty list without opening a context.
        /// </summary>
        public static async Task<IEnumerable<Model.Daily.RoomReplacement>> AddRoomReplacements( IEnumerable<Model.Daily.RoomReplacement> items, int schoolId, ImportExport.FileType? fileType, int? fileId, int requestorId )
        {
            await DataAccessSecurity.CheckSchoolAccess( schoolId, requestorId );
            List<Model.Daily.RoomReplacement> result = new List<Model.Daily.RoomReplacement>();
            if ( items.Any() )
            {
                using ( TDSContext db = new TDSContext( TDSContext.ConnectionType.Primary, false, false ) )
                {
                    foreach ( Model.Daily.RoomReplacement item in items )
                    { 
                        DO_RoomReplacement temp = item.RoomReplacementData;
                        db.DO_RoomReplacements.Add( temp );
                        // The wrapper is built before the save, so it holds the pre-insert ids
                        // until RefreshIDs runs.
                        result.Add( new Model.Daily.RoomReplacement( temp ) );
                        foreach ( Model.Daily.RoomReplacement dupe in item.Duplicates )
                        {
                            DO_RoomReplacement demp = dupe.RoomReplacementData;
                            temp.InverseDuplicateRoomReplacement.Add( demp );
                            db.DO_RoomReplacements.Add( demp );
                        }
                    }
                    // A DbUpdateConcurrencyException from the save is caught and execution goes on
                    // to RefreshIDs. Any other exception propagates.
                    try
                    {
                        await db.SaveChangesAsync();
                    }
                    catch ( DbUpdateConcurrencyException )
                    {
                    }

                    // Runs after SaveChangesAsync, when EF Core has written the database-generated
                    // keys back into the tracked entities.
                    foreach ( Model.Daily.RoomReplacement item in result )
                    {
                        item.RefreshIDs();
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Differs from AddRoomReplacements in three ways. It overwrites the creation and edit
        /// stamps of the top-level entities with the requestor and the current time. It accepts a
        /// null Duplicates collection. Its RefreshIDs loop sits inside the try, so the loop is
        /// skipped when a concurrency exception is caught. UpdateRoomReplacements_V3 uses it to
        /// insert duplicates.
        /// </summary>
        public static async Task<IEnumerable<Model.Daily.RoomReplacement>> AddRoomReplacements_V3( IEnumerable<Model.Daily.RoomReplacement> items, int schoolId, ImportExport.FileType? fileType, int? fileId, int requestorId )
        {
            await DataAccessSecurity.CheckSchoolAccess( schoolId, requestorId );
            List<Model.Daily.RoomReplacement> result = new List<Model.Daily.RoomReplacement>();
            if ( items.Any() )
            {
                using ( TDSContext db = new TDSContext( TDSContext.ConnectionType.Primary, false, false ) )
                {
                    foreach ( Model.Daily.RoomReplacement item in items )
                    {
                        DO_RoomReplacement temp = item.RoomReplacementData;
                        // Only the parent is stamped; duplicate entities keep whatever audit
                        // values they arrive with.
                        temp.CreatedBy = requestorId;
                        temp.CreatedOn = DatesAndTimes.Now;
                        temp.EditedBy = requestorId;
                        temp.EditedOn = DatesAndTimes.Now;
                        db.DO_RoomReplacements.Add( temp );                        
                        result.Add( new Model.Daily.RoomReplacement( temp ) );
                        if ( item.Duplicates != null )
                        {
                            foreach ( Model.Daily.RoomReplacement dupe in item.Duplicates )
                            {
                                DO_RoomReplacement demp = dupe.RoomReplacementData;
                                temp.InverseDuplicateRoomReplacement.Add( demp );
                                db.DO_RoomReplacements.Add( demp );
                            }
                        }
                    }

                    try
                    {
                        await db.SaveChangesAsync();
                        foreach ( Model.Daily.RoomReplacement item in result ) item.RefreshIDs();
                    }
                    catch ( DbUpdateConcurrencyException )
                    {
                    }
                }
            }

            return result;
        }

        #endregion

        #region UpdateRoomReplacement

        /// <summary>
        /// Sends the item as a one-element batch to UpdateRoomReplacements, with no file type or
        /// file id, and returns the first result.
        /// </summary>
        public static async Task<Model.Daily.RoomReplacement> UpdateRoomReplacement( int calendarId, Model.Daily.RoomReplacement item, int requestorId )
        {
            return ( await UpdateRoomReplacements( calendarId, new Model.Daily.RoomReplacement[] { item }, null, null, requestorId ) ).FirstOrDefault();
        }

        /// <summary>
        /// Validates every id before any work, then processes each item in one context. The steps
        /// per item: reject new items, find the DOF and school ids, record a change set, pass the
        /// listed properties to LoggedChange, stamp the edit, and handle duplicates. The log and
        /// the main save happen once, after the loop. items is enumerated several times, so it
        /// should be a stable collection.
        /// </summary>
        public static async Task<IEnumerable<Model.Daily.RoomReplacement>> UpdateRoomReplacements_V3( IEnumerable<Model.Daily.RoomReplacement> items, ImportExport.FileType? fileType, int? fileId, int requestorId, bool updateStats = true )
        {
            await DataAccessSecurity.ValidateAccessToRoomAvailabilityReplacementForUpdateAsync( items.Select( p => p.ID ).ToArray(), requestorId );
            List<Model.Daily.RoomReplacement> result = new List<Model.Daily.RoomReplacement>();
            if ( items.Any() )
            {
                int? dofId = null;
                int? schoolId = null;
                Dictionary<int, List<DateTime>> calendarIds = new Dictionary<int, List<DateTime>>();
                using ( TDSContext db = new TDSContext( TDSContext.ConnectionType.Primary, false, false ) )
                {
                    TypedLogChangeSetCollection<Model.Daily.RoomReplacement> logs = new TypedLogChangeSetCollection<Model.Daily.RoomReplacement>() ;
                    foreach ( Model.Daily.RoomReplacement item in items )
                    {
                        // Throwing here drops the pending changes in this context. Duplicate
                        // inserts or deletes already done for earlier items ran in their own
                        // contexts and have already been saved.
                        if ( item.ID == 0 )
                            throw new InvalidInputException( "A new room availability replacement cannot be updated, it must be inserted" );
                        // The calendar is looked up from the incoming item. If no calendar
                        // matches, the stored row's calendar supplies the ids below. dofId and
                        // schoolId are overwritten on each pass, so the log call after the loop
                        // receives the values from the last item.
                        DO_Calendar calendar = await db.DO_Calendars.FirstOrDefaultAsync( a => a.Id == item.CalendarID );
                        dofId = calendar?.DOFID;
                        schoolId = calendar?.SchoolID;
                        // FirstAsync throws InvalidOperationException when no row has the id.
                        DO_RoomReplacement dItem = await db.DO_RoomReplacements.FirstAsync( a => a.Id == item.ID );
                        if ( ! dofId.HasValue )
                        {
                            dofId = dItem.RoomAvailability.Calendar.DOFID;
                            schoolId = dItem.RoomAvailability.Calendar.SchoolID;
                        }
                        // The item id serves as the key and as both label strings, and the file
                        // type is fixed to DOF.
                        TypedLogChangeSet<Model.Daily.RoomReplacement> changeSet = new TypedLogChangeSet<Model.Daily.RoomReplacement>( item.ID,
                                item.ID.ToString(), item.ID.ToString(), item , ImportExport.FileType.DOF, dofId, schoolId );
                        logs.Add( changeSet );
                        // Builds a map from each edited row's calendar id to the distinct
                        // availability dates touched. The double check keeps each calendar key and
                        // each date only once.
                        if ( ! calendarIds.ContainsKey( (int) dItem.RoomAvailability.CalendarID ) ) calendarIds.Add( (int) dItem.RoomAvailability.CalendarID, new List<DateTime>());
                        if ( ! calendarIds[ (int) dItem.RoomAvailability.CalendarID ].Contains( dItem.RoomAvailability.Date )) calendarIds[ (int) dItem.RoomAvailability.CalendarID ].Add( dItem.RoomAvailability.Date  );
                        // Each call receives the stored entity, the incoming item and a property
                        // name. Only these six properties are passed, so the creation and recycle
                        // fields are not among them.
                        changeSet.LoggedChange( dItem, item, "RoomAvailabilityID" , "RoomAvailabilityID" );
                        changeSet.LoggedChange( dItem, item, "DuplicateRoomReplacementID", "DuplicateRoomReplacementID" );
                        changeSet.LoggedChange( dItem, item, "GroupRowID" );
                        changeSet.LoggedChange( dItem, item, "ReplacementRoomCode");
                        changeSet.LoggedChange( dItem, item, "NotRequired" );
                        changeSet.LoggedChange( dItem, item, "Notes" );
                        // The edit stamp goes onto the tracked entity and is saved by the
                        // SaveChangesAsync after the loop.
                        dItem.EditedOn = DatesAndTimes.Now;
                        dItem.EditedBy = requestorId;
                        result.Add( new Model.Daily.RoomReplacement( dItem ) );
                        // A non-empty ReplacementRoomCode inserts the item's Duplicates as new
                        // rows; a null or empty code deletes them by id. For example, code "R12"
                        // with two duplicates adds two rows, while code "" removes both ids.
                        if ( item.Duplicates != null && item.Duplicates.Any() )
                        {
                            if ( item.ReplacementRoomCode?.Length > 0 )
                            {
                                // schoolId.Value needs one of the two lookups above to have
                                // supplied a school. The inserted rows are saved right away in
                                // AddRoomReplacements_V3's own context.
                                List<Model.Daily.RoomReplacement> duplicates =
                                    ( await AddRoomReplacements_V3( item.Duplicates, schoolId.Value, null, null,
                                        requestorId ) ).ToList();
                                // Adds an inserted duplicate to the result only when no entry
                                // already has the same ID.
                                duplicates.ForEach(a =>
                                {
                                    if (! result.Any(x => x.ID == a.ID ) )
                                        result.Add(a);
                                } );
                            }
                            else
                                await DeleteRoomReplacements_V3(
                                    item.Duplicates.Select( x => x.ID ).ToArray(), requestorId );
                        }
                    }

                    // Receives the same context and is awaited before SaveChangesAsync. It uses
                    // the school id left by the last item processed.
                    await Log.LogTypedChangeSet( Log.Operation.Edit, Log.DataType.RoomReplacement, fileType, fileId, logs, requestorId, schoolId, db );
                    await db.SaveChangesAsync();
                    // Runs after the save, when the tracked entities hold their database-assigned
                    // keys.
                    foreach ( Model.Daily.RoomReplacement item in result ) item.RefreshIDs();
                }
            }
            return result;
        }
        #endregion
        #region AssignReplacementRoom

        /// <summary>
        /// Removes a replacement's whole duplicate chain depth-first. It loads the rows whose
        /// DuplicateRoomReplacementID is this replacement's Id and recurses into each one before
        /// removing it. For example, with A→B→C, calling it on A recurses into B, which removes C
        /// before B is removed. Nothing is saved here, so the caller must call SaveChangesAsync on
        /// db.
        /// </summary>
        private static async Task RemoveDuplicateReplacement( DO_RoomReplacement replacement, IEnumerable<string> roomCodes, TDSContext db )
        {
            List<DO_RoomReplacement> duplicates = await db.DO_RoomReplacements
                .Where( a => a.DuplicateRoomReplacementID == replacement.Id ).ToListAsync();
            // Copies roomCodes so the caller's sequence is never changed. Each recursion level
            // makes its own copy, so codes gathered deeper down do not reach the levels above.
            List<string> codes = roomCodes.ToList();
            foreach ( DO_RoomReplacement duplicate in duplicates )
            {
                
                await RemoveDuplicateReplacement( duplicate, codes, db );
                // Collects each duplicate's non-empty room code without repeats.
                if ( duplicate.ReplacementRoomCode?.Length > 0 && !codes.Contains( duplicate.ReplacementRoomCode ) )
                    codes.Add( duplicate.ReplacementRoomCode );
                db.DO_RoomReplacements.Remove( duplicate );
            }
        }
        #endregion

        #region AssignNote

        /// <summary>
        /// Finds the replacement through an inner join to its availability row, so a replacement
        /// with no matching availability is not found. The query runs synchronously with
        /// FirstOrDefault, and the save is awaited.
        /// </summary>
        public static async Task<string> AssignNote( int calendarId, DateTime date, int replacementId, string note,
            int requestorId )
        {
            await DataAccessSecurity.ValidateAccessToRoomAvailabilityReplacementForUpdateAsync( new int[] { replacementId }, requestorId );
            using ( TDSContext db = new TDSContext( TDSContext.ConnectionType.Primary, false, false ) )
            {
                DO_RoomReplacement item = db.DO_RoomReplacements
                    .Join( db.DO_RoomAvailabilities, p => p.RoomAvailabilityID, abs => abs.Id, ( rp, abs ) => new { rp, abs } )
                    .Where( x => x.rp.Id == replacementId )
                    .Select( x => x.rp )
                    .FirstOrDefault();

                // An empty string tells the caller that nothing was changed, either because the
                // row was missing or because it is Obsolete.
                if ( item == null || item.Obsolete )
                    return "";
                item.Notes = note;
                await db.SaveChangesAsync();
                // Returns the stored note, which is null when null was passed.
                return item.Notes;
            }
        }
        #endregion

        #region DeleteReplacementRoom

        /// <summary>
        /// Checks update access to repId, then hands the work to AssignReplacementRoom with a null
        /// room code, passing allInComp through unchanged.
        /// </summary>
        public static async Task DeleteReplacementRoom( int calendarId, DateTime date, int repId, bool allInComp,
            int requestorId )
        {
            await DataAccessSecurity.ValidateAccessToRoomAvailabilityReplacementForUpdateAsync( new int[] { repId }, requestorId );
            await AssignReplacementRoom( calendarId, date, repId, null, allInComp, requestorId );
        }
        #endregion
        #region DeleteRoomReplacement

        /// <summary>
        /// Wraps the single id in a one-element array.
        /// </summary>
        public static async Task DeleteRoomReplacement( int itemId, int requestorId )
        {
            await DeleteRoomReplacements( new int[] { itemId }, requestorId );
        }

        /// <summary>
        /// Loads the matching rows in one query, keeping a model snapshot of each for the log. It
        /// removes them all with one SaveChangesAsync. Ids with no row are ignored. The log is
        /// written only after the context is disposed, so a failed save means nothing is logged.
        /// </summary>
        public static async Task DeleteRoomReplacements( IEnumerable<int> itemIds, int requestorId)
        {
            await DataAccessSecurity.ValidateAccessToRoomAvailabilityReplacementForUpdateAsync( itemIds, requestorId );
            int? dofId = null;
            DO_RoomReplacement[] items = new DO_RoomReplacement[ 0 ]; 
            List<Model.Daily.RoomReplacement> oldValues = new List<Model.Daily.RoomReplacement>();
            using ( TDSContext db = new TDSContext( TDSContext.ConnectionType.Primary, false, false ) )
            {
                items = await db.DO_RoomReplacements.Where( a => itemIds.Contains( a.Id ) ).ToArrayAsync();
                foreach ( DO_RoomReplacement item in items )
                {
                    oldValues.Add( new Model.Daily.RoomReplacement( item ) );
                    // The DOF lookup repeats only until it gives a non-null DOFID. If the first
                    // item's calendar has no DOFID, the next item is tried.
                    if ( !dofId.HasValue )
                        dofId = await db.DO_RoomAvailabilities
                            .Join( db.DO_Calendars, a => a.CalendarID, b => b.Id, ( a, b ) => new { a, b } )
                            .Where( x => x.a.Id.Equals( item.RoomAvailabilityID ) )
                            .Select( x => x.b.DOFID )
                            .FirstOrDefaultAsync();
                }
                db.DO_RoomReplacements.RemoveRange( items );
                await db.SaveChangesAsync();
            }

            await Log.MultiLog( Log.Operation.Delete, Log.DataType.RoomReplacement, ImportExport.FileType.DOF, dofId, "ID",
                "{ReplacementRoomCode}", "ReplacementRoomCode", "TimeframeOrderNo", oldValues.ToArray(), requestorId );
        }
        

        /// <summary>
        /// With no db argument, this method creates the context, saves and disposes it. With a
        /// caller's context, it only marks the rows removed and hands that context to the log,
        /// leaving the save and disposal to the caller.
        /// </summary>
        public static async Task DeleteRoomReplacements_V3( IEnumerable<int> itemIds, int requestorId, TDSContext db = null )
        {
            await DataAccessSecurity.ValidateAccessToRoomAvailabilityReplacementForUpdateAsync( itemIds, requestorId );
            int? dofId = null;
            DO_RoomReplacement[] items = new DO_RoomReplacement[ 0 ];
            List<Model.Daily.RoomReplacement> oldValues = new List<Model.Daily.RoomReplacement>();
            Dictionary<int, List<DateTime>> calendarIds = new Dictionary<int, List<DateTime>>();
            TDSContext context = db ?? new TDSContext( TDSContext.ConnectionType.Primary, false, false );
            int count = 5; // 5 attempts give other threads on other servers a chance to finish.
            bool complete = false;
            // count is decremented in the finally block, so successful attempts use it up too. If
            // every attempt raises a concurrency exception, the loop ends at zero and the method
            // returns without throwing.
            while (!complete && count > 0)
            {
                try
                {
                    // The rows are queried again on each attempt, so a retry sees any rows other
                    // writers have already removed.
                    items = await context.DO_RoomReplacements.Where(p => itemIds.Contains(p.Id)).ToArrayAsync();
                    foreach (DO_RoomReplacement item in items)
                    {
                        // Records each row's calendar and date without repeats, reading
                        // CalendarID.Value from the availability navigation.
                        if (!calendarIds.ContainsKey(item.RoomAvailability.CalendarID.Value)) calendarIds.Add(item.RoomAvailability.CalendarID.Value, new List<DateTime>());
                        if (!calendarIds[item.RoomAvailability.CalendarID.Value].Contains(item.RoomAvailability.Date)) calendarIds[item.RoomAvailability.CalendarID.Value].Add(item.RoomAvailability.Date);
                        oldValues.Add(new Model.Daily.RoomReplacement(item));
                        if (!dofId.HasValue)
                            dofId = await context.DO_RoomAvailabilities
                                .Join(context.DO_Calendars, a => a.CalendarID, b => b.Id, (a, b) => new { a, b })
                                .Where(x => x.a.Id.Equals(item.RoomAvailabilityID))
                                .Select(x => x.b.DOFID)
                                .FirstOrDefaultAsync();
                    }

                    context.DO_RoomReplacements.RemoveRange(items);
                    // The log is passed the same context and runs before the save.
                    await Log.MultiLog(Log.Operation.Delete, Log.DataType.RoomReplacement, ImportExport.FileType.DOF, dofId,
                        "ID", "{ReplacementRoomCode}", "ReplacementRoomCode", "TimeframeOrderNo", oldValues.ToArray(),
                        requestorId, context);
                    // Only a context this method created is saved and disposed here.
                    if (db == null)
                        await context.SaveChangesAsync();
                    if (db == null)
                        context.Dispose();
                    complete = true;
                    items = new DO_RoomReplacement[0];
                }
                catch (DbUpdateConcurrencyException)
                {
                }
                finally
                {
                    count--;
                }
            }
        }
        #endregion

    }
}
