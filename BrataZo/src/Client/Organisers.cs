/*
 * Forwards organiser requests from client code to the remote organiser service through a generated
 * OrganisersClient proxy. It covers activities and their parts, calendars and day edits, reason
 * lists, absences and replacements, cancellations, and the read-only data bundles used for export.
 * The class has no fields, so one call never depends on another and the class itself imposes no
 * order of calls. Every request builds its own wrapper, awaits one proxy operation and hands back
 * what that operation produced. Most methods pass their arguments straight through. A few change
 * them first: some wrap collections and flags into a payload object, some reorder arguments to fit
 * the proxy signature, one parses string dictionary keys into DateTime, and one writes a timeframe
 * into option objects the caller owns before sending them.
 */
using BrataZo.Services;
using LessonCancellation = SelteRia.Model.Daily.LessonCancellation;

namespace BrataZo.Client
{
    /// <summary>
    /// Static client-side wrappers over the remote organiser service. Every method opens its own
    /// ServicesClient, makes exactly one awaited service call inside the using block, and returns
    /// that call's result as received. No method catches exceptions, so service and transport
    /// failures reach the caller unchanged.
    /// </summary>
    public class Organisers
    {
        #region TIMETABLE BUNDLE

        /// <summary>
        /// Returns the lesson digest rows for one calendar on one date. These are the same element
        /// type that GetDigestData returns, but they come from a separate service operation.
        /// </summary>
        public static async Task<ICollection<LessonDigest>> GetTimetableBundleData(int calendarId, DateTime date)
        {
            // bundle collection
            ICollection<LessonDigest> result;

            // get bundle collection
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The call is awaited inside the using block, so the client is disposed only after
                // the response arrives. Returning the bare Task from inside the block would let
                // disposal run while the call is still in flight.
                result = await client.GetClient().Organisers_GetTimetableBundleDataAsync(calendarId, date);
            }

            // return result
            return result;
        }

        #endregion TIMETABLE BUNDLE

        #region ACTIVITIES MANAGEMENT

        #region BulletinMessage

        /// <summary>
        /// Lists the bulletin messages for one calendar id. The List built on the next line is only
        /// a starting value. On success the proxy's collection replaces it, and on failure the
        /// exception leaves the method before the return, so the empty list from here never reaches
        /// a caller.
        /// </summary>
        public static async Task<ICollection<BulletinMessage>> BulletinMessage_List(int calendarId)
        {
            ICollection<BulletinMessage> result = new List<BulletinMessage>();
            // get items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The proxy's return value is assigned directly, so the caller gets exactly the
                // collection the proxy produced, including null if that is what comes back.
                // Nothing here sorts, filters or copies it.
                result = await client.GetClient().Organisers_BulletinMessage_ListAsync(calendarId);

            }

            // return result
            return result;
        }
        /// <summary>
        /// Asks the service for a new bulletin message instead of building one locally. The object
        /// constructed on the next line is replaced once the await completes, so any initial values
        /// the caller sees come from the service and not from the parameterless constructor.
        /// </summary>
        public static async Task<BulletinMessage> BulletinMessage_New()
        {
            BulletinMessage result = new BulletinMessage();
            // get items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // Takes no arguments, so the service decides everything about the new object. The
                // result is assigned inside the using block, which keeps the wrapper alive until
                // the response has arrived.
                result = await client.GetClient().Organisers_BulletinMessage_NewAsync();

            }

            // return result
            return result;
        }
        /// <summary>
        /// Fetches one bulletin message by item id. The id is not checked here, so zero or a
        /// negative value goes to the service as is. What happens for an id with no record is
        /// whatever the service returns or throws.
        /// </summary>
        public static async Task<BulletinMessage> BulletinMessage_Get(int itemId)
        {
            BulletinMessage result = new BulletinMessage();
            // get items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // If the proxy throws, the exception travels through the using block, the wrapper
                // is still disposed, and the caller receives the exception when it awaits the
                // returned Task.
                result = await client.GetClient().Organisers_BulletinMessage_GetAsync(itemId);

            }

            // return result
            return result;
        }
        /// <summary>
        /// Adds the given bulletin messages under the calendar and returns the collection the
        /// service sends back.
        /// </summary>
        public static async Task<ICollection<BulletinMessage>> BulletinMessage_Add(int calendarId, ICollection<BulletinMessage> items)
        {
            // result
            ICollection<BulletinMessage> result = new BulletinMessage[] { };

            // add items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // Nothing here writes the service's results back into the items argument. A caller
                // that needs the saved state, such as ids assigned on add, has to use the returned
                // collection rather than its own input.
                result = await client.GetClient().Organisers_BulletinMessage_AddAsync(calendarId, items);

            }

            // return result
            return result;
        }
        /// <summary>
        /// Unlike BulletinMessage_Add, the update takes no calendar id and forwards only the items.
        /// An empty or null collection is not caught here and goes to the proxy unchanged.
        /// </summary>
        public static async Task<ICollection<BulletinMessage>> BulletinMessage_Update(ICollection<BulletinMessage> items)
        {
            // result
            ICollection<BulletinMessage> result = new BulletinMessage[] { };

            // update items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The empty array set as the starting value is replaced by the proxy's result, so
                // the caller never receives that array on a successful call.
                result = await client.GetClient().Organisers_BulletinMessage_UpdateAsync(items);

            }

            // return result
            return result;
        }
        #endregion

        #region CalendarActivity

        /// <summary>
        /// Lists the activities of one calendar. The empty array used as the starting value is not
        /// returned on the normal path, because the awaited assignment inside the using block
        /// always runs before the return when no exception occurs.
        /// </summary>
        public static async Task<ICollection<CalendarActivity>> CalendarActivity_List(int calendarId)
        {
            // result collection
            ICollection<CalendarActivity> result = new CalendarActivity[] { };

            // get items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // Only the calendar id is sent. No date or type narrows the request here;
                // CalendarActivity_ListForType and CalendarActivity_ListForCalendar send those
                // extra filters.
                result = await client.GetClient().Organisers_CalendarActivity_ListAsync(calendarId);
            }

            // return 
            return result;
        }
        /// <summary>
        /// Narrows a calendar's activity list by an integer type code. The type value is forwarded
        /// without a range check, and its meaning is set by the service rather than here.
        /// </summary>
        public static async Task<ICollection<CalendarActivity>> CalendarActivity_ListForType(int calendarId, int type)
        {
            // result collection
            ICollection<CalendarActivity> result = new CalendarActivity[] { };

            // get items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // Both integers go to the proxy in the order received, calendar first and type
                // second. Both are int, so the compiler cannot catch a call site that swaps them.
                result = await client.GetClient().Organisers_CalendarActivity_ListForTypeAsync(calendarId, type);
            }

            // return 
            return result;
        }
        /// <summary>
        /// This calls a different proxy operation from CalendarActivity_List and adds a date
        /// argument, so the two are not interchangeable: only this one sends a date to the service.
        /// </summary>
        public static async Task<ICollection<CalendarActivity>> CalendarActivity_ListForCalendar(int calendarId, DateTime date)
        {
            // result collection
            ICollection<CalendarActivity> result = new CalendarActivity[] { };

            // get items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The DateTime is passed with its time part and Kind unchanged. Any trimming to a
                // plain calendar day has to happen before the call or on the service.
                result = await client.GetClient().Organisers_CalendarActivity_ListForCalendarAsync(calendarId, date);
            }

            // return 
            return result;
        }
        /// <summary>
        /// Returns a single activity by id. The locally constructed CalendarActivity is overwritten
        /// once the await succeeds. If the await fails, the method throws instead of returning it,
        /// so callers never get that placeholder.
        /// </summary>
        public static async Task<CalendarActivity> CalendarActivity_Get(int itemId)
        {
            // result item
            CalendarActivity result = new CalendarActivity();

            // get items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The id goes to the proxy unvalidated. The returned object is the proxy's own
                // instance and is handed back without changes.
                result = await client.GetClient().Organisers_CalendarActivity_GetAsync(itemId);
            }

            // return 
            return result;
        }
        /// <summary>
        /// Gets a new activity object from the service rather than from the local constructor, so
        /// whatever initial values the service assigns are kept in what the caller receives.
        /// </summary>
        public static async Task<CalendarActivity> CalendarActivity_New()
        {
            // result item
            CalendarActivity result = new CalendarActivity();

            // get items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The locally built activity exists only so that result has a value before the
                // await, and the awaited assignment always replaces it.
                result = await client.GetClient().Organisers_CalendarActivity_NewAsync();
            }

            // return 
            return result;
        }
        /// <summary>
        /// Only the items are sent to the service. The wasReorder argument takes no part in the
        /// call.
        /// </summary>
        public static async Task<ICollection<CalendarActivity>> CalendarActivity_Update(ICollection<CalendarActivity> items, bool wasReorder = false)
        {
            // result collection
            ICollection<CalendarActivity> result = new CalendarActivity[] { };

            // update items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // Only items reaches the proxy. The collection returned in place of the empty
                // starting array is exactly what the service produced for this update.
                result = await client.GetClient().Organisers_CalendarActivity_UpdateAsync(items);
            }

            // return 
            return result;
        }
        /// <summary>
        /// Deletes one activity by id and returns no value. The Task completes only after the proxy
        /// call finishes, so awaiting it shows the call ended without throwing. An error surfaces
        /// at that await.
        /// </summary>
        public static async Task CalendarActivity_Delete(int id)
        {
            // delete item
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // Because the proxy call is awaited inside the using block, the delete request has
                // completed, or failed, before the wrapper is disposed.
                await client.GetClient().Organisers_CalendarActivity_DeleteAsync(id);
            }

            // return
            return;
        }
        /// <summary>
        /// Sends the activity to the bulk-save operation. The first argument is a fixed literal, so
        /// callers cannot choose it.
        /// </summary>
        public static async Task CalendarActivity_BulkSave(CalendarActivity activity)
        {
            // save item
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                await client.GetClient().Organisers_CalendarActivity_BulkSaveAsync("", activity);
            }

            // return 
            return;
        }

        #endregion

        #region CalendarActivityDay

        /// <summary>
        /// Lists the activity days stored under a calendar. No date is sent;
        /// CalendarActivityDay_ListByDate adds one.
        /// </summary>
        public static async Task<ICollection<CalendarActivityDay>> CalendarActivityDay_List(int calendarId)
        {
            // result collection
            ICollection<CalendarActivityDay> result = new CalendarActivityDay[] { };

            // get items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The calendar id is the only argument. Whatever rows the service sends back are
                // returned unchanged.
                result = await client.GetClient().Organisers_CalendarActivityDay_ListAsync(calendarId);
            }

            // return 
            return result;
        }
        /// <summary>
        /// Sends the calendar id and the selected date. The full DateTime, with its time of day and
        /// Kind, goes to the proxy unchanged, so callers that mean a whole day should pass a value
        /// the service treats as such.
        /// </summary>
        public static async Task<ICollection<CalendarActivityDay>> CalendarActivityDay_ListByDate(int calendarId, DateTime selectedDate)
        {
            // result collection
            ICollection<CalendarActivityDay> result = new CalendarActivityDay[] { };

            // get items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // Both arguments keep their order from the signature, calendar first and date
                // second, which matches the proxy call.
                result = await client.GetClient().Organisers_CalendarActivityDay_ListByDateAsync(calendarId, selectedDate);
            }

            // return 
            return result;
        }
        /// <summary>
        /// Fetches the days for a set of activity ids in one call rather than one call per
        /// activity.
        /// </summary>
        public static async Task<ICollection<CalendarActivityDay>> CalendarActivityDay_ListForActivities(ICollection<int> activityIds)
        {
            // result collection
            ICollection<CalendarActivityDay> result = new CalendarActivityDay[] { };

            // get items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The id collection is forwarded as is. An empty collection is still sent rather
                // than handled locally, so the call is made even when there is nothing to look up.
                result = await client.GetClient().Organisers_CalendarActivityDay_ListForActivitiesAsync(activityIds);
            }

            // return 
            return result;
        }
        /// <summary>
        /// Fetches one activity day by its record id. Whether a missing id yields null or an
        /// exception depends on the service, since nothing here checks the result.
        /// </summary>
        public static async Task<CalendarActivityDay> CalendarActivityDay_Get(int itemId)
        {
            // result item
            CalendarActivityDay result = new CalendarActivityDay();

            // get items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The returned day object replaces the locally constructed one and is passed back
                // without changes.
                result = await client.GetClient().Organisers_CalendarActivityDay_GetAsync(itemId);
            }

            // return 
            return result;
        }
        /// <summary>
        /// The plural Days in the name matches the proxy operation. It takes a calendar and a date
        /// like CalendarActivityDay_ListByDate but calls a separate operation, so the two can
        /// return different rows for the same arguments.
        /// </summary>
        public static async Task<ICollection<CalendarActivityDay>> CalendarActivityDays_WithRoomsForCalendar(int calendarId, DateTime date)
        {
            // result collection
            ICollection<CalendarActivityDay> result = new CalendarActivityDay[] { };

            // get items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The calendar id and date are forwarded unchanged. The result replaces the empty
                // starting array only when the call succeeds.
                result = await client.GetClient().Organisers_CalendarActivityDays_WithRoomsForCalendarAsync(calendarId, date);
            }

            // return 
            return result;
        }

        #endregion

        #region CalendarActivityTimeframe

        /// <summary>
        /// Lists the activity timeframes for one calendar. CalendarActivityTimeframe_ListForDays
        /// offers the other route, loading only the timeframes for given day ids.
        /// </summary>
        public static async Task<ICollection<CalendarActivityTimeframe>> CalendarActivityTimeframe_List(int calendarId)
        {
            // result collection
            ICollection<CalendarActivityTimeframe> result = new CalendarActivityTimeframe[] { };

            // get items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The calendar id is the only argument sent to the proxy.
                result = await client.GetClient().Organisers_CalendarActivityTimeframe_ListAsync(calendarId);
            }

            // return 
            return result;
        }
        /// <summary>
        /// Loads timeframes for a set of activity day ids in one call. The ids are not
        /// de-duplicated here, so a repeated id is sent as many times as it appears in the
        /// collection.
        /// </summary>
        public static async Task<ICollection<CalendarActivityTimeframe>> CalendarActivityTimeframe_ListForDays(ICollection<int> dayIds)
        {
            // result collection
            ICollection<CalendarActivityTimeframe> result = new CalendarActivityTimeframe[] { };

            // get items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The collection reference is handed to the proxy directly; this method neither
                // sorts nor filters it first.
                result = await client.GetClient().Organisers_CalendarActivityTimeframe_ListForDaysAsync(dayIds);
            }

            // return 
            return result;
        }
        /// <summary>
        /// Fetches one timeframe by its record id. The id is forwarded without a range check.
        /// </summary>
        public static async Task<CalendarActivityTimeframe> CalendarActivityTimeframe_Get(int itemId)
        {
            // result item
            CalendarActivityTimeframe result = new CalendarActivityTimeframe();

            // get items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The proxy's object replaces the locally constructed timeframe as soon as the
                // await completes.
                result = await client.GetClient().Organisers_CalendarActivityTimeframe_GetAsync(itemId);
            }

            // return 
            return result;
        }

        #endregion

        #region CalendarActivityRollClass

        /// <summary>
        /// Lists the roll classes attached to activities in one calendar, loaded by calendar id
        /// alone.
        /// </summary>
        public static async Task<ICollection<CalendarActivityRollClass>> CalendarActivityRollClass_List(int calendarId)
        {
            // result collection
            ICollection<CalendarActivityRollClass> result = new CalendarActivityRollClass[] { };

            // get items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The calendar id is forwarded, and the proxy's collection replaces the empty
                // starting array.
                result = await client.GetClient().Organisers_CalendarActivityRollClass_ListAsync(calendarId);
            }

            // return 
            return result;
        }
        /// <summary>
        /// Batches the lookup in the same way as CalendarActivityDay_ListForActivities: all
        /// activity ids go in one call, and the service returns the roll classes it finds for them.
        /// </summary>
        public static async Task<ICollection<CalendarActivityRollClass>> CalendarActivityRollClass_ListForActivities(ICollection<int> activityIds)
        {
            // result collection
            ICollection<CalendarActivityRollClass> result = new CalendarActivityRollClass[] { };

            // get items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // An empty id collection is still sent, because nothing here returns early for it.
                result = await client.GetClient().Organisers_CalendarActivityRollClass_ListForActivitiesAsync(activityIds);
            }

            // return 
            return result;
        }
        /// <summary>
        /// Fetches one roll class by its record id.
        /// </summary>
        public static async Task<CalendarActivityRollClass> CalendarActivityRollClass_Get(int itemId)
        {
            // result item
            CalendarActivityRollClass result = new CalendarActivityRollClass();

            // get items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The returned roll class is passed back unchanged.
                result = await client.GetClient().Organisers_CalendarActivityRollClass_GetAsync(itemId);
            }

            // return 
            return result;
        }

        #endregion

        #region CalendarActivityRoom

        /// <summary>
        /// Lists the activity rooms for one calendar.
        /// </summary>
        public static async Task<ICollection<CalendarActivityRoom>> CalendarActivityRoom_List(int calendarId)
        {
            // result collection
            ICollection<CalendarActivityRoom> result = new CalendarActivityRoom[] { };

            // get items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // Only the calendar id is sent; no date or activity filter is applied here.
                result = await client.GetClient().Organisers_CalendarActivityRoom_ListAsync(calendarId);
            }

            // return 
            return result;
        }
        /// <summary>
        /// Keyed by activity day ids, not activity ids, unlike the roll class and day batch lookups
        /// above. Both kinds of id are ICollection&lt;int&gt;, so passing the wrong kind still
        /// compiles.
        /// </summary>
        public static async Task<ICollection<CalendarActivityRoom>> CalendarActivityRoom_ListForActivityDays(ICollection<int> activityDayIds)
        {
            // result collection
            ICollection<CalendarActivityRoom> result = new CalendarActivityRoom[] { };

            // get items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The day id collection goes to the proxy in one request, however many ids it
                // holds.
                result = await client.GetClient().Organisers_CalendarActivityRoom_ListForActivityDaysAsync(activityDayIds);
            }

            // return 
            return result;
        }
        /// <summary>
        /// Fetches one activity room by its record id.
        /// </summary>
        public static async Task<CalendarActivityRoom> CalendarActivityRoom_Get(int itemId)
        {
            // result item
            CalendarActivityRoom result = new CalendarActivityRoom();

            // get items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The proxy's room object replaces the placeholder constructed above.
                result = await client.GetClient().Organisers_CalendarActivityRoom_GetAsync(itemId);
            }

            // return 
            return result;
        }

        #endregion

        #region CalendarActivityStudent

        /// <summary>
        /// Fetches one activity student record by id.
        /// </summary>
        public static async Task<CalendarActivityStudent> CalendarActivityStudent_Get(int itemId)
        {
            // result item
            CalendarActivityStudent result = new CalendarActivityStudent();

            // get items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The id is forwarded unchecked, and the returned record is passed through.
                result = await client.GetClient().Organisers_CalendarActivityStudent_GetAsync(itemId);
            }

            // return 
            return result;
        }
        /// <summary>
        /// Unlike most list methods in this class, both the input and the result are typed
        /// IEnumerable rather than ICollection. The dayIds sequence is handed to the proxy without
        /// being enumerated in this method.
        /// </summary>
        public static async Task<IEnumerable<CalendarActivityStudent>> CalendarActivityStudent_ListForActivityDays(IEnumerable<int> dayIds)
        {
            // result item
            IEnumerable<CalendarActivityStudent> result = new CalendarActivityStudent[] { };

            // get items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The empty array is a valid IEnumerable starting value, and the awaited proxy
                // result replaces it.
                result = await client.GetClient().Organisers_CalendarActivityStudent_ListForActivityDaysAsync(dayIds);
            }

            // return 
            return result;
        }
        /// <summary>
        /// Adds student links. The items are the only argument, with no calendar id beside them,
        /// and the collection the service returns is handed back.
        /// </summary>
        public static async Task<ICollection<CalendarActivityStudent>> CalendarActivityStudent_Add(ICollection<CalendarActivityStudent> items)
        {
            // result item

            ICollection<CalendarActivityStudent> result = new CalendarActivityStudent[] { };

            // save link
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The items reference is passed straight to the proxy; no copy or validation
                // happens here.
                result = await client.GetClient().Organisers_CalendarActivityStudent_AddAsync(items);
            }

            // return 
            return result;
        }
        /// <summary>
        /// Updates student links, again with the items as the only argument.
        /// </summary>
        public static async Task<ICollection<CalendarActivityStudent>> CalendarActivityStudent_Update(ICollection<CalendarActivityStudent> items)
        {
            // result collection

            ICollection<CalendarActivityStudent> result = new CalendarActivityStudent[] { };

            // update items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The returned collection is the service's version of the update and replaces the
                // empty starting array.
                result = await client.GetClient().Organisers_CalendarActivityStudent_UpdateAsync(items);
            }

            // return 
            return result;
        }
        /// <summary>
        /// Recycle and Restore form a pair keyed by the same id, and Delete is a separate third
        /// operation. All three return no value, so completion without an exception is the only
        /// success signal.
        /// </summary>
        public static async Task CalendarActivityStudent_Recycle(int id)
        {
            // recycle item
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The recycle request has finished before the using block ends and the wrapper is
                // disposed.
                await client.GetClient().Organisers_CalendarActivityStudent_RecycleAsync(id);
            }

            // return 
            return;
        }
        /// <summary>
        /// Restores a recycled student link by the same id that was passed to
        /// CalendarActivityStudent_Recycle.
        /// </summary>
        public static async Task CalendarActivityStudent_Restore(int id)
        {
            // restore item
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // Awaited inside the using block, like the other void-returning operations.
                await client.GetClient().Organisers_CalendarActivityStudent_RestoreAsync(id);
            }

            // return 
            return;
        }
        /// <summary>
        /// Deletes a student link by id through its own proxy operation, separate from recycling.
        /// </summary>
        public static async Task CalendarActivityStudent_Delete(int id)
        {
            // delete item
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // Any failure from the proxy surfaces when the caller awaits the returned Task.
                await client.GetClient().Organisers_CalendarActivityStudent_DeleteAsync(id);
            }

            // return 
            return;
        }
        /// <summary>
        /// Although it sits in the student region, this and the following link methods work on
        /// teacher-room link records and call the TeacherRoomLink proxy operations.
        /// </summary>
        public static async Task<CalendarActivityTeacherRoomLink> CalendarActivityTeacherRoomLink_Get(int itemId)
        {
            // result item
            CalendarActivityTeacherRoomLink result = new CalendarActivityTeacherRoomLink();

            // get items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The link object returned by the proxy is passed back unchanged.
                result = await client.GetClient().Organisers_CalendarActivityTeacherRoomLink_GetAsync(itemId);
            }

            // return 
            return result;
        }
        /// <summary>
        /// The items collection is the only argument. Unlike the bulletin and day-edit adds, no
        /// calendar id travels with it.
        /// </summary>
        public static async Task<ICollection<CalendarActivityTeacherRoomLink>> CalendarActivityTeacherRoomLink_Add(ICollection<CalendarActivityTeacherRoomLink> items)
        {
            // result item
            ICollection<CalendarActivityTeacherRoomLink> result = new CalendarActivityTeacherRoomLink[] { };
            // save link
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The caller's collection is not updated from the result, so saved values must be
                // read from the returned collection.
                result = await client.GetClient().Organisers_CalendarActivityTeacherRoomLink_AddAsync(items);
            }

            // return 
            return result;
        }
        /// <summary>
        /// Updates teacher-room links with the items as the only argument.
        /// </summary>
        public static async Task<ICollection<CalendarActivityTeacherRoomLink>> CalendarActivityTeacherRoomLink_Update(ICollection<CalendarActivityTeacherRoomLink> items)
        {
            // result collection
            ICollection<CalendarActivityTeacherRoomLink> result = new CalendarActivityTeacherRoomLink[] { };

            // update items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The proxy result replaces the empty starting array on success.
                result = await client.GetClient().Organisers_CalendarActivityTeacherRoomLink_UpdateAsync(items);
            }

            // return 
            return result;
        }
        /// <summary>
        /// Sends the activity id with the linkages in a single call. Building the links is left
        /// entirely to the service.
        /// </summary>
        public static async Task CalendarActivityTeacherRoomLink_Build(int activityId, IEnumerable<CalActLinkage> linkages)
        {
            // build links
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The linkages sequence is not enumerated in this method, so a lazily built
                // IEnumerable stays unevaluated until the proxy consumes it.
                await client.GetClient().Organisers_CalendarActivityTeacherRoomLink_BuildAsync(activityId, linkages);
            }

            // return 
            return;
        }
        /// <summary>
        /// Recycles one teacher-room link by id; CalendarActivityTeacherRoomLink_Restore reverses
        /// it with the same id.
        /// </summary>
        public static async Task CalendarActivityTeacherRoomLink_Recycle(int id)
        {
            // recycle item
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // Completes only once the proxy call has finished, because the await sits inside
                // the using block.
                await client.GetClient().Organisers_CalendarActivityTeacherRoomLink_RecycleAsync(id);
            }

            // return 
            return;
        }
        /// <summary>
        /// Restores a recycled teacher-room link by id.
        /// </summary>
        public static async Task CalendarActivityTeacherRoomLink_Restore(int id)
        {
            // restore item
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // No value comes back, so a caller learns of failure only through an exception.
                await client.GetClient().Organisers_CalendarActivityTeacherRoomLink_RestoreAsync(id);
            }

            // return 
            return;
        }

        /// <summary>
        /// Deletes a teacher-room link by id through a separate operation from recycle.
        /// </summary>
        public static async Task CalendarActivityTeacherRoomLink_Delete(int id)
        {
            // delete item
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The id is forwarded without checks.
                await client.GetClient().Organisers_CalendarActivityTeacherRoomLink_DeleteAsync(id);
            }

            // return 
            return;
        }

        /// <summary>
        /// The caller passes the old ids first, but the service operation takes the new id first,
        /// so the arguments are swapped here on purpose. Keep this order if either signature
        /// changes.
        /// </summary>
        public static async Task CalendarActivityStudent_Consolidate(ICollection<int> oldIds, int newId)
        {
            // consolidate items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // Worked example: with oldIds {4, 7} and newId 9, the proxy receives (9, {4, 7}).
                // Both ids then keep the roles the parameter names give them.
                await client.GetClient().Organisers_CalendarActivityStudent_ConsolidateAsync(newId, oldIds);
            }

            // return 
            return;
        }

        #endregion

        #region CalendarActivityTeacher

        /// <summary>
        /// Lists the activity teachers for one calendar.
        /// </summary>
        public static async Task<ICollection<CalendarActivityTeacher>> CalendarActivityTeacher_List(int calendarId)
        {
            // result collection
            ICollection<CalendarActivityTeacher> result = new CalendarActivityTeacher[] { };

            // get items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The calendar id is the only argument sent.
                result = await client.GetClient().Organisers_CalendarActivityTeacher_ListAsync(calendarId);
            }

            // return 
            return result;
        }
        /// <summary>
        /// Like CalendarActivityRoom_ListForActivityDays, this is keyed by activity day ids and
        /// batches them into one call.
        /// </summary>
        public static async Task<ICollection<CalendarActivityTeacher>> CalendarActivityTeacher_ListForActivityDays(ICollection<int> activityDayIds)
        {
            // result collection
            ICollection<CalendarActivityTeacher> result = new CalendarActivityTeacher[] { };

            // get items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // An empty id collection is still sent to the proxy.
                result = await client.GetClient().Organisers_CalendarActivityTeacher_ListForActivityDaysAsync(activityDayIds);
            }

            // return 
            return result;
        }
        /// <summary>
        /// Fetches one activity teacher by record id.
        /// </summary>
        public static async Task<CalendarActivityTeacher> CalendarActivityTeacher_Get(int itemId)
        {
            // result item
            CalendarActivityTeacher result = new CalendarActivityTeacher();

            // get items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The proxy's object replaces the locally constructed teacher.
                result = await client.GetClient().Organisers_CalendarActivityTeacher_GetAsync(itemId);
            }

            // return 
            return result;
        }


        /// <summary>
        /// Wraps the days, teachers and timeframes in one ActivityTeacherVerifications payload. The
        /// collections are placed into the payload as given, and the clashes found by the service
        /// are returned.
        /// </summary>
        public static async Task<ICollection<CalendarActivityTeacherClash>> CalendarActivityTeacher_VerifyTeachers(int calendarId, ICollection<CalendarActivityDay> days, ICollection<CalendarActivityTeacher> teachers, ICollection<CalendarActivityTimeframe> timeframes)
        {
            // result collection
            ICollection<CalendarActivityTeacherClash> result = new CalendarActivityTeacherClash[] { };
            // get items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // A fresh ActivityTeacherVerifications is built for every call and filled through
                // property initialisers. None of the three collections is checked for null or
                // emptiness before it is sent.
                result = await client.GetClient().Organisers_CalendarActivityTeacher_VerifyTeachersAsync(calendarId, new ActivityTeacherVerifications() { Days = days, Teachers = teachers, Timeframes = timeframes });
            }

            // return 
            return result;
        }
        /// <summary>
        /// Same pattern as the teacher check, but rooms are sent in an ActivityRoomVerifications
        /// payload and room clashes come back. The method name keeps its Teacher prefix because the
        /// service operation carries it.
        /// </summary>
        public static async Task<ICollection<CalendarActivityRoomClash>> CalendarActivityTeacher_VerifyRooms(int calendarId, ICollection<CalendarActivityDay> days, ICollection<CalendarActivityRoom> rooms, ICollection<CalendarActivityTimeframe> timeframes)
        {
            // result collection
            ICollection<CalendarActivityRoomClash> result = new CalendarActivityRoomClash[] { };
            // get items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // Rooms fill the Rooms property where the teacher check uses Teachers, while Days
                // and Timeframes are set the same way in both. The same day and timeframe
                // collections can therefore feed both checks.
                result = await client.GetClient().Organisers_CalendarActivityTeacher_VerifyRoomsAsync(calendarId, new ActivityRoomVerifications() { Days = days, Rooms = rooms, Timeframes = timeframes });
            }

            // return 
            return result;
        }
        /// <summary>
        /// Uses the same payload shape as VerifyTeachers but calls the emergency-teacher check on
        /// the service.
        /// </summary>
        public static async Task<ICollection<CalendarActivityTeacherClash>> CalendarActivityTeacher_VerifyEmergencyTeachers(int calendarId, ICollection<CalendarActivityDay> days, ICollection<CalendarActivityTeacher> teachers, ICollection<CalendarActivityTimeframe> timeframes)
        {
            // result collection
            ICollection<CalendarActivityTeacherClash> result = new CalendarActivityTeacherClash[] { };
            // get items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // Only the proxy operation differs from CalendarActivityTeacher_VerifyTeachers;
                // the payload is built identically. Swapping one call for the other changes which
                // check runs on the service, not what is sent.
                result = await client.GetClient().Organisers_CalendarActivityTeacher_VerifyEmergencyTeachersAsync(calendarId, new ActivityTeacherVerifications() { Days = days, Teachers = teachers, Timeframes = timeframes });
            }

            // return 
            return result;
        }
        #endregion

        #endregion ACTIVITIES MANAGEMENT

        #region CALENDAR SETUP AND MANAGEMENT 

        #region CalendarDayEdit

        /// <summary>
        /// Gets a new day edit from the service instead of constructing one locally.
        /// </summary>
        public static async Task<CalendarDayEdit> CalendarDayEdit_New()
        {
            // result item
            CalendarDayEdit result = new CalendarDayEdit();

            // get item
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The placeholder built above is replaced by the service's object once the await
                // completes.
                result = await client.GetClient().Organisers_CalendarDayEdit_NewAsync();
            }

            // return result
            return result;
        }
        /// <summary>
        /// Calls the same service operation as CalendarDayEdit_ListForCalendar, so the two methods
        /// return the same data for the same calendar id.
        /// </summary>
        public static async Task<ICollection<CalendarDayEdit>> CalendarDayEdit_List(int calendarId)
        {
            // init result collection
            ICollection<CalendarDayEdit> result = new CalendarDayEdit[] { };

            // get items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // This is the ListForCalendar operation, the same one
                // CalendarDayEdit_ListForCalendar calls.
                result = await client.GetClient().Organisers_CalendarDayEdit_ListForCalendarAsync(calendarId);
            }

            // return 
            return result;
        }
        /// <summary>
        /// Lists the day edits of one calendar by id, with no date or type filter.
        /// </summary>
        public static async Task<ICollection<CalendarDayEdit>> CalendarDayEdit_ListForCalendar(int calendarId)
        {
            // init result collection
            ICollection<CalendarDayEdit> result = new CalendarDayEdit[] { };

            // get items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The calendar id is forwarded unchanged.
                result = await client.GetClient().Organisers_CalendarDayEdit_ListForCalendarAsync(calendarId);
            }

            // return 
            return result;
        }
        /// <summary>
        /// Filters day edits by calendar and date. CalendarDayEdit_ListForCalendarDateAndType adds
        /// a type code, and CalendarDayEdit_ListForCalendarAfterDate calls a different operation
        /// for dates after the given one.
        /// </summary>
        public static async Task<ICollection<CalendarDayEdit>> CalendarDayEdit_ListForCalendarAndDate(int calendarId, DateTime date)
        {
            // init result collection
            ICollection<CalendarDayEdit> result = new CalendarDayEdit[] { };

            // get items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The date is passed with its time part and Kind unchanged.
                result = await client.GetClient().Organisers_CalendarDayEdit_ListForCalendarAndDateAsync(calendarId, date);
            }

            // return 
            return result;
        }
        /// <summary>
        /// Narrows by calendar, date and an integer type code together in one call.
        /// </summary>
        public static async Task<ICollection<CalendarDayEdit>> CalendarDayEdit_ListForCalendarDateAndType(int calendarId, DateTime date, int type)
        {
            // init result collection
            ICollection<CalendarDayEdit> result = new CalendarDayEdit[] { };

            // get items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The three arguments reach the proxy in the same order as the signature.
                result = await client.GetClient().Organisers_CalendarDayEdit_ListForCalendarDateAndTypeAsync(calendarId, date, type);
            }

            // return 
            return result;
        }
        /// <summary>
        /// Filters by calendar and type without a date, so every date the service holds for that
        /// type can come back.
        /// </summary>
        public static async Task<ICollection<CalendarDayEdit>> CalendarDayEdit_ListForCalendarAndType(int calendarId, int type)
        {
            // init result collection
            ICollection<CalendarDayEdit> result = new CalendarDayEdit[] { };

            // get items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The type code is forwarded without a range check; its meaning lives on the
                // service.
                result = await client.GetClient().Organisers_CalendarDayEdit_ListForCalendarAndTypeAsync(calendarId, type);
            }

            // return 
            return result;
        }
        /// <summary>
        /// Lists day edits after the given date. Whether an edit on that exact date is included is
        /// decided by the service.
        /// </summary>
        public static async Task<ICollection<CalendarDayEdit>> CalendarDayEdit_ListForCalendarAfterDate(int calendarId, DateTime date)
        {
            // init result collection
            ICollection<CalendarDayEdit> result = new CalendarDayEdit[] { };

            // get items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The calendar id and date are forwarded unchanged.
                result = await client.GetClient().Organisers_CalendarDayEdit_ListForCalendarAfterDateAsync(calendarId, date);
            }

            // return 
            return result;
        }
        /// <summary>
        /// result has no starting value here, unlike most getters. Definite assignment still holds
        /// because the awaited assignment is the only path that reaches the return.
        /// </summary>
        public static async Task<CalendarDayEdit> CalendarDayEdit_Get(int itemId)
        {
            // result item
            CalendarDayEdit result;

            // get items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // Whatever the proxy returns for the id, including null, is returned as is.
                result = await client.GetClient().Organisers_CalendarDayEdit_GetAsync(itemId);
            }

            // return 
            return result;
        }
        /// <summary>
        /// Passes the calendar, date and type straight to the service. Choosing which edit is "last
        /// before" that date is done remotely.
        /// </summary>
        public static async Task<CalendarDayEdit> CalendarDayEdit_GetLastBeforeWithType(int calendarId, DateTime date, int type)
        {
            // result item
            CalendarDayEdit result;

            // get items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                result = await client.GetClient().Organisers_CalendarDayEdit_GetLastBeforeWithTypeAsync(calendarId, date, type);
            }

            // return 
            return result;
        }

        /// <summary>
        /// The calendar id is sent first, beside the items, which is the order the proxy operation
        /// takes.
        /// </summary>
        public static async Task<ICollection<CalendarDayEdit>> CalendarDayEdit_Add(int calendarId, ICollection<CalendarDayEdit> items)
        {
            // result item list
            ICollection<CalendarDayEdit> result = new CalendarDayEdit[] { };

            // save items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The returned collection is the service's version of the added edits; the
                // caller's items are not modified here.
                result = await client.GetClient().Organisers_CalendarDayEdit_AddAsync(calendarId, items);
            }

            // return 
            return result;
        }
        /// <summary>
        /// Unlike most update methods in this class, the day-edit update also carries the calendar
        /// id.
        /// </summary>
        public static async Task<ICollection<CalendarDayEdit>> CalendarDayEdit_Update(int calendarId, ICollection<CalendarDayEdit> items)
        {
            // result item list
            ICollection<CalendarDayEdit> result = new CalendarDayEdit[] { };

            // save items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The calendar id and items are forwarded in the signature's order.
                result = await client.GetClient().Organisers_CalendarDayEdit_UpdateAsync(calendarId, items);
            }

            // return result
            return result;
        }
        /// <summary>
        /// Recycles one day edit by id. CalendarDayEdit_Restore reverses it with the same id.
        /// </summary>
        public static async Task CalendarDayEdit_Recycle(int id)
        {
            // recycle item
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The request completes before the wrapper is disposed.
                await client.GetClient().Organisers_CalendarDayEdit_RecycleAsync(id);
            }

            // complete
            return;
        }
        /// <summary>
        /// Restores a recycled day edit by id.
        /// </summary>
        public static async Task CalendarDayEdit_Restore(int id)
        {
            // restore item
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // Failure reaches the caller only as an exception, since no value comes back.
                await client.GetClient().Organisers_CalendarDayEdit_RestoreAsync(id);
            }

            // complete
            return;
        }
        /// <summary>
        /// Unlike most deletes here, this one also needs the calendar id, which is passed through
        /// to the service.
        /// </summary>
        public static async Task CalendarDayEdit_Delete(int calendarId, int id)
        {
            // delete item
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                await client.GetClient().Organisers_CalendarDayEdit_DeleteAsync(calendarId, id);
            }

            // complete
            return;
        }

        #endregion

        #region Calendar

        /// <summary>
        /// The result is returned from inside the using block. The await completes before the
        /// client is disposed.
        /// </summary>
        public static async Task<bool> Calendar_Publish(int calendarId)
        {
            // publish calendar
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                return await client.GetClient().Organisers_Calendar_PublishAsync(calendarId);
            }
        }
        /// <summary>
        /// Returns the proxy's bool for the unpublish request unchanged. Nothing here interprets a
        /// false result, so the caller has to check it.
        /// </summary>
        public static async Task<bool> Calendar_Unpublish(int calendarId)
        {
            // unpublish calendar
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The await sits inside the using block, so the wrapper is disposed only after the
                // result has been produced.
                return await client.GetClient().Organisers_Calendar_UnpublishAsync(calendarId);
            }
        }
        /// <summary>
        /// Returns whatever integer the service reports. The local starting value is always
        /// overwritten before the method returns.
        /// </summary>
        public static async Task<int> Calendar_Published()
        {
            // result
            int result = -1;

            // get published
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                result = await client.GetClient().Organisers_Calendar_PublishedAsync();
            }

            // return result
            return result;
        }
        /// <summary>
        /// Initialises a calendar using a date. No value is returned, so success is shown only by
        /// the Task completing without an exception.
        /// </summary>
        public static async Task Calendar_Initialise(int calendarId, DateTime date)
        {
            // initialise calendar
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The calendar id and date reach the proxy in the signature's order.
                await client.GetClient().Organisers_Calendar_InitialiseAsync(calendarId, date);
            }

            return;
        }
        /// <summary>
        /// Returns the calendar count reported by the service. The zero starting value is replaced
        /// on every successful call and is never a fallback.
        /// </summary>
        public static async Task<int> Calendar_Count()
        {
            // result
            int result = 0;

            // get count
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The proxy call takes no arguments, so the count covers whatever scope the
                // service applies.
                result = await client.GetClient().Organisers_Calendar_CountAsync();
            }

            // return result
            return result;
        }
        /// <summary>
        /// Lists calendars with no arguments. The List created first is replaced by the proxy's
        /// collection.
        /// </summary>
        public static async Task<ICollection<Calendar>> Calendar_List()
        {
            ICollection<Calendar> result = new List<Calendar>();
            // get items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The proxy's collection is returned without sorting or filtering.
                result = await client.GetClient().Organisers_Calendar_ListAsync();

            }

            // return result
            return result;
        }
        /// <summary>
        /// Calls the separate legacy operation, which also takes no arguments. It returns the same
        /// Calendar element type as Calendar_List, so callers cannot tell the two sources apart
        /// from the result type alone.
        /// </summary>
        public static async Task<ICollection<Calendar>> Calendar_Legacy()
        {
            ICollection<Calendar> result = new List<Calendar>();
            // get items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The legacy result replaces the starting list and is returned unchanged.
                result = await client.GetClient().Organisers_Calendar_LegacyAsync();

            }

            // return result
            return result;
        }
        /// <summary>
        /// The proxy operation is named Calendar_List_Unlinked, so the words come in a different
        /// order from this method's name. result starts unassigned because the await is its only
        /// assignment.
        /// </summary>
        public static async Task<ICollection<Calendar>> UnlinkedCalendar_List()
        {
            ICollection<Calendar> result;
            // get items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // No arguments are sent; which calendars count as unlinked is decided by the
                // service.
                result = await client.GetClient().Organisers_Calendar_List_UnlinkedAsync();

            }

            // return result
            return result;
        }
        /// <summary>
        /// Gets a new calendar object from the service rather than from the local constructor.
        /// </summary>
        public static async Task<Calendar> Calendar_New()
        {
            Calendar result = new Calendar();
            // get items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The locally built calendar is replaced by the service's object.
                result = await client.GetClient().Organisers_Calendar_NewAsync();

            }

            // return result
            return result;
        }
        /// <summary>
        /// Asks the service for the default settings of a new calendar in the given group and
        /// returns them as a Calendar object. The proxy operation is named
        /// GetNewCalendarDefaultSettings.
        /// </summary>
        public static async Task<Calendar> GetCalendarDefaultSettings(int groupId)
        {
            Calendar result = new Calendar();
            // get items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The group id is forwarded without checks.
                result = await client.GetClient().Organisers_GetNewCalendarDefaultSettingsAsync(groupId);

            }

            // return result
            return result;
        }
        /// <summary>
        /// Fetches one calendar by id.
        /// </summary>
        public static async Task<Calendar> Calendar_Get(int itemId)
        {
            Calendar result = new Calendar();
            // get items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The proxy's calendar replaces the placeholder built above.
                result = await client.GetClient().Organisers_Calendar_GetAsync(itemId);

            }

            // return result
            return result;
        }
        /// <summary>
        /// Lists calendars for one dofId. The id is forwarded as is.
        /// </summary>
        public static async Task<ICollection<Calendar>> Calendar_ForDOF(int dofId)
        {
            ICollection<Calendar> result = new List<Calendar>();
            // get items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The proxy's collection replaces the starting list on success.
                result = await client.GetClient().Organisers_Calendar_ForDOFAsync(dofId);

            }

            // return result
            return result;
        }
        /// <summary>
        /// Adds calendars through the standard add operation. Calendar_AddNoPublish is the separate
        /// operation with the NoPublish name.
        /// </summary>
        public static async Task<ICollection<Calendar>> Calendar_Add(ICollection<Calendar> items)
        {
            ICollection<Calendar> result = new List<Calendar>();
            // save items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The caller's items are not updated here, so saved values are read from the
                // returned collection.
                result = await client.GetClient().Organisers_Calendar_AddAsync(items);

            }

            // return result
            return result;
        }
        /// <summary>
        /// Uses a separate service operation from Calendar_Add. Which one to call is decided by the
        /// method name alone.
        /// </summary>
        public static async Task<ICollection<Calendar>> Calendar_AddNoPublish(ICollection<Calendar> items)
        {
            ICollection<Calendar> result = new List<Calendar>();
            // save items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The items are forwarded unchanged; only the choice of proxy operation differs
                // from Calendar_Add.
                result = await client.GetClient().Organisers_Calendar_AddNoPublishAsync(items);

            }

            // return result
            return result;
        }
        /// <summary>
        /// Sends calendars for update in a single call, and the result comes back as one collection
        /// for everything sent.
        /// </summary>
        public static async Task<ICollection<Calendar>> Calendar_Update(ICollection<Calendar> items)
        {
            ICollection<Calendar> result = new List<Calendar>();
            // save items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The returned collection replaces the starting list.
                result = await client.GetClient().Organisers_Calendar_UpdateAsync(items);

            }

            // return result
            return result;
        }
        /// <summary>
        /// The copy is made on the service under the new name, and the calendar the service returns
        /// is passed back.
        /// </summary>
        public static async Task<Calendar> Calendar_Copy(int calendarId, string newName)
        {
            Calendar result = new Calendar();
            // copy calendar
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // newName is forwarded without trimming, empty checks or null checks.
                result = await client.GetClient().Organisers_Calendar_CopyAsync(calendarId, newName);

            }

            // return result
            return result;
        }

        /// <summary>
        /// The import is driven by the options object, which is passed to the service unchanged
        /// together with both calendar ids.
        /// </summary>
        public static async Task<Calendar> ImportCalendarData(int sourceCalendarId, int newCalendarId, DO_ImportOptions  options)
        {
            // import calendar data
            Calendar result = new Calendar();

            // sourceCalendarId comes before newCalendarId in both this signature and the proxy
            // call, so no reordering happens here, unlike the note and count helpers further down.
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The options object goes to the proxy by reference, so this method does not alter
                // it.
                result = await client.GetClient().Organisers_ImportCalendarDataAsync(sourceCalendarId, newCalendarId, options);

            }

            // return result
            return result;
        }
        /// <summary>
        /// Recycles a calendar by id. Calendar_Restore reverses it, and Calendar_Delete is a
        /// separate operation.
        /// </summary>
        public static async Task Calendar_Recycle(int id)
        {
            // recycle item
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The request finishes before the using block ends.
                await client.GetClient().Organisers_Calendar_RecycleAsync(id);

            }

            // complete
            return;
        }
        /// <summary>
        /// Restores a recycled calendar by id.
        /// </summary>
        public static async Task Calendar_Restore(int id)
        {
            // restore item
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // A failure surfaces as an exception when the caller awaits.
                await client.GetClient().Organisers_Calendar_RestoreAsync(id);

            }

            // complete
            return;
        }
        /// <summary>
        /// Deletes a calendar by id through its own proxy operation.
        /// </summary>
        public static async Task Calendar_Delete(int id)
        {
            // delete item
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // Returns nothing; completing without an exception is the only sign of success.
                await client.GetClient().Organisers_Calendar_DeleteAsync(id);

            }

            // complete
            return;
        }

        /// <summary>
        /// Returns a CalendarEditState object rather than a bare date, despite the method name.
        /// </summary>
        public static async Task<CalendarEditState> GetLastEditedDateForCalendar(int calendarId)
        {
            CalendarEditState result = new CalendarEditState();
            // get edit state
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The edit state from the proxy replaces the locally constructed one.
                result = await client.GetClient().Organisers_GetLastEditedDateForCalendarAsync(calendarId);

            }

            // return result
            return result;
        }

        /// <summary>
        /// Returns IEnumerable rather than ICollection, so a caller holding only this type has no
        /// Count property and counts through enumeration.
        /// </summary>
        public static async Task<IEnumerable<CalendarDay>> GetCalendarDays(int calendarId)
        {
            // init base collection
            IEnumerable<CalendarDay> result;

            // get base collection
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The calendar id is the only argument, and the sequence from the proxy is
                // returned unchanged.
                result = await client.GetClient().Organisers_GetCalendarDaysAsync(calendarId);
            }

            // return result
            return result;
        }

        #endregion

        #region Class Changes

        /// <summary>
        /// Lists class changes for one calendar on one date. The date is sent with its time part
        /// unchanged.
        /// </summary>
        public static async Task<ICollection<ClassChanges>> GetClassChangesForDate(int calendarId, DateTime date)
        {
            ICollection<ClassChanges> result = new ClassChanges[] { };

            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                result = await client.GetClient().Organisers_GetClassChangesForDateAsync(calendarId, date);
            }

            // return classchanges
            return result;
        }

        #endregion
        #region CancellationReason

        /// <summary>
        /// Returns the number of uses of a reason as counted by the service. Room availability
        /// reasons and teacher absence reasons have the same kind of counter, each keyed by reason
        /// id.
        /// </summary>
        public static async Task<int> CancellationReason_InUseCount(int reasonId)
        {
            // init count
            int result = 0;

            // get count
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The zero starting value is replaced by the service's count on success.
                result = await client.GetClient().Organisers_CancellationReason_InUseCountAsync(reasonId);
            }

            // return count
            return result;
        }
        /// <summary>
        /// Lists cancellation reasons for one calendar through the ListForCalendar operation.
        /// </summary>
        public static async Task<ICollection<CancellationReason>> CancellationReason_ListForCalendar(int calendarId)
        {
            // result collection
            ICollection<CancellationReason> result = new CancellationReason[] { };

            // get items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The calendar id is the only argument.
                result = await client.GetClient().Organisers_CancellationReason_ListForCalendarAsync(calendarId);
            }

            // return 
            return result;
        }
        /// <summary>
        /// Calls the WithRecycled operation instead. As the operation name states, recycled reasons
        /// are meant to be part of the result.
        /// </summary>
        public static async Task<ICollection<CancellationReason>> CancellationReason_ListForCalendarWithRecycled(int calendarId)
        {
            // result collection
            ICollection<CancellationReason> result = new CancellationReason[] { };

            // get items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The calendar id is forwarded unchanged.
                result = await client.GetClient().Organisers_CancellationReason_ListForCalendarWithRecycledAsync(calendarId);
            }

            // return 
            return result;
        }
        /// <summary>
        /// Fetches one cancellation reason by id.
        /// </summary>
        public static async Task<CancellationReason> CancellationReason_Get(int itemId)
        {
            // result item
            CancellationReason result = new CancellationReason();

            // get items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The reason from the proxy replaces the placeholder.
                result = await client.GetClient().Organisers_CancellationReason_GetAsync(itemId);
            }

            // return 
            return result;
        }
        /// <summary>
        /// Adds cancellation reasons with the items as the only argument.
        /// </summary>
        public static async Task<ICollection<CancellationReason>> CancellationReason_Add(ICollection<CancellationReason> items)
        {
            // result collection
            ICollection<CancellationReason> result = new CancellationReason[] { };

            // save items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The returned collection replaces the empty starting array.
                result = await client.GetClient().Organisers_CancellationReason_AddAsync(items);

            }

            // return 
            return result;
        }
        /// <summary>
        /// Updates cancellation reasons with the items as the only argument.
        /// </summary>
        public static async Task<ICollection<CancellationReason>> CancellationReason_Update(ICollection<CancellationReason> items)
        {
            // result collection
            ICollection<CancellationReason> result = new CancellationReason[] { };

            // save items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The service's updated collection is returned as received.
                result = await client.GetClient().Organisers_CancellationReason_UpdateAsync(items);

            }

            // return result
            return result;
        }
        /// <summary>
        /// Recycles a cancellation reason by id; CancellationReason_Restore reverses it.
        /// </summary>
        public static async Task CancellationReason_Recycle(int id)
        {
            // recycle item
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The request completes before disposal.
                await client.GetClient().Organisers_CancellationReason_RecycleAsync(id);
            }

            // complete
            return;
        }
        /// <summary>
        /// Restores a recycled cancellation reason by id.
        /// </summary>
        public static async Task CancellationReason_Restore(int id)
        {
            // restore item
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // No value is returned; failure shows only as an exception.
                await client.GetClient().Organisers_CancellationReason_RestoreAsync(id);
            }

            // complete
            return;
        }
        /// <summary>
        /// Moves uses of one reason to another reason given by id. Both ids are forwarded in the
        /// same order they are received.
        /// </summary>
        public static async Task CancellationReason_Reallocate(int id, int reallocateId)
        {
            // reallocate item
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                await client.GetClient().Organisers_CancellationReason_ReallocateAsync(id, reallocateId);
            }

            // complete
            return;
        }
        /// <summary>
        /// The second id is the reason that existing uses are moved to when this one is deleted. It
        /// is forwarded to the service with the id being deleted.
        /// </summary>
        public static async Task CancellationReason_Delete(int id, int relocateItemId)
        {
            // delete item
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                await client.GetClient().Organisers_CancellationReason_DeleteAsync(id, relocateItemId);
            }

            // complete
            return;
        }
        #endregion

        #region DOSetting

        /// <summary>
        /// Gets a new DOSetting object from the service.
        /// </summary>
        public static async Task<DOSetting> DOSetting_New()
        {
            // result item
            DOSetting result = new DOSetting();

            // get item
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The service's object replaces the local one.
                result = await client.GetClient().Organisers_DOSetting_NewAsync();
            }

            // return result
            return result;
        }
        /// <summary>
        /// Lists DOSetting records for one calendar.
        /// </summary>
        public static async Task<ICollection<DOSetting>> DOSetting_List(int calendarId)
        {
            // result collection
            ICollection<DOSetting> result = new DOSetting[] { };

            // get items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The calendar id is the only argument.
                result = await client.GetClient().Organisers_DOSetting_ListAsync(calendarId);
            }

            // return 
            return result;
        }
        /// <summary>
        /// Fetches one DOSetting by id.
        /// </summary>
        public static async Task<DOSetting> DOSetting_Get(int itemId)
        {
            DOSetting result = new DOSetting();
            // get items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The proxy's record replaces the placeholder built above.
                result = await client.GetClient().Organisers_DOSetting_GetAsync(itemId);

            }

            // return result
            return result;
        }
        /// <summary>
        /// Adds DOSetting records with the items as the only argument.
        /// </summary>
        public static async Task<ICollection<DOSetting>> DOSetting_Add(ICollection<DOSetting> items)
        {
            // result collection
            ICollection<DOSetting> result = new DOSetting[] { };

            // save items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The returned collection replaces the empty starting array.
                result = await client.GetClient().Organisers_DOSetting_AddAsync(items);

            }

            // return 
            return result;
        }
        /// <summary>
        /// Updates DOSetting records in one call.
        /// </summary>
        public static async Task<ICollection<DOSetting>> DOSetting_Update(ICollection<DOSetting> items)
        {
            // result collection
            ICollection<DOSetting> result = new DOSetting[] { };

            // save items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The updated collection is returned as the service produced it.
                result = await client.GetClient().Organisers_DOSetting_UpdateAsync(items);

            }

            // return result
            return result;
        }
        /// <summary>
        /// Recycles a DOSetting by id; DOSetting_Restore reverses it.
        /// </summary>
        public static async Task DOSetting_Recycle(int id)
        {
            // recycle item
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // Completes before the wrapper is disposed.
                await client.GetClient().Organisers_DOSetting_RecycleAsync(id);
            }

            // complete
            return;
        }
        /// <summary>
        /// Restores a recycled DOSetting by id.
        /// </summary>
        public static async Task DOSetting_Restore(int id)
        {
            // restore item
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // Failure surfaces only as an exception.
                await client.GetClient().Organisers_DOSetting_RestoreAsync(id);
            }

            // complete
            return;
        }
        /// <summary>
        /// Deletes a DOSetting by id through its own operation.
        /// </summary>
        public static async Task DOSetting_Delete(int id)
        {
            // delete item
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The id is forwarded without checks.
                await client.GetClient().Organisers_DOSetting_DeleteAsync(id);
            }

            // complete
            return;
        }
        #endregion

        #region EmergencyTeacherAvailability

        /// <summary>
        /// Lists emergency teacher availability for a calendar on a date. Unlike most List methods,
        /// this one requires a date.
        /// </summary>
        public static async Task<ICollection<EmergencyTeacherAvailability>> EmergencyTeacherAvailability_List(int calendarId, DateTime date)
        {
            // result collection
            ICollection<EmergencyTeacherAvailability> result = new EmergencyTeacherAvailability[] { };

            // get items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // Both arguments reach the proxy in the signature's order.
                result = await client.GetClient().Organisers_EmergencyTeacherAvailability_ListAsync(calendarId, date);
            }

            // return 
            return result;
        }
        /// <summary>
        /// Fetches one availability record by id.
        /// </summary>
        public static async Task<EmergencyTeacherAvailability> EmergencyTeacherAvailability_Get(int itemId)
        {
            // result items
            EmergencyTeacherAvailability result = new EmergencyTeacherAvailability();

            // get items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The returned record replaces the placeholder.
                result = await client.GetClient().Organisers_EmergencyTeacherAvailability_GetAsync(itemId);
            }

            // return 
            return result;
        }
        /// <summary>
        /// Adds availability records together with the calendar id.
        /// </summary>
        public static async Task<ICollection<EmergencyTeacherAvailability>> EmergencyTeacherAvailability_Add(int calendarId, ICollection<EmergencyTeacherAvailability> items)
        {
            // result collection
            ICollection<EmergencyTeacherAvailability> result = new EmergencyTeacherAvailability[] { };

            // save items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The calendar id goes first and the items second, as the proxy expects.
                result = await client.GetClient().Organisers_EmergencyTeacherAvailability_AddAsync(calendarId, items);

            }

            // return 
            return result;
        }
        /// <summary>
        /// Updates availability records without a calendar id, unlike the add.
        /// </summary>
        public static async Task<ICollection<EmergencyTeacherAvailability>> EmergencyTeacherAvailability_Update(ICollection<EmergencyTeacherAvailability> items)
        {
            // result collection
            ICollection<EmergencyTeacherAvailability> result = new EmergencyTeacherAvailability[] { };

            // save items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The returned collection is passed back unchanged.
                result = await client.GetClient().Organisers_EmergencyTeacherAvailability_UpdateAsync(items);

            }

            // return result
            return result;
        }
        /// <summary>
        /// Deletes one availability record by id.
        /// </summary>
        public static async Task EmergencyTeacherAvailability_Delete(int id)
        {
            // delete item
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // No value comes back; completion without an exception marks success.
                await client.GetClient().Organisers_EmergencyTeacherAvailability_DeleteAsync(id);
            }

            // complete
            return;
        }
        #endregion

        #region EmergencyTeacher

        /// <summary>
        /// Lists emergency teachers for a calendar on a date.
        /// </summary>
        public static async Task<ICollection<EmergencyTeacher>> EmergencyTeacher_ListForCalendar(int calendarId, DateTime date)
        {
            // result collection
            ICollection<EmergencyTeacher> result = new EmergencyTeacher[] { };

            // get items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The date is passed with its time part unchanged.
                result = await client.GetClient().Organisers_EmergencyTeacher_ListForCalendarAsync(calendarId, date);
            }

            // return 
            return result;
        }
        /// <summary>
        /// Gets a new emergency teacher object from the service.
        /// </summary>
        public static async Task<EmergencyTeacher> EmergencyTeacher_New()
        {
            // result item
            EmergencyTeacher result = new EmergencyTeacher();

            // get item
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The service's object replaces the one constructed locally.
                result = await client.GetClient().Organisers_EmergencyTeacher_NewAsync();
            }

            // return result
            return result;
        }
        /// <summary>
        /// Fetches one emergency teacher by id.
        /// </summary>
        public static async Task<EmergencyTeacher> EmergencyTeacher_Get(int itemId)
        {
            // result items
            EmergencyTeacher result = new EmergencyTeacher();

            // get items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The proxy's object is returned unchanged.
                result = await client.GetClient().Organisers_EmergencyTeacher_GetAsync(itemId);
            }

            // return 
            return result;
        }
        /// <summary>
        /// Adds emergency teachers together with the calendar id.
        /// </summary>
        public static async Task<ICollection<EmergencyTeacher>> EmergencyTeacher_Add(int calendarId, ICollection<EmergencyTeacher> items)
        {
            // result collection
            ICollection<EmergencyTeacher> result = new EmergencyTeacher[] { };

            // save items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The calendar id is sent first, then the items.
                result = await client.GetClient().Organisers_EmergencyTeacher_AddAsync(calendarId, items);

            }

            // return 
            return result;
        }
        /// <summary>
        /// Updates emergency teachers with the items as the only argument.
        /// </summary>
        public static async Task<ICollection<EmergencyTeacher>> EmergencyTeacher_Update(ICollection<EmergencyTeacher> items)
        {
            // result collection
            ICollection<EmergencyTeacher> result = new EmergencyTeacher[] { };

            // save items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The returned collection replaces the empty starting array.
                result = await client.GetClient().Organisers_EmergencyTeacher_UpdateAsync(items);

            }

            // return result
            return result;
        }
        /// <summary>
        /// Recycles one emergency teacher by id.
        /// </summary>
        public static async Task EmergencyTeacher_Recycle(int id)
        {
            // recycle item
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The request finishes before the using block ends.
                await client.GetClient().Organisers_EmergencyTeacher_RecycleAsync(id);
            }

            // complete
            return;
        }
        /// <summary>
        /// Deletes one emergency teacher by id through a separate operation from recycle.
        /// </summary>
        public static async Task EmergencyTeacher_Delete(int id)
        {
            // delete item
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // Failure surfaces only as an exception.
                await client.GetClient().Organisers_EmergencyTeacher_DeleteAsync(id);
            }

            // complete
            return;
        }
        #endregion

        #region LessonCancellation (set/clear a class as cancelled - a period_description)

        /// <summary>
        /// LessonCancellation here is the alias declared at the top of the file, so it refers to
        /// the type in the SelteRia daily model namespace and not to any same-named type elsewhere.
        /// </summary>
        public static async Task<LessonCancellation> LessonCancellation_Get(int itemId)
        {
            // result items
            LessonCancellation result = new LessonCancellation();

            // get items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The proxy's record replaces the locally constructed one.
                result = await client.GetClient().Organisers_LessonCancellation_GetAsync(itemId);
            }

            // return 
            return result;
        }
        /// <summary>
        /// Returns IEnumerable rather than ICollection for the calendar's cancellations.
        /// </summary>
        public static async Task<IEnumerable<LessonCancellation>> LessonCancellation_List(int calendarId)
        {
            // result collection
            IEnumerable<LessonCancellation> result = new LessonCancellation[] { };

            // get items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The calendar id is the only argument sent.
                result = await client.GetClient().Organisers_LessonCancellation_ListAsync(calendarId);
            }

            // return 
            return result;
        }
        /// <summary>
        /// Packs the item list and the five scope flags into a single CancellationConfig. Each flag
        /// maps to the property of the same name, so reordering the parameters at a call site would
        /// silently swap scopes.
        /// </summary>
        public static async Task<ICollection<LessonCancellation>> LessonCancellation_Add(int calendarId,
            ICollection<LessonCancellation> items, bool forPeriod,
            bool forRollClass, bool forMrcg, bool includeMRCGs, bool includeComposites)
        {
            // result collection
            ICollection<LessonCancellation> result = new LessonCancellation[] { };

            // save items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // Worked example: with forPeriod true and the other four flags false, the config
                // sent has forPeriod true and the rest false. Cancellations holds the same
                // collection reference the caller passed in.
                result = await client.GetClient().Organisers_LessonCancellation_AddAsync(calendarId, new CancellationConfig
                {
                    Cancellations = items,
                    forPeriod = forPeriod,
                    forRollClass = forRollClass,
                    forMrcg = forMrcg,
                    includeMRCGs = includeMRCGs,
                    includeComposites = includeComposites
                });
            }

            // return 
            return result;
        }
        /// <summary>
        /// Uses the same CancellationConfig packing as LessonCancellation_Add, but sends it to the
        /// remove operation.
        /// </summary>
        public static async Task<ICollection<LessonCancellation>> LessonCancellation_Remove(int calendarId,
            ICollection<LessonCancellation> items, bool forPeriod,
            bool forRollClass, bool forMrcg, bool includeMRCGs, bool includeComposites)
        {
            // result collection
            ICollection<LessonCancellation> result = new LessonCancellation[] { };

            // save items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The flags go into the config in the same way as in LessonCancellation_Add, so
                // one set of flag values can drive both methods.
                result = await client.GetClient().Organisers_LessonCancellation_RemoveAsync(calendarId, new CancellationConfig
                {
                    Cancellations = items,
                    forPeriod = forPeriod,
                    forRollClass = forRollClass,
                    forMrcg = forMrcg,
                    includeMRCGs = includeMRCGs,
                    includeComposites = includeComposites
                });
            }

            // return 
            return result;
        }
        /// <summary>
        /// Deletes one cancellation record by id. This is separate from LessonCancellation_Remove,
        /// which takes items and scope flags.
        /// </summary>
        public static async Task LessonCancellation_Delete(int id)
        {
            // delete item
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The id is forwarded without checks.
                await client.GetClient().Organisers_LessonCancellation_DeleteAsync(id);
            }

            // complete
            return;
        }
        #endregion

        #region LoadAdjustment

        /// <summary>
        /// Lists load adjustments for a calendar on one date.
        /// </summary>
        public static async Task<ICollection<LoadAdjustment>> LoadAdjustment_ListForCalendar(int calendarId, DateTime date)
        {
            // result collection
            ICollection<LoadAdjustment> result = new LoadAdjustment[] { };

            // get items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // Both arguments reach the proxy in the signature's order.
                result = await client.GetClient().Organisers_LoadAdjustment_ListForCalendarAsync(calendarId, date);
            }

            // return 
            return result;
        }
        /// <summary>
        /// Lists every load adjustment the service returns for the calendar, with no date sent.
        /// </summary>
        public static async Task<ICollection<LoadAdjustment>> LoadAdjustment_ListForCalendarAll(int calendarId)
        {
            // result collection
            ICollection<LoadAdjustment> result = new LoadAdjustment[] { };

            // get items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // Only the calendar id is forwarded.
                result = await client.GetClient().Organisers_LoadAdjustment_ListForCalendarAllAsync(calendarId);
            }

            // return 
            return result;
        }
        /// <summary>
        /// Filters by a teacher code string, not a numeric id. The code is forwarded without
        /// trimming or null checks.
        /// </summary>
        public static async Task<ICollection<LoadAdjustment>> LoadAdjustment_ListForTeacher(int calendarId, string teacherCode)
        {
            // result collection
            ICollection<LoadAdjustment> result = new LoadAdjustment[] { };
            // get items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The calendar id goes first and the teacher code second.
                result = await client.GetClient().Organisers_LoadAdjustment_ListForTeacherAsync(calendarId, teacherCode);
            }

            // return 
            return result;
        }

        /// <summary>
        /// Fetches one load adjustment by id.
        /// </summary>
        public static async Task<LoadAdjustment> LoadAdjustment_Get(int itemId)
        {
            // result items
            LoadAdjustment result = new LoadAdjustment();

            // get items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The proxy's record replaces the placeholder.
                result = await client.GetClient().Organisers_LoadAdjustment_GetAsync(itemId);
            }

            // return 
            return result;
        }
        /// <summary>
        /// Adds load adjustments with the items as the only argument.
        /// </summary>
        public static async Task<ICollection<LoadAdjustment>> LoadAdjustment_Add(ICollection<LoadAdjustment> items)
        {
            // result collection
            ICollection<LoadAdjustment> result = new LoadAdjustment[] { };

            // save items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The returned collection replaces the empty starting array.
                result = await client.GetClient().Organisers_LoadAdjustment_AddAsync(items);

            }

            // return 
            return result;
        }
        /// <summary>
        /// Updates load adjustments in one call.
        /// </summary>
        public static async Task<ICollection<LoadAdjustment>> LoadAdjustment_Update(ICollection<LoadAdjustment> items)
        {
            // result collection
            ICollection<LoadAdjustment> result = new LoadAdjustment[] { };

            // save items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The updated collection is returned as received.
                result = await client.GetClient().Organisers_LoadAdjustment_UpdateAsync(items);

            }

            // return result
            return result;
        }
        /// <summary>
        /// Recycles a load adjustment by id; LoadAdjustment_Restore reverses it.
        /// </summary>
        public static async Task LoadAdjustment_Recycle(int id)
        {
            // recycle item
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // Completes before disposal.
                await client.GetClient().Organisers_LoadAdjustment_RecycleAsync(id);
            }

            // complete
            return;
        }
        /// <summary>
        /// Restores a recycled load adjustment by id.
        /// </summary>
        public static async Task LoadAdjustment_Restore(int id)
        {
            // restore item
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // Failure surfaces only as an exception.
                await client.GetClient().Organisers_LoadAdjustment_RestoreAsync(id);
            }

            // complete
            return;
        }
        /// <summary>
        /// Deletes a load adjustment by id through its own operation.
        /// </summary>
        public static async Task LoadAdjustment_Delete(int id)
        {
            // delete item
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // No value is returned.
                await client.GetClient().Organisers_LoadAdjustment_DeleteAsync(id);
            }

            // complete
            return;
        }
        #endregion

        #region ReminderMessage

        /// <summary>
        /// Lists reminder messages for one calendar.
        /// </summary>
        public static async Task<ICollection<ReminderMessage>> ReminderMessage_List(int calendarId)
        {
            // result collection
            ICollection<ReminderMessage> result = new ReminderMessage[] { };

            // get items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The calendar id is the only argument.
                result = await client.GetClient().Organisers_ReminderMessage_ListAsync(calendarId);
            }

            // return 
            return result;
        }
        /// <summary>
        /// Fetches one reminder message by id.
        /// </summary>
        public static async Task<ReminderMessage> ReminderMessage_Get(int itemId)
        {
            // result items
            ReminderMessage result = new ReminderMessage();

            // get items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The returned message replaces the placeholder.
                result = await client.GetClient().Organisers_ReminderMessage_GetAsync(itemId);
            }

            // return 
            return result;
        }
        /// <summary>
        /// Adds reminder messages without a calendar id, unlike BulletinMessage_Add.
        /// </summary>
        public static async Task<ICollection<ReminderMessage>> ReminderMessage_Add(ICollection<ReminderMessage> items)
        {
            // result collection
            ICollection<ReminderMessage> result = new ReminderMessage[] { };

            // save items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The returned collection replaces the empty starting array.
                result = await client.GetClient().Organisers_ReminderMessage_AddAsync(items);

            }

            // return 
            return result;
        }
        /// <summary>
        /// Updates reminder messages in one call.
        /// </summary>
        public static async Task<ICollection<ReminderMessage>> ReminderMessage_Update(ICollection<ReminderMessage> items)
        {
            // result collection
            ICollection<ReminderMessage> result = new ReminderMessage[] { };

            // save items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The updated collection is returned unchanged.
                result = await client.GetClient().Organisers_ReminderMessage_UpdateAsync(items);

            }

            // return result
            return result;
        }
        /// <summary>
        /// Recycles a reminder message by id; ReminderMessage_Restore reverses it.
        /// </summary>
        public static async Task ReminderMessage_Recycle(int id)
        {
            // recycle item
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The request completes before the wrapper is disposed.
                await client.GetClient().Organisers_ReminderMessage_RecycleAsync(id);
            }

            // complete
            return;
        }
        /// <summary>
        /// Restores a recycled reminder message by id.
        /// </summary>
        public static async Task ReminderMessage_Restore(int id)
        {
            // restore item
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // Failure surfaces only as an exception.
                await client.GetClient().Organisers_ReminderMessage_RestoreAsync(id);
            }

            // complete
            return;
        }
        /// <summary>
        /// Deletes a reminder message by id.
        /// </summary>
        public static async Task ReminderMessage_Delete(int id)
        {
            // delete item
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The id is forwarded without checks.
                await client.GetClient().Organisers_ReminderMessage_DeleteAsync(id);
            }

            // complete
            return;
        }
        #endregion

        #region RollClassChanges

        /// <summary>
        /// Lists roll class changes for one calendar on one date. This follows the same shape as
        /// GetClassChangesForDate and GetRoomChangesForDate.
        /// </summary>
        public static async Task<ICollection<RollClassChanges>> GetRollClassChangesForDate(int calendarId, DateTime date)
        {
            // baseDO collection
            ICollection<RollClassChanges> result = new RollClassChanges[] { };

            // get baseDO collection
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The date is forwarded with its time part unchanged.
                result = await client.GetClient().Organisers_GetRollClassChangesForDateAsync(calendarId, date);
            }

            // return baseDO
            return result;
        }
        #endregion

        #region RoomAvailability

        /// <summary>
        /// Lists room availability for a calendar on a date.
        /// </summary>
        public static async Task<ICollection<RoomAvailability>> RoomAvailability_ListForCalendar(int calendarId, DateTime date)
        {
            // result collection
            ICollection<RoomAvailability> result = new RoomAvailability[] { };

            // get items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // Both arguments keep the signature's order.
                result = await client.GetClient().Organisers_RoomAvailability_ListForCalendarAsync(calendarId, date);
            }

            // return 
            return result;
        }
        /// <summary>
        /// Narrows room availability to one room code on the given date. The code is forwarded as
        /// is.
        /// </summary>
        public static async Task<ICollection<RoomAvailability>> RoomAvailability_List_FromRoom(int calendarId, DateTime date, string roomCode)
        {
            // result collection
            ICollection<RoomAvailability> result = new RoomAvailability[] { };

            // get items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The calendar, date and room code reach the proxy in the signature's order.
                result = await client.GetClient().Organisers_RoomAvailability_List_FromRoomAsync(calendarId, date, roomCode);
            }

            // return 
            return result;
        }
        /// <summary>
        /// Fetches one room availability record by id.
        /// </summary>
        public static async Task<RoomAvailability> RoomAvailability_Get(int itemId)
        {
            // result items
            RoomAvailability result = new RoomAvailability();

            // get items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The proxy's record replaces the placeholder.
                result = await client.GetClient().Organisers_RoomAvailability_GetAsync(itemId);
            }

            // return 
            return result;
        }
        /// <summary>
        /// Adds room availability records with no calendar id beside them.
        /// </summary>
        public static async Task<ICollection<RoomAvailability>> RoomAvailability_Add(ICollection<RoomAvailability> items)
        {
            // result collection
            ICollection<RoomAvailability> result = new RoomAvailability[] { };

            // save items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The returned collection replaces the empty starting array.
                result = await client.GetClient().Organisers_RoomAvailability_AddAsync(items);

            }

            // return 
            return result;
        }
        /// <summary>
        /// Update for room availability also carries the calendar id, unlike RoomAvailability_Add.
        /// </summary>
        public static async Task<ICollection<RoomAvailability>> RoomAvailability_Update(int calendarId, ICollection<RoomAvailability> items)
        {
            // result collection
            ICollection<RoomAvailability> result = new RoomAvailability[] { };

            // save items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                result = await client.GetClient().Organisers_RoomAvailability_UpdateAsync(calendarId, items);

            }

            // return result
            return result;
        }
        /// <summary>
        /// Deletes one room availability record by id.
        /// </summary>
        public static async Task RoomAvailability_Delete(int id)
        {
            // delete item
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // No value comes back; completion without an exception marks success.
                await client.GetClient().Organisers_RoomAvailability_DeleteAsync(id);
            }

            // complete
            return;
        }
        #endregion

        #region RoomChanges

        /// <summary>
        /// Lists room changes for one calendar on one date.
        /// </summary>
        public static async Task<ICollection<RoomChanges>> GetRoomChangesForDate(int calendarId, DateTime date)
        {
            // baseDO collection
            ICollection<RoomChanges> result = new RoomChanges[] { };

            // get baseDO collection
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The date is forwarded unchanged.
                result = await client.GetClient().Organisers_GetRoomChangesForDateAsync(calendarId, date);
            }

            // return baseDO
            return result;
        }
        /// <summary>
        /// Returns how many uses of a room availability reason the service counts, keyed by reason
        /// id.
        /// </summary>
        public static async Task<int> RoomAvailabilityReason_InUseCount(int reasonId)
        {
            // init count
            int result = 0;

            // get count
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The zero starting value is replaced by the service's count.
                result = await client.GetClient().Organisers_RoomAvailabilityReason_InUseCountAsync(reasonId);
            }

            // return count
            return result;
        }
        /// <summary>
        /// Lists room availability reasons for one calendar.
        /// </summary>
        public static async Task<ICollection<RoomAvailabilityReason>> RoomAvailabilityReason_ListForCalendar(int calendarId)
        {
            // result collection
            ICollection<RoomAvailabilityReason> result = new RoomAvailabilityReason[] { };

            // get items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The calendar id is the only argument.
                result = await client.GetClient().Organisers_RoomAvailabilityReason_ListForCalendarAsync(calendarId);
            }

            // return 
            return result;
        }
        /// <summary>
        /// Calls the WithRecycled variant. As the operation name states, recycled reasons are meant
        /// to be returned too.
        /// </summary>
        public static async Task<ICollection<RoomAvailabilityReason>> RoomAvailabilityReason_ListForCalendarWithRecycled(int calendarId)
        {
            // result collection
            ICollection<RoomAvailabilityReason> result = new RoomAvailabilityReason[] { };

            // get items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The calendar id is forwarded unchanged.
                result = await client.GetClient().Organisers_RoomAvailabilityReason_ListForCalendarWithRecycledAsync(calendarId);
            }

            // return 
            return result;
        }
        /// <summary>
        /// Fetches one room availability reason by id.
        /// </summary>
        public static async Task<RoomAvailabilityReason> RoomAvailabilityReason_Get(int itemId)
        {
            // result item
            RoomAvailabilityReason result = new RoomAvailabilityReason();

            // get items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The returned reason replaces the placeholder.
                result = await client.GetClient().Organisers_RoomAvailabilityReason_GetAsync(itemId);
            }

            // return 
            return result;
        }
        /// <summary>
        /// Adds room availability reasons in one call.
        /// </summary>
        public static async Task<ICollection<RoomAvailabilityReason>> RoomAvailabilityReason_Add(ICollection<RoomAvailabilityReason> items)
        {
            // result collection
            ICollection<RoomAvailabilityReason> result = new RoomAvailabilityReason[] { };

            // save items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The returned collection replaces the empty starting array.
                result = await client.GetClient().Organisers_RoomAvailabilityReason_AddAsync(items);

            }

            // return 
            return result;
        }
        /// <summary>
        /// Updates room availability reasons in one call.
        /// </summary>
        public static async Task<ICollection<RoomAvailabilityReason>> RoomAvailabilityReason_Update(ICollection<RoomAvailabilityReason> items)
        {
            // result collection
            ICollection<RoomAvailabilityReason> result = new RoomAvailabilityReason[] { };

            // save items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The updated collection is returned as received.
                result = await client.GetClient().Organisers_RoomAvailabilityReason_UpdateAsync(items);

            }

            // return result
            return result;
        }
        /// <summary>
        /// Recycles a room availability reason by id.
        /// </summary>
        public static async Task RoomAvailabilityReason_Recycle(int id)
        {
            // recycle item
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // Completes before the wrapper is disposed.
                await client.GetClient().Organisers_RoomAvailabilityReason_RecycleAsync(id);
            }

            // complete
            return;
        }
        /// <summary>
        /// Restores a recycled room availability reason by id.
        /// </summary>
        public static async Task RoomAvailabilityReason_Restore(int id)
        {
            // restore item
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // Failure surfaces only as an exception.
                await client.GetClient().Organisers_RoomAvailabilityReason_RestoreAsync(id);
            }

            // complete
            return;
        }
        /// <summary>
        /// As with CancellationReason_Reallocate, the two ids reach the proxy in the order
        /// received: first the reason whose uses move, then the reason they move to. Both are int,
        /// so a swapped call still compiles.
        /// </summary>
        public static async Task RoomAvailabilityReason_Reallocate(int id, int reallocateId)
        {
            // reallocate item
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // No value is returned, so the caller cannot see from here how many uses were
                // moved.
                await client.GetClient().Organisers_RoomAvailabilityReason_ReallocateAsync(id, reallocateId);
            }

            // complete
            return;
        }
        /// <summary>
        /// The second id is where existing uses of the reason are relocated before the delete.
        /// </summary>
        public static async Task RoomAvailabilityReason_Delete(int id, int relocateToId)
        {
            // delete item
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                await client.GetClient().Organisers_RoomAvailabilityReason_DeleteAsync(id, relocateToId);
            }

            // complete
            return;
        }

        #endregion

        #region RoomReplacement

        /// <summary>
        /// Fetches one room replacement by id.
        /// </summary>
        public static async Task<RoomReplacement> RoomReplacement_Get(int itemId)
        {
            // The placeholder is replaced once the await completes.
            RoomReplacement result = new RoomReplacement();
            // get items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // Whatever the proxy returns for the id is handed back unchanged.
                result = await client.GetClient().Organisers_RoomReplacement_GetAsync(itemId);

            }

            // return result
            return result;
        }
        /// <summary>
        /// Adds room replacements without a calendar id, while RoomReplacement_Update takes one.
        /// </summary>
        public static async Task<ICollection<RoomReplacement>> RoomReplacement_Add(ICollection<RoomReplacement> items)
        {
            // result collection
            ICollection<RoomReplacement> result = new RoomReplacement[] { };

            // add items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The returned collection replaces the empty starting array.
                result = await client.GetClient().Organisers_RoomReplacement_AddAsync(items);

            }

            // return 
            return result;
        }
        /// <summary>
        /// Updates room replacements with the calendar id sent first, as the proxy expects.
        /// </summary>
        public static async Task<ICollection<RoomReplacement>> RoomReplacement_Update(int calendarId, ICollection<RoomReplacement> items)
        {
            // result collection
            ICollection<RoomReplacement> result = new RoomReplacement[] { };

            // update items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The updated collection is returned as the service produced it.
                result = await client.GetClient().Organisers_RoomReplacement_UpdateAsync(calendarId, items);

            }

            // return 
            return result;
        }
        /// <summary>
        /// Lists room replacements for one room on a date. The proxy operation is named
        /// RoomReplacementList_FromRoom, not ForRoom.
        /// </summary>
        public static async Task<ICollection<RoomReplacement>> RoomReplacementList_ForRoom(int calendarId, DateTime date, string roomCode)
        {
            // header collection
            ICollection<RoomReplacement> result = new RoomReplacement[] { };

            // get header items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The calendar, date and room code keep the signature's order.
                result = await client.GetClient().Organisers_RoomReplacementList_FromRoomAsync(calendarId, date, roomCode);
            }

            // return headers
            return result;
        }
        /// <summary>
        /// Lists every room replacement the service returns for the calendar on the date.
        /// </summary>
        public static async Task<ICollection<RoomReplacement>> RoomReplacement_ListForCalendar(int calendarId, DateTime date)
        {
            // result
            ICollection<RoomReplacement> result = new RoomReplacement[] { };

            // get items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // Both arguments are forwarded unchanged.
                result = await client.GetClient().Organisers_RoomReplacement_ListForCalendarAsync(calendarId, date);
            }

            // return 
            return result;
        }
        /// <summary>
        /// Deletes a room replacement by its record id. DeleteReplacementRoom instead works from a
        /// refId with calendar and date context.
        /// </summary>
        public static async Task RoomReplacement_Delete(int id)
        {
            // delete item
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The request completes before disposal.
                await client.GetClient().Organisers_RoomReplacement_DeleteAsync(id);

            }

            // return 
            return;
        }
        /// <summary>
        /// The allInComp flag is forwarded as given. How it widens the delete beyond refId is
        /// decided by the service.
        /// </summary>
        public static async Task DeleteReplacementRoom(int refId, bool allInComp, int calendarId, DateTime date)
        {
            // delete replacement
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                await client.GetClient().Organisers_DeleteReplacementRoomAsync(refId, allInComp, calendarId, date);
            }

            // return 
            return;
        }
        /// <summary>
        /// Assigns a room code against refId. The allInComp flag, the calendar and the date are
        /// passed through unchanged.
        /// </summary>
        public static async Task AssignReplacementRoom(int refId, string roomCode, bool allInComp, int calendarId, DateTime date)
        {
            // assign replacement
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                await client.GetClient().Organisers_AssignReplacementRoomAsync(refId, roomCode, allInComp, calendarId, date);

            }

            // return 
            return;
        }
        /// <summary>
        /// Returns whatever string the proxy produces for the note request. Worked example:
        /// AssignReplacementRoomNote(12, 3, d, "n") calls the proxy with (3, d, 12, "n").
        /// </summary>
        public static async Task<String> AssignReplacementRoomNote(int refId, int calendarId, DateTime date, string note)
        {
            string result;
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The service operation expects calendarId, date, refId, note. This is a different
                // order from this method's parameters, so the reordering here is deliberate.
                result = await client.GetClient().Organisers_AssignReplacementRoomNoteAsync(calendarId, date, refId, note);
            }

            return result;
        }
        #endregion

        #region RoomExtension

        /// <summary>
        /// Lists room extensions for one calendar.
        /// </summary>
        public static async Task<ICollection<RoomExtension>> RoomExtension_List(int calendarId)
        {
            // result collection
            ICollection<RoomExtension> result = new RoomExtension[] { };

            // get items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The calendar id is the only argument.
                result = await client.GetClient().Organisers_RoomExtension_ListAsync(calendarId);
            }

            // return 
            return result;
        }
        /// <summary>
        /// Fetches one room extension by id.
        /// </summary>
        public static async Task<RoomExtension> RoomExtension_Get(int itemId)
        {
            RoomExtension result = new RoomExtension();
            // get items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The proxy's record replaces the placeholder.
                result = await client.GetClient().Organisers_RoomExtension_GetAsync(itemId);

            }

            // return result
            return result;
        }
        /// <summary>
        /// Parameter order is items then calendar id, the reverse of RoomReplacement_Update and
        /// TeacherAbsence_Update. For example, RoomExtension_Update(list, 5) reaches the proxy as
        /// (5, list).
        /// </summary>
        public static async Task<ICollection<RoomExtension>> RoomExtension_Update(ICollection<RoomExtension> items, int calendarId)
        {
            // result collection
            ICollection<RoomExtension> result = new RoomExtension[] { };

            // save items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The service takes the calendar id first, while this method receives it second.
                result = await client.GetClient().Organisers_RoomExtension_UpdateAsync(calendarId, items);

            }

            // return 
            return result;
        }
        /// <summary>
        /// Recycles a room extension by id; RoomExtension_Restore reverses it.
        /// </summary>
        public static async Task RoomExtension_Recycle(int id)
        {
            // recycle item
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // Completes before the wrapper is disposed.
                await client.GetClient().Organisers_RoomExtension_RecycleAsync(id);

            }

            // return 
            return;
        }
        /// <summary>
        /// Restores a recycled room extension by id.
        /// </summary>
        public static async Task RoomExtension_Restore(int id)
        {
            // restore item
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // Failure surfaces only as an exception.
                await client.GetClient().Organisers_RoomExtension_RestoreAsync(id);

            }

            // return 
            return;
        }
        /// <summary>
        /// Deletes a room extension by id.
        /// </summary>
        public static async Task RoomExtension_Delete(int id)
        {
            // delete item
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The id is forwarded without checks.
                await client.GetClient().Organisers_RoomExtension_DeleteAsync(id);

            }

            // return 
            return;
        }
        #endregion

        #region StudentAttendanceChange

        /// <summary>
        /// Lists student attendance changes for one calendar, with no date sent.
        /// </summary>
        public static async Task<ICollection<StudentAttendanceChange>> StudentAttendanceChange_List(int calendarId)
        {
            // result collection
            ICollection<StudentAttendanceChange> result = new StudentAttendanceChange[] { };

            // get items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The calendar id is the only argument.
                result = await client.GetClient().Organisers_StudentAttendanceChange_ListAsync(calendarId);
            }

            // return 
            return result;
        }
        /// <summary>
        /// Fetches one attendance change by id.
        /// </summary>
        public static async Task<StudentAttendanceChange> StudentAttendanceChange_Get(int itemId)
        {
            // result items
            StudentAttendanceChange result = new StudentAttendanceChange();

            // get items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The returned record replaces the placeholder.
                result = await client.GetClient().Organisers_StudentAttendanceChange_GetAsync(itemId);
            }

            // return 
            return result;
        }
        /// <summary>
        /// Adds attendance changes with the items as the only argument.
        /// </summary>
        public static async Task<ICollection<StudentAttendanceChange>> StudentAttendanceChange_Add(ICollection<StudentAttendanceChange> items)
        {
            // result collection
            ICollection<StudentAttendanceChange> result = new StudentAttendanceChange[] { };

            // save items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The returned collection replaces the empty starting array.
                result = await client.GetClient().Organisers_StudentAttendanceChange_AddAsync(items);
            }

            // return 
            return result;
        }
        /// <summary>
        /// Updates attendance changes in one call.
        /// </summary>
        public static async Task<ICollection<StudentAttendanceChange>> StudentAttendanceChange_Update(ICollection<StudentAttendanceChange> items)
        {
            // result collection
            ICollection<StudentAttendanceChange> result = new StudentAttendanceChange[] { };

            // save items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The updated collection is returned as received.
                result = await client.GetClient().Organisers_StudentAttendanceChange_UpdateAsync(items);
            }

            // return result
            return result;
        }
        /// <summary>
        /// Deletes one attendance change by id.
        /// </summary>
        public static async Task StudentAttendanceChange_Delete(int id)
        {
            // delete item
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // No value comes back; completion without an exception marks success.
                await client.GetClient().Organisers_StudentAttendanceChange_DeleteAsync(id);
            }

            // complete
            return;
        }
        #endregion

        #region TeacherAbsenceReason

        /// <summary>
        /// Returns how many uses of a teacher absence reason the service counts.
        /// </summary>
        public static async Task<int> TeacherAbsenceReason_InUseCount(int reasonId)
        {
            // init count
            int result = 0;

            // get count
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The zero starting value is replaced on success.
                result = await client.GetClient().Organisers_TeacherAbsenceReason_InUseCountAsync(reasonId);
            }

            // return count
            return result;
        }
        /// <summary>
        /// Lists teacher absence reasons for one calendar.
        /// </summary>
        public static async Task<ICollection<TeacherAbsenceReason>> TeacherAbsenceReason_ListForCalendar(int calendarId)
        {
            // result collection
            ICollection<TeacherAbsenceReason> result = new TeacherAbsenceReason[] { };

            // get items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The calendar id is the only argument.
                result = await client.GetClient().Organisers_TeacherAbsenceReason_ListForCalendarAsync(calendarId);
            }

            // return 
            return result;
        }
        /// <summary>
        /// Calls the WithRecycled variant. As the operation name states, recycled reasons are meant
        /// to be included.
        /// </summary>
        public static async Task<ICollection<TeacherAbsenceReason>> TeacherAbsenceReason_ListForCalendarWithRecycled(int calendarId)
        {
            // result collection
            ICollection<TeacherAbsenceReason> result = new TeacherAbsenceReason[] { };

            // get items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The calendar id is forwarded unchanged.
                result = await client.GetClient().Organisers_TeacherAbsenceReason_ListForCalendarWithRecycledAsync(calendarId);
            }

            // return 
            return result;
        }
        /// <summary>
        /// Fetches one teacher absence reason by id.
        /// </summary>
        public static async Task<TeacherAbsenceReason> TeacherAbsenceReason_Get(int itemId)
        {
            // result item
            TeacherAbsenceReason result = new TeacherAbsenceReason();

            // get items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The proxy's reason replaces the placeholder.
                result = await client.GetClient().Organisers_TeacherAbsenceReason_GetAsync(itemId);
            }

            // return 
            return result;
        }
        /// <summary>
        /// Adds teacher absence reasons in one call.
        /// </summary>
        public static async Task<ICollection<TeacherAbsenceReason>> TeacherAbsenceReason_Add(ICollection<TeacherAbsenceReason> items)
        {
            // result collection
            ICollection<TeacherAbsenceReason> result = new TeacherAbsenceReason[] { };

            // save items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The returned collection replaces the empty starting array.
                result = await client.GetClient().Organisers_TeacherAbsenceReason_AddAsync(items);

            }

            // return 
            return result;
        }
        /// <summary>
        /// Updates teacher absence reasons in one call.
        /// </summary>
        public static async Task<ICollection<TeacherAbsenceReason>> TeacherAbsenceReason_Update(ICollection<TeacherAbsenceReason> items)
        {
            // result collection
            ICollection<TeacherAbsenceReason> result = new TeacherAbsenceReason[] { };

            // save items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The updated collection is returned as received.
                result = await client.GetClient().Organisers_TeacherAbsenceReason_UpdateAsync(items);

            }

            // return result
            return result;
        }
        /// <summary>
        /// Recycles a teacher absence reason by id.
        /// </summary>
        public static async Task TeacherAbsenceReason_Recycle(int id)
        {
            // recycle item
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // Completes before disposal.
                await client.GetClient().Organisers_TeacherAbsenceReason_RecycleAsync(id);
            }

            // complete
            return;
        }
        /// <summary>
        /// Restores a recycled teacher absence reason by id.
        /// </summary>
        public static async Task TeacherAbsenceReason_Restore(int id)
        {
            // restore item
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // Failure surfaces only as an exception.
                await client.GetClient().Organisers_TeacherAbsenceReason_RestoreAsync(id);
            }

            // complete
            return;
        }
        /// <summary>
        /// Forwards the reason id and the target reason id in the order received, as the other
        /// reason reallocations do.
        /// </summary>
        public static async Task TeacherAbsenceReason_Reallocate(int id, int reallocateId)
        {
            // reallocate item
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // No value is returned.
                await client.GetClient().Organisers_TeacherAbsenceReason_ReallocateAsync(id, reallocateId);
            }

            // complete
            return;
        }
        /// <summary>
        /// The second id is the replacement reason that existing uses are moved to.
        /// </summary>
        public static async Task TeacherAbsenceReason_Delete(int id, int relocateToId)
        {
            // delete item
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                await client.GetClient().Organisers_TeacherAbsenceReason_DeleteAsync(id, relocateToId);
            }

            // complete
            return;
        }

        #endregion

        #region TeacherReplacement

        /// <summary>
        /// Fetches one teacher replacement by id.
        /// </summary>
        public static async Task<TeacherReplacement> TeacherReplacement_Get(int itemId)
        {
            // The placeholder is overwritten once the await completes.
            TeacherReplacement result = new TeacherReplacement();
            // get items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The proxy's record is handed back unchanged.
                result = await client.GetClient().Organisers_TeacherReplacement_GetAsync(itemId);

            }

            // return result
            return result;
        }
        /// <summary>
        /// Adds teacher replacements with no calendar id.
        /// </summary>
        public static async Task<ICollection<TeacherReplacement>> TeacherReplacement_Add(ICollection<TeacherReplacement> items)
        {
            // result collection
            ICollection<TeacherReplacement> result = new TeacherReplacement[] { };

            // add items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The returned collection replaces the empty starting array.
                result = await client.GetClient().Organisers_TeacherReplacement_AddAsync(items);

            }

            // return 
            return result;
        }
        /// <summary>
        /// Updates teacher replacements with the items as the only argument, unlike
        /// RoomReplacement_Update, which also takes a calendar id.
        /// </summary>
        public static async Task<ICollection<TeacherReplacement>> TeacherReplacement_Update(ICollection<TeacherReplacement> items)
        {
            // result collection
            ICollection<TeacherReplacement> result = new TeacherReplacement[] { };

            // update items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The updated collection is returned as received.
                result = await client.GetClient().Organisers_TeacherReplacement_UpdateAsync(items);
            }

            // return 
            return result;
        }
        /// <summary>
        /// Deletes a teacher replacement by record id.
        /// </summary>
        public static async Task TeacherReplacement_Delete(int id)
        {
            // delete item
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // No value comes back.
                await client.GetClient().Organisers_TeacherReplacement_DeleteAsync(id);
            }

            // return 
            return;
        }
        /// <summary>
        /// Counterpart of DeleteReplacementRoom: the same four arguments in the same order,
        /// forwarded unchanged.
        /// </summary>
        public static async Task DeleteReplacementTeacher(int refId, bool allInComp, int calendarId, DateTime date)
        {
            // delete replacement
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The allInComp flag goes through as given, and its effect is decided by the
                // service.
                await client.GetClient().Organisers_DeleteReplacementTeacherAsync(refId, allInComp, calendarId, date);

            }

            // return 
            return;
        }
        /// <summary>
        /// Sends every assignment for the date in a single call.
        /// </summary>
        public static async Task AssignReplacementTeachers(int calendarId, DateTime date, IEnumerable<ReplacementTeacherAssignment> replacements)
        {
            // assign teachers
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                await client.GetClient().Organisers_AssignReplacementTeachersAsync(calendarId, date, replacements);
            }

            // return 
            return;
        }
        /// <summary>
        /// Returns the string the proxy produces. Worked example: AssignNote(12, 3, d, "n") calls
        /// the proxy with (3, d, 12, "n").
        /// </summary>
        public static async Task<String> AssignNote(int refId, int calendarId, DateTime date, string note)
        {
            string result;
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The argument order differs from the parameters here as well: calendarId, date,
                // refId, note.
                result = await client.GetClient().Organisers_AssignNoteAsync(calendarId, date, refId, note);
            }

            return result;
        }
        /// <summary>
        /// The returned double comes from the service, not from the count argument. A caller that
        /// needs the stored value should read the result.
        /// </summary>
        public static async Task<Double> AssignCount(int refId, int calendarId, DateTime date, double count)
        {
            double result;
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // Same reordering as AssignNote. The count is a double, so fractional values such
                // as 0.5 are passed to the service as they are.
                result = await client.GetClient().Organisers_AssignCountAsync(calendarId, date, refId, count);
            }

            return result;
        }
        #endregion

        #region TeacherAbsence

        /// <summary>
        /// Lists teacher absences for a calendar on a date. The proxy operation is named
        /// TeacherAbsence_ListForCalendar.
        /// </summary>
        public static async Task<ICollection<TeacherAbsence>> TeacherAbsence_List(int calendarId, DateTime selectedDate)
        {
            // init base collection
            ICollection<TeacherAbsence> result = new TeacherAbsence[] { };

            // get base collection
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The selected date is forwarded with its time part unchanged.
                result = await client.GetClient().Organisers_TeacherAbsence_ListForCalendarAsync(calendarId, selectedDate);
            }

            // return result
            return result;
        }
        /// <summary>
        /// Fetches one teacher absence by id.
        /// </summary>
        public static async Task<TeacherAbsence> TeacherAbsence_Get(int itemId)
        {
            // result item
            TeacherAbsence result = new TeacherAbsence();

            // get item
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The returned absence replaces the placeholder.
                result = await client.GetClient().Organisers_TeacherAbsence_GetAsync(itemId);
            }

            // return result
            return result;
        }
        /// <summary>
        /// Adds teacher absences with no calendar id, while TeacherAbsence_Update takes one.
        /// </summary>
        public static async Task<ICollection<TeacherAbsence>> TeacherAbsence_Add(ICollection<TeacherAbsence> items)
        {
            // result collection
            ICollection<TeacherAbsence> result = new TeacherAbsence[] { };

            // save items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The returned collection replaces the empty starting array.
                result = await client.GetClient().Organisers_TeacherAbsence_AddAsync(items);

            }

            // return 
            return result;
        }
        /// <summary>
        /// Updates teacher absences with the calendar id sent first.
        /// </summary>
        public static async Task<ICollection<TeacherAbsence>> TeacherAbsence_Update(int calendarId, ICollection<TeacherAbsence> items)
        {
            // result collection
            ICollection<TeacherAbsence> result = new TeacherAbsence[] { };

            // save items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The updated collection is returned as the service produced it.
                result = await client.GetClient().Organisers_TeacherAbsence_UpdateAsync(calendarId, items);

            }

            // return result
            return result;
        }
        /// <summary>
        /// Deletes one teacher absence by id.
        /// </summary>
        public static async Task TeacherAbsence_Delete(int id)
        {
            // delete item
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // Failure surfaces only as an exception.
                await client.GetClient().Organisers_TeacherAbsence_DeleteAsync(id);
            }

            // complete
            return;
        }
        #endregion

        #region TeacherDetail

        /// <summary>
        /// Lists teacher details for a calendar on a date.
        /// </summary>
        public static async Task<ICollection<TeacherDetail>> TeacherDetail_List(int calendarId, DateTime date)
        {
            // result collection
            ICollection<TeacherDetail> result = new TeacherDetail[] { };

            // get items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                result = await client.GetClient().Organisers_TeacherDetail_ListAsync(calendarId, date);
            }

            // return 
            return result;
        }
        /// <summary>
        /// Uses the OtherTeacherDetail operation, which returns the same TeacherDetail element type
        /// as TeacherDetail_List from a separate query.
        /// </summary>
        public static async Task<ICollection<TeacherDetail>> OtherTeacherDetail_List(int calendarId, DateTime date)
        {
            // result collection
            ICollection<TeacherDetail> result = new TeacherDetail[] { };

            // get items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // Both arguments keep the signature's order.
                result = await client.GetClient().Organisers_OtherTeacherDetail_ListAsync(calendarId, date);
            }

            // return 
            return result;
        }
        /// <summary>
        /// Fetches one teacher detail by id.
        /// </summary>
        public static async Task<TeacherDetail> TeacherDetail_Get(int itemId)
        {
            // result item
            TeacherDetail result = new TeacherDetail();

            // get items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The proxy's record replaces the placeholder.
                result = await client.GetClient().Organisers_TeacherDetail_GetAsync(itemId);
            }

            // return 
            return result;
        }
        /// <summary>
        /// Adds teacher details together with the calendar id.
        /// </summary>
        public static async Task<ICollection<TeacherDetail>> TeacherDetail_Add(int calendarId, ICollection<TeacherDetail> items)
        {
            // result collection
            ICollection<TeacherDetail> result = new TeacherDetail[] { };

            // save items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The calendar id is sent first, then the items.
                result = await client.GetClient().Organisers_TeacherDetail_AddAsync(calendarId, items);

            }

            // return 
            return result;
        }
        /// <summary>
        /// Updates teacher details with both a calendar id and a date, and forwards all three in
        /// the signature's order.
        /// </summary>
        public static async Task<ICollection<TeacherDetail>> TeacherDetail_Update(int calendarId, DateTime date, ICollection<TeacherDetail> items)
        {
            // result collection
            ICollection<TeacherDetail> result = new TeacherDetail[] { };

            // save items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                result = await client.GetClient().Organisers_TeacherDetail_UpdateAsync(calendarId, date, items);

            }

            // return result
            return result;
        }
        /// <summary>
        /// Same arguments as TeacherDetail_Update, but sent to the OtherTeacherDetail update
        /// operation.
        /// </summary>
        public static async Task<ICollection<TeacherDetail>> OtherTeacherDetail_Update(int calendarId, DateTime date, ICollection<TeacherDetail> items)
        {
            // result collection
            ICollection<TeacherDetail> result = new TeacherDetail[] { };

            // save items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The returned collection is passed back unchanged.
                result = await client.GetClient().Organisers_OtherTeacherDetail_UpdateAsync(calendarId, date, items);

            }

            // return result
            return result;
        }
        /// <summary>
        /// Sends the items to a dedicated order-update operation rather than the general update,
        /// and takes neither a calendar id nor a date.
        /// </summary>
        public static async Task<ICollection<TeacherDetail>> TeacherDetail_UpdateOrders(ICollection<TeacherDetail> items)
        {
            // result collection
            ICollection<TeacherDetail> result = new TeacherDetail[] { };

            // save items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The returned collection replaces the empty starting array.
                result = await client.GetClient().Organisers_TeacherDetail_UpdateOrdersAsync(items);

            }

            // return result
            return result;
        }
        /// <summary>
        /// Recycles a teacher detail by id; TeacherDetail_Restore reverses it.
        /// </summary>
        public static async Task TeacherDetail_Recycle(int id)
        {
            // recycle item
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // Completes before the wrapper is disposed.
                await client.GetClient().Organisers_TeacherDetail_RecycleAsync(id);
            }

            // complete
            return;
        }
        /// <summary>
        /// Restores a recycled teacher detail by id.
        /// </summary>
        public static async Task TeacherDetail_Restore(int id)
        {
            // restore item
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // Failure surfaces only as an exception.
                await client.GetClient().Organisers_TeacherDetail_RestoreAsync(id);
            }

            // complete
            return;
        }
        /// <summary>
        /// Deletes a teacher detail by id.
        /// </summary>
        public static async Task TeacherDetail_Delete(int id)
        {
            // delete item
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // No value is returned.
                await client.GetClient().Organisers_TeacherDetail_DeleteAsync(id);
            }

            // complete
            return;
        }
        /// <summary>
        /// Deletes through the OtherTeacherDetail operation instead of TeacherDetail_Delete, so
        /// which method is called decides which operation runs for the id.
        /// </summary>
        public static async Task OtherTeacherDetail_Delete(int id)
        {
            // delete item
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The id is forwarded without checks.
                await client.GetClient().Organisers_OtherTeacherDetail_DeleteAsync(id);
            }

            // complete
            return;
        }
        /// <summary>
        /// Converts the record by id on the service. DeconvertToEmergency is the matching operation
        /// that reverses it.
        /// </summary>
        public static async Task OtherTeacherDetail_ConvertToEmergency(int id)
        {
            // convert item
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                await client.GetClient().Organisers_OtherTeacherDetail_ConvertToEmergencyAsync(id);
            }

            // complete
            return;
        }
        /// <summary>
        /// Reverses OtherTeacherDetail_ConvertToEmergency for the same id.
        /// </summary>
        public static async Task OtherTeacherDetail_DeconvertToEmergency(int id)
        {
            // de-convert item
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // Completion without an exception is the only success signal.
                await client.GetClient().Organisers_OtherTeacherDetail_DeconvertToEmergencyAsync(id);
            }

            // complete
            return;
        }

        /// <summary>
        /// The timeframe is identified by its order number within the day, not by a record id.
        /// </summary>
        public static async Task<ICollection<TeacherStatusDetails>> GetTeacherStatus_ForPeriod(int calendarId, DateTime date, int timeframeOrderNo)
        {
            // The result is returned directly from the awaited call inside the using block. The
            // proxy operation is named GetTeachersState_ForPeriod, not GetTeacherStatus, so a
            // search of the proxy under this method's name will not find it.
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                return await client.GetClient().Organisers_GetTeachersState_ForPeriodAsync(calendarId, date, timeframeOrderNo);
            }
        }

        #endregion

        #region teacher changes

        /// <summary>
        /// Returns TeacherStatusDetails, the same element type as GetTeacherStatus_ForPeriod, but
        /// for a whole date rather than one timeframe.
        /// </summary>
        public static async Task<ICollection<TeacherStatusDetails>> GetTeacherChangesForDate(int calendarId, DateTime date)
        {
            // The empty starting array is replaced on success.
            ICollection<TeacherStatusDetails> result = new TeacherStatusDetails[] { };

            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The calendar id and date are forwarded unchanged.
                result = await client.GetClient().Organisers_GetTeacherChangesForDateAsync(calendarId, date);
            }

            // return teacherchanges
            return result;
        }

        #endregion

        #region timetable archive

        /// <summary>
        /// updateCalendarDays is a nullable bool forwarded as is, so null reaches the service as a
        /// value distinct from false.
        /// </summary>
        public static async Task<IDictionary<DateTime, ArchiveDay>> GetDateAndTimetableArchiveDays(int calendarId, bool? updateCalendarDays)
        {
            // result collection
            IDictionary<DateTime, ArchiveDay> result;

            // get list
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The service returns string keys, which are parsed into DateTime using the
                // current culture. A key that cannot be parsed throws FormatException. Two
                // different strings that parse to the same DateTime make ToDictionary throw
                // ArgumentException.
                result = (await client.GetClient().Organisers_GetDatesAndTimetableArchiveDays_FromCalendarAsync(calendarId, updateCalendarDays)).ToDictionary(a => DateTime.Parse(a.Key), b => b.Value);
            }

            // return timetables
            return result;
        }

        #endregion

        #region unsupervised

        /// <summary>
        /// Lists unsupervised classes for one calendar. result starts unassigned because the await
        /// is its only assignment.
        /// </summary>
        public static async Task<ICollection<UnsupervisedClass>> UnsupervisedClass_List(int calendarId)
        {
            // result collection
            ICollection<UnsupervisedClass> result;

            // get items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The calendar id is the only argument.
                result = await client.GetClient().Organisers_UnsupervisedClass_ListAsync(calendarId);
            }

            // return 
            return result;
        }
        /// <summary>
        /// Gets a new unsupervised class object from the service, with no local placeholder.
        /// </summary>
        public static async Task<UnsupervisedClass> UnsupervisedClass_New()
        {
            // result item
            UnsupervisedClass result;

            // get item
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The service's object is returned unchanged.
                result = await client.GetClient().Organisers_UnsupervisedClass_NewAsync();
            }

            // return result
            return result;
        }
        /// <summary>
        /// Fetches one unsupervised class by id.
        /// </summary>
        public static async Task<UnsupervisedClass> UnsupervisedClass_Get(int itemId)
        {
            // result items
            UnsupervisedClass result;

            // get items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // Whatever the proxy returns for the id is returned as is.
                result = await client.GetClient().Organisers_UnsupervisedClass_GetAsync(itemId);
            }

            // return 
            return result;
        }
        /// <summary>
        /// Adds unsupervised classes together with the calendar id.
        /// </summary>
        public static async Task<ICollection<UnsupervisedClass>> UnsupervisedClass_Add(int calendarId, ICollection<UnsupervisedClass> items)
        {
            // result collection
            ICollection<UnsupervisedClass> result = new UnsupervisedClass[] { };

            // save items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The calendar id is sent first, then the items.
                result = await client.GetClient().Organisers_UnsupervisedClass_AddAsync(calendarId, items);

            }

            // return 
            return result;
        }
        /// <summary>
        /// Unlike most deletes here, this one takes the calendar id first and the record id second,
        /// the same order as CalendarDayEdit_Delete.
        /// </summary>
        public static async Task UnsupervisedClass_Delete(int calendarId, int id)
        {
            // delete item
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // Both ids are forwarded in the signature's order.
                await client.GetClient().Organisers_UnsupervisedClass_DeleteAsync(calendarId, id);
            }

            // complete
            return;
        }
        /// <summary>
        /// Removes every unsupervised-class record for the calendar in one call.
        /// </summary>
        public static async Task UnsupervisedClass_DeleteAll(int calendarId)
        {
            // delete items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                await client.GetClient().Organisers_UnsupervisedClass_DeleteAllAsync(calendarId);
            }

            // complete
            return;
        }
        #endregion

        #region YardDutyCancellation

        /// <summary>
        /// Lists yard duty cancellations for a calendar on a date.
        /// </summary>
        public static async Task<ICollection<YardDutyCancellation>> YardDutyCancellation_ListByDate(int calendarId, DateTime date)
        {
            // result collection
            ICollection<YardDutyCancellation> result = new YardDutyCancellation[] { };

            // get items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // Both arguments keep the signature's order.
                result = await client.GetClient().Organisers_YardDutyCancellation_ListByDateAsync(calendarId, date);
            }

            // return 
            return result;
        }
        /// <summary>
        /// Fetches one yard duty cancellation by id.
        /// </summary>
        public static async Task<YardDutyCancellation> YardDutyCancellation_Get(int itemId)
        {
            // result items
            YardDutyCancellation result = new YardDutyCancellation();

            // get items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The returned record replaces the placeholder.
                result = await client.GetClient().Organisers_YardDutyCancellation_GetAsync(itemId);
            }

            // return 
            return result;
        }
        /// <summary>
        /// Adds yard duty cancellations together with the calendar id.
        /// </summary>
        public static async Task<ICollection<YardDutyCancellation>> YardDutyCancellation_Add(int calendarId, ICollection<YardDutyCancellation> items)
        {
            // result collection
            ICollection<YardDutyCancellation> result = new YardDutyCancellation[] { };

            // save items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The calendar id is sent first, then the items.
                result = await client.GetClient().Organisers_YardDutyCancellation_AddAsync(calendarId, items);

            }

            // return 
            return result;
        }
        /// <summary>
        /// Deletes one yard duty cancellation by id.
        /// </summary>
        public static async Task YardDutyCancellation_Delete(int id)
        {
            // delete item
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // No value comes back; failure surfaces only as an exception.
                await client.GetClient().Organisers_YardDutyCancellation_DeleteAsync(id);
            }

            // complete
            return;
        }
        #endregion

        #endregion CALENDAR SETUP AND MANAGEMENT 

        #region DATA EXPORT

        #region Digest

        /// <summary>
        /// Returns the lesson digest rows for a calendar on a date through the GetDigest operation,
        /// which is a separate operation from the one behind GetTimetableBundleData.
        /// </summary>
        public static async Task<ICollection<LessonDigest>> GetDigestData(int calendarId, DateTime date)
        {

            // init base collection
            ICollection<LessonDigest> result;

            // get base collection
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // Both arguments are forwarded unchanged.
                result = await client.GetClient().Organisers_GetDigestAsync(calendarId, date);
            }

            // return result
            return result;
        }
        /// <summary>
        /// Returns digest cycle rows, a LessonDigestCycle element type distinct from LessonDigest,
        /// for the same calendar and date inputs.
        /// </summary>
        public static async Task<ICollection<LessonDigestCycle>> GetDigestCycleData(int calendarId, DateTime date)
        {

            // init base collection
            ICollection<LessonDigestCycle> result;

            // get base collection
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The result is returned as the proxy produced it.
                result = await client.GetClient().Organisers_GetDigestCycleAsync(calendarId, date);
            }

            // return result
            return result;
        }
        #endregion

        #region DO

        /// <summary>
        /// Returns one BaseReasonData object for a calendar and date rather than a collection.
        /// </summary>
        public static async Task<BaseReasonData> GetBaseReasonData(int calendarId, DateTime date)
        {
            // baseDO collection
            BaseReasonData result;

            // get baseDO collection
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // Whatever the proxy returns, including null, is returned unchanged.
                result = await client.GetClient().Organisers_GetBaseReasonDataAsync(calendarId, date);
            }

            // return baseDO
            return result;
        }

        /// <summary>
        /// Same inputs and result type as GetBaseReasonData, but calls the recycled variant.
        /// </summary>
        public static async Task<BaseReasonData> GetBaseRecycledReasonData(int calendarId, DateTime date)
        {
            // baseDO collection
            BaseReasonData result;

            // get baseDO collection
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The calendar id and date are forwarded unchanged.
                result = await client.GetClient().Organisers_GetBaseRecycledReasonDataAsync(calendarId, date);
            }

            // return baseDO
            return result;
        }

        /// <summary>
        /// Loads base teacher data for a whole calendar, with no date sent.
        /// </summary>
        public static async Task<BaseTeacherDOData> GetBaseTeacherDOData(int calendarId)
        {
            // baseDO collection
            BaseTeacherDOData result;

            // get baseDO collection
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The calendar id is the only argument.
                result = await client.GetClient().Organisers_GetBaseTeacherDODataAsync(calendarId);
            }

            // return baseDO
            return result;
        }

        /// <summary>
        /// Keyed by a teacher id rather than a calendar id, unlike the other base data loaders.
        /// </summary>
        public static async Task<SingleTeacherDOData> GetSingleTeacherDOData(int teacherId)
        {
            // baseDO collection
            SingleTeacherDOData result;

            // get baseDO collection
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The returned object is passed back unchanged.
                result = await client.GetClient().Organisers_GetSingleTeacherDODataAsync(teacherId);
            }

            // return baseDO
            return result;
        }
        /// <summary>
        /// Same result type as GetBaseTeacherDOData, narrowed to one date.
        /// </summary>
        public static async Task<BaseTeacherDOData> GetBaseTeacherDOData_ForDate(int calendarId, DateTime date)
        {
            // teacherDO
            BaseTeacherDOData result;

            // get teacherDO
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The date is forwarded with its time part unchanged.
                result = await client.GetClient().Organisers_GetBaseTeacherDOData_ForDateAsync(calendarId, date);
            }

            // return teacherDO
            return result;
        }
        /// <summary>
        /// The start and end dates are forwarded as given. Whether the range includes its end
        /// points is decided by the service.
        /// </summary>
        public static async Task<BaseTeacherDOData> GetBaseTeacherDOData_ForDateRange(int calendarId, DateTime startDate, DateTime endDate)
        {
            // teacherDO
            BaseTeacherDOData result;

            // get teacherDO
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                result = await client.GetClient().Organisers_GetBaseTeacherDOData_ForDateRangeAsync(calendarId, startDate, endDate);
            }

            // return teacherDO
            return result;
        }
        /// <summary>
        /// Loads emergency teacher data for a single date.
        /// </summary>
        public static async Task<BaseEmergencyTeacherDOData> GetBaseEmergencyTeacherDOData_ForDate(int calendarId, DateTime date)
        {
            // emergencyTeacherDO
            BaseEmergencyTeacherDOData result;

            // get emergencyTeacherDO
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // Both arguments keep the signature's order.
                result = await client.GetClient().Organisers_GetBaseEmergencyTeacherDOData_ForDateAsync(calendarId, date);
            }

            // return emergencyTeacherDO
            return result;
        }
        /// <summary>
        /// The range variant of the emergency teacher loader. Start and end are forwarded as given,
        /// without checking that start precedes end.
        /// </summary>
        public static async Task<BaseEmergencyTeacherDOData> GetBaseEmergencyTeacherDOData_ForDateRange(int calendarId, DateTime startDate, DateTime endDate)
        {
            // emergencyTeacherDO
            BaseEmergencyTeacherDOData result;

            // get emergencyTeacherDO
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The three arguments reach the proxy in the signature's order.
                result = await client.GetClient().Organisers_GetBaseEmergencyTeacherDOData_ForDateRangeAsync(calendarId, startDate, endDate);
            }

            // return emergencyTeacherDO
            return result;
        }
        /// <summary>
        /// Loads base room data for a whole calendar.
        /// </summary>
        public static async Task<BaseRoomDOData> GetBaseRoomDOData(int calendarId)
        {
            // roomDO
            BaseRoomDOData result;

            // get roomDO
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The calendar id is the only argument.
                result = await client.GetClient().Organisers_GetBaseRoomDODataAsync(calendarId);
            }

            // return roomDO
            return result;
        }
        /// <summary>
        /// Same result type as GetBaseRoomDOData, narrowed to one date.
        /// </summary>
        public static async Task<BaseRoomDOData> GetBaseRoomDOData_ForDate(int calendarId, DateTime date)
        {
            // roomDO
            BaseRoomDOData result;

            // get roomDO
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The date is forwarded unchanged.
                result = await client.GetClient().Organisers_GetBaseRoomDOData_ForDateAsync(calendarId, date);
            }

            // return roomDO
            return result;
        }
        /// <summary>
        /// The range variant of the room loader. The dates are forwarded without an order check.
        /// </summary>
        public static async Task<BaseRoomDOData> GetBaseRoomDOData_ForDateRange(int calendarId, DateTime startDate, DateTime endDate)
        {
            // roomDO
            BaseRoomDOData result;

            // get roomDO
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The result is returned as received.
                result = await client.GetClient().Organisers_GetBaseRoomDOData_ForDateRangeAsync(calendarId, startDate, endDate);
            }

            // return roomDO
            return result;
        }
        /// <summary>
        /// Loads base student data for a whole calendar.
        /// </summary>
        public static async Task<BaseStudentDOData> GetBaseStudentDOData(int calendarId)
        {
            // studentDO
            BaseStudentDOData result;

            // get studentDO
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The calendar id is the only argument.
                result = await client.GetClient().Organisers_GetBaseStudentDODataAsync(calendarId);
            }

            // return studentDO
            return result;
        }
        /// <summary>
        /// Same result type as GetBaseStudentDOData, narrowed to one date.
        /// </summary>
        public static async Task<BaseStudentDOData> GetBaseStudentDOData_ForDate(int calendarId, DateTime date)
        {
            // studentDO
            BaseStudentDOData result;

            // get studentDO
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The date is forwarded unchanged.
                result = await client.GetClient().Organisers_GetBaseStudentDOData_ForDateAsync(calendarId, date);
            }

            // return studentDO
            return result;
        }
        /// <summary>
        /// Returns one CalendarActivityBundle for the calendar rather than separate activity
        /// collections.
        /// </summary>
        public static async Task<CalendarActivityBundle> GetCalendarActivityData(int calendarId)
        {
            // calendarActivityDO
            CalendarActivityBundle result;

            // get calendarActivityDO
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The calendar id is the only argument.
                result = await client.GetClient().Organisers_GetCalendarActivityDataAsync(calendarId);
            }

            // return calendarActivityDO
            return result;
        }
        /// <summary>
        /// Same bundle type, narrowed to one date.
        /// </summary>
        public static async Task<CalendarActivityBundle> GetCalendarActivityData_ForDate(int calendarId, DateTime date)
        {
            // calendarActivityDO
            CalendarActivityBundle result;

            // get calendarActivityDO
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The date is forwarded with its time part unchanged.
                result = await client.GetClient().Organisers_GetCalendarActivityData_ForDateAsync(calendarId, date);
            }

            // return calendarActivityDO
            return result;
        }

        /// <summary>
        /// get single teacher to fill a report
        /// </summary>
        public static async Task<FullTeacherDOData> GetAllDOData_ForTeacher(int calendarId, string teacherCode)
        {
            // get teacherDO
            FullTeacherDOData result;

            // get teacherDO
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // teacherCode is a string code, not a numeric id, and it is forwarded with the
                // calendar id unchanged.
                result = await client.GetClient().Organisers_GetAllDOData_ForTeacherAsync(calendarId, teacherCode);
            }

            // return teacherDO
            return result;
        }
        /// <summary>
        /// The student lookup returns FullTeacherDOData, the same type as the teacher lookup,
        /// because that is what the service operation returns.
        /// </summary>
        public static async Task<FullTeacherDOData> GetAllDOData_ForStudent(int calendarId, string studentCode)
        {
            // studentDO
            FullTeacherDOData result;

            // get studentDO
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                result = await client.GetClient().Organisers_GetAllDOData_ForStudentAsync(calendarId, studentCode);
            }

            // return studentDO
            return result;
        }
        #region DO calendar archive

        /// <summary>
        /// Takes no arguments and returns the archive list the service reports.
        /// </summary>
        public static async Task<ICollection<DOCalendarArchive>> DOCalendarArchiveList()
        {
            // init archives
            ICollection<DOCalendarArchive> result = new DOCalendarArchive[] { };

            // get archives
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The empty starting array is replaced on success.
                result = await client.GetClient().Organisers_DOCalendarArchiveListAsync();
            }

            // return archives
            return result;
        }

        #endregion DO calendar archive

        #region DOF

        /// <summary>
        /// Returns IEnumerable statistics for one calendar; the sequence from the proxy is passed
        /// back unchanged.
        /// </summary>
        public static async Task<IEnumerable<DO_GetFileUncountedResult>> GetFileUncountedStatistics(int calendarId)
        {
            // init stats result
            IEnumerable<DO_GetFileUncountedResult> result;

            // get file uncounted items
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The calendar id is the only argument.
                result = await client.GetClient().Organisers_GetFileUncountedStatisticsAsync(calendarId);
            }

            // return uncounted stats
            return result;
        }

        /// <summary>
        /// get the students for a studentclass/timeframe
        /// </summary>
        public static async Task<StudentRoll> GetStudentsForStudentClass(int calendarId, string studentCode, int tfOrderNum, DateTime date)
        {
            // init studentdata
            StudentRoll result;

            // get students
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // Only Timeframe is set on the ExportOptions built here. Every other option keeps
                // its default value.
                result = await client.GetClient().Organisers_GetStudentsForStudentClassAsync(calendarId, studentCode, new ExportOptions
                {
                    Timeframe = new OrganiserTimeframe
                    {
                        Order = tfOrderNum,
                        Date = date
                    }
                });
            }

            // return students
            return result;
        }

        /// <summary>
        /// get the students for a teacher/timeframe
        /// </summary>
        public static async Task<StudentRoll> GetStudentsForTeacherClass(int calendarId, string teacherCode, int tfOrderNum, DateTime date)
        {
            // init studentdata
            StudentRoll result;

            // get students
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // Builds the same timeframe-only ExportOptions as GetStudentsForStudentClass, but
                // for a teacher code.
                result = await client.GetClient().Organisers_GetStudentsForTeacherClassAsync(calendarId, teacherCode, new ExportOptions
                {
                    Timeframe = new OrganiserTimeframe
                    {
                        Order = tfOrderNum,
                        Date = date
                    }
                });
            }

            // return students
            return result;
        }

        /// <summary>
        /// Process the partial DOF import into a new DOF
        /// </summary>
        public static async Task ProcessPartialDOFImort(int targetFileID, int sourceFileID, DO_ImportOptions options)
        {
            // Returns nothing, so the caller learns of failure only through an exception.
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // The target id comes first and the source id second, matching the proxy call.
                // Both are int, so the compiler cannot catch a call site that swaps them.
                await client.GetClient().Organisers_ProcessPartialDOFImortAsync(targetFileID, sourceFileID, options);
            }
        }

        /// <summary>
        /// Check the partial DOF import for a target DOF
        /// </summary>
        public static async Task<DO_ImportOptions> CheckPartialDOFImort(int targetFileID)
        {
            // result is declared without a value because the awaited call is its only assignment.
            DO_ImportOptions result;
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // Returns the import options the service reports for the target, which can then be
                // passed to ProcessPartialDOFImort.
                result = await client.GetClient().Organisers_CheckPartialDOFImortAsync(targetFileID);
            }

            return result;
        }


        #endregion DOF

        #region rolls

        /// <summary>
        /// Returns the export as the string the service produces. Worked example: with tfOrderNum
        /// 4, options.Timeframe becomes { Date = date, Order = 4 } even if the caller had set
        /// another timeframe before the call.
        /// </summary>
        public static async Task<string> RollForTeacherClassExport(int calendarId, string teacherCode, int tfOrderNum, DateTime date, StudentDisplayOptions sdo, ExportOptions options)
        {
            string result;
            using (ServicesClient<OrganisersClient> client = new ServicesClient<OrganisersClient>())
            {
                // This changes the caller's options object: its Timeframe is replaced by the date
                // and order number given here. A null options or sdo throws NullReferenceException
                // before any service call is made.
                options.Timeframe = new OrganiserTimeframe { Date = date, Order = tfOrderNum };
                // The options travel inside sdo, so they must be attached before the call. The
                // caller's sdo keeps this reference after the method returns.
                sdo.Options = options;
                // Only sdo carries the options to the proxy; the options argument is not passed
                // separately.
                result = await client.GetClient().Organisers_RollForTeacherClassExportAsync(calendarId, teacherCode, sdo);
            }
            return result;
        }
        #endregion rolls

        #endregion

        #endregion DATA EXPORT

    }
}
