/*
 * Serves the main daily-organiser API. Each action reads named arguments from a JSON body and
 * delegates to a static data, bundle or export class. The caller's RequestorId and SchoolId, plus
 * AuthenticationId and Logger for publishing, come from the base controller. Beside the batch Add
 * and Update actions there are per-record Get, Delete, Recycle and Restore actions keyed by "id"
 * or "itemId", parameterless _New factories, and date-scoped lists. Bundle readers gather several
 * entity types for one calendar and date. Some single-id actions wrap the id in a one-element
 * collection so they can reuse a batch method. The calendar lifecycle (add, copy, import,
 * initialise, publish, unpublish) also runs through here.
 */
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
using SelteRia.Business;
using SelteRia.Business.DailyOrganiser;
using CalendarData = SelteRia.Business.DailyOrganiser.CalendarData;
using Student = SelteRia.Business.StaffStudentAP.Student;
using SelteRia.DBData.Primary.SPModels;
using SelteRia.Model;
using SelteRia.Model.Daily;
using SelteRia.Model.StaffStudentAP;
using SelteRia.Model.TDArchive;

namespace SelteRia.Services
{
    /// <summary>
    /// Inherits RequestorId, SchoolId, AuthenticationId and Logger from ServiceController. Several
    /// body keys differ from OrganiserExtController, such as "refId" against "repId" and
    /// "calendarId" against "id" on the activity lists, so clients cannot switch controllers
    /// without changing their requests.
    /// </summary>
    public class OrganisersController : ServiceController
    {
        /// <summary>
        /// Reads "refId", whereas OrganiserExtController's AssignCount reads "repId" for the same
        /// data method.
        /// </summary>
        public Task<decimal> AssignCount([FromBody] JObject body) => TeacherReplacementData.AssignCount(body.Arg<int>("calendarId"), body.Arg<DateTime>("date"), body.Arg<int>("refId"), body.Arg<decimal>("count"), RequestorId);

        public Task<string> AssignNote([FromBody] JObject body) => TeacherReplacementData.AssignNote(body.Arg<int>("calendarId"), body.Arg<DateTime>("date"), body.Arg<int>("refId"), body.Arg<string>("note"), RequestorId);

        /// <summary>
        /// Takes a room code string and an "allInComp" flag for one calendar, date and "refId", and
        /// returns no value.
        /// </summary>
        public Task AssignReplacementRoom([FromBody] JObject body) => RoomAvailabilityReplacementData.AssignReplacementRoom(body.Arg<int>("calendarId"), body.Arg<DateTime>("date"), body.Arg<int>("refId"), body.Arg<string>("roomCode"), body.Arg<bool>("allInComp"), RequestorId);

        /// <summary>
        /// Uses the same keys as AssignNote above, but goes to
        /// RoomAvailabilityReplacementData.AssignNote instead of TeacherReplacementData. Clients
        /// tell the two apart only by the action name.
        /// </summary>
        public Task<string> AssignReplacementRoomNote([FromBody] JObject body) => RoomAvailabilityReplacementData.AssignNote(body.Arg<int>("calendarId"), body.Arg<DateTime>("date"), body.Arg<int>("refId"), body.Arg<string>("note"), RequestorId);

        /// <summary>
        /// Reads a "replacements" list of ReplacementTeacherAssignment items and sends all of them
        /// for one calendar and date in a single call.
        /// </summary>
        public Task AssignReplacementTeachers([FromBody] JObject body) => TeacherReplacementData.AssignReplacementTeacher(body.Arg<int>("calendarId"), body.Arg<DateTime>("date"), body.Arg<IEnumerable<ReplacementTeacherAssignment>>("replacements"), RequestorId);

        public Task<IEnumerable<BulletinMessage>> BulletinMessage_Add([FromBody] JObject body) => BulletinData.AddBulletinMessages(body.Arg<IEnumerable<BulletinMessage>>("items"), body.Arg<int>("calendarId"), SchoolId, RequestorId);

        /// <summary>
        /// Single-record reads use the key "itemId", while single deletes, recycles and restores
        /// use "id".
        /// </summary>
        public Task<BulletinMessage> BulletinMessage_Get([FromBody] JObject body) => BulletinData.GetBulletinMessage(body.Arg<int>("itemId"), RequestorId);

        public Task<IEnumerable<BulletinMessage>> BulletinMessage_List([FromBody] JObject body) => BulletinData.GetBulletinMessageList(body.Arg<int>("calendarId"), RequestorId);

        /// <summary>
        /// Takes no body and returns the object directly rather than a Task. Null is passed as the
        /// first argument to GetNewBulletinMessage.
        /// </summary>
        public BulletinMessage BulletinMessage_New() => BulletinData.GetNewBulletinMessage(null, RequestorId);

        public Task<IEnumerable<BulletinMessage>> BulletinMessage_Update([FromBody] JObject body) => BulletinData.UpdateBulletinMessages(body.Arg<IEnumerable<BulletinMessage>>("items"), RequestorId);

        public Task<CalendarActivityDay> CalendarActivityDay_Get([FromBody] JObject body) => CalendarActivityDayData.GetCalendarActivityDay(body.Arg<int>("itemId"), RequestorId);

        /// <summary>
        /// Reads "calendarId"; OrganiserExtController reads "id" for the same
        /// GetCalendarActivityDay_List.
        /// </summary>
        public Task<IEnumerable<CalendarActivityDay>> CalendarActivityDay_List([FromBody] JObject body) => CalendarActivityDayData.GetCalendarActivityDay_List(body.Arg<int>("calendarId"), RequestorId);

        /// <summary>
        /// The date key here is "selectedDate", not "date".
        /// </summary>
        public Task<IEnumerable<CalendarActivityDay>> CalendarActivityDay_ListByDate([FromBody] JObject body) => CalendarActivityDayData.GetCalendarActivityDay_ListForCalendar(body.Arg<int>("calendarId"), body.Arg<DateTime>("selectedDate"), RequestorId);

        /// <summary>
        /// Takes an "activityIds" array and passes it in one call, so several activities are read
        /// together.
        /// </summary>
        public Task<IEnumerable<CalendarActivityDay>> CalendarActivityDay_ListForActivities([FromBody] JObject body) => CalendarActivityDayData.GetCalendarActivityDay_ListForActivities(body.Arg<IEnumerable<int>>("activityIds"), RequestorId);

        /// <summary>
        /// Combines activity days with their rooms for one calendar and date.
        /// </summary>
        public Task<IEnumerable<CalendarActivityDay>> CalendarActivityDays_WithRoomsForCalendar([FromBody] JObject body) => CalendarActivityDayData.CalendarActivityDays_WithRoomsForCalendar(body.Arg<int>("calendarId"), body.Arg<DateTime>("date"), RequestorId);

        public Task<CalendarActivityRollClass> CalendarActivityRollClass_Get([FromBody] JObject body) => CalendarActivityRollClassData.GetCalendarActivityRollClass(body.Arg<int>("itemId"), RequestorId);

        /// <summary>
        /// Reads "calendarId"; the OrganiserExtController version reads "id".
        /// </summary>
        public Task<IEnumerable<CalendarActivityRollClass>> CalendarActivityRollClass_List([FromBody] JObject body) => CalendarActivityRollClassData.GetCalendarActivityRollClass_ListForCalendar(body.Arg<int>("calendarId"), RequestorId);

        public Task<IEnumerable<CalendarActivityRollClass>> CalendarActivityRollClass_ListForActivities([FromBody] JObject body) => CalendarActivityRollClassData.GetCalendarActivityRollClass_ListForActivities(body.Arg<IEnumerable<int>>("activityIds"), RequestorId);

        public Task<CalendarActivityRoom> CalendarActivityRoom_Get([FromBody] JObject body) => CalendarActivityRoomData.GetCalendarActivityRoom(body.Arg<int>("itemId"), RequestorId);

        public Task<IEnumerable<CalendarActivityRoom>> CalendarActivityRoom_List([FromBody] JObject body) => CalendarActivityRoomData.GetCalendarActivityRoom_List(body.Arg<int>("calendarId"), RequestorId);

        /// <summary>
        /// The key is "activityDayIds", while the student list below uses "dayIds" for the same
        /// kind of filter.
        /// </summary>
        public Task<IEnumerable<CalendarActivityRoom>> CalendarActivityRoom_ListForActivityDays([FromBody] JObject body) => CalendarActivityRoomData.GetCalendarActivityRoom_ListForActivityDays(body.Arg<IEnumerable<int>>("activityDayIds"), RequestorId);

        /// <summary>
        /// Calls the non-_V3 AddCalendarActivityStudents, unlike OrganiserExtController.
        /// </summary>
        public Task<IEnumerable<CalendarActivityStudent>> CalendarActivityStudent_Add([FromBody] JObject body) => CalendarActivityStudentData.AddCalendarActivityStudents(body.Arg<IEnumerable<CalendarActivityStudent>>("items"), SchoolId, null, null, RequestorId);

        /// <summary>
        /// Reads a list of "oldIds" and one "newId", and merges the links into that single target.
        /// </summary>
        public Task CalendarActivityStudent_Consolidate([FromBody] JObject body) => CalendarActivityStudentData.ConsolidateStudentLinks(body.Arg<IEnumerable<int>>("oldIds"), body.Arg<int>("newId"), RequestorId);

        /// <summary>
        /// Removes one student link by "id"; the Recycle and Restore actions below act on the same
        /// key.
        /// </summary>
        public Task CalendarActivityStudent_Delete([FromBody] JObject body) => CalendarActivityStudentData.DeleteCalendarActivityStudent(body.Arg<int>("id"), RequestorId);

        public Task<CalendarActivityStudent> CalendarActivityStudent_Get([FromBody] JObject body) => CalendarActivityStudentData.GetCalendarActivityStudent(body.Arg<int>("itemId"), RequestorId);

        /// <summary>
        /// The filter key is "dayIds".
        /// </summary>
        public Task<IEnumerable<CalendarActivityStudent>> CalendarActivityStudent_ListForActivityDays([FromBody] JObject body) => CalendarActivityStudentData.GetCalendarActivityStudent_ListForActivityDays(body.Arg<IEnumerable<int>>("dayIds"), RequestorId);

        /// <summary>
        /// Recycle and Restore take a single "id" and return nothing.
        /// </summary>
        public Task CalendarActivityStudent_Recycle([FromBody] JObject body) => CalendarActivityStudentData.RecycleCalendarActivityStudent(body.Arg<int>("id"), RequestorId);

        public Task CalendarActivityStudent_Restore([FromBody] JObject body) => CalendarActivityStudentData.RestoreCalendarActivityStudent(body.Arg<int>("id"), RequestorId);

        public Task<IEnumerable<CalendarActivityStudent>> CalendarActivityStudent_Update([FromBody] JObject body) => CalendarActivityStudentData.UpdateCalendarActivityStudents(body.Arg<IEnumerable<CalendarActivityStudent>>("items"), null, null, RequestorId);

        /// <summary>
        /// Non-_V3 add with SchoolId and two nulls.
        /// </summary>
        public Task<IEnumerable<CalendarActivityTeacherRoomLink>> CalendarActivityTeacherRoomLink_Add([FromBody] JObject body) => CalendarActivityTeacherRoomLinkData.AddCalendarActivityTeacherRoomLinks(body.Arg<IEnumerable<CalendarActivityTeacherRoomLink>>("items"), SchoolId, null, null, RequestorId);

        /// <summary>
        /// Reads an "activityId" and a list of CalActLinkage items, and passes both together to
        /// BuildLinkData.
        /// </summary>
        public Task CalendarActivityTeacherRoomLink_Build([FromBody] JObject body) => CalendarActivityTeacherRoomLinkData.BuildLinkData(body.Arg<int>("activityId"), body.Arg<IEnumerable<CalActLinkage>>("linkages"), RequestorId);

        /// <summary>
        /// Removes one link by "id".
        /// </summary>
        public Task CalendarActivityTeacherRoomLink_Delete([FromBody] JObject body) => CalendarActivityTeacherRoomLinkData.DeleteCalendarActivityTeacherRoomLink(body.Arg<int>("id"), RequestorId);

        public Task<CalendarActivityTeacherRoomLink> CalendarActivityTeacherRoomLink_Get([FromBody] JObject body) => CalendarActivityTeacherRoomLinkData.GetCalendarActivityTeacherRoomLink(body.Arg<int>("itemId"), RequestorId);

        public Task CalendarActivityTeacherRoomLink_Recycle([FromBody] JObject body) => CalendarActivityTeacherRoomLinkData.RecycleCalendarActivityTeacherRoomLink(body.Arg<int>("id"), RequestorId);

        public Task CalendarActivityTeacherRoomLink_Restore([FromBody] JObject body) => CalendarActivityTeacherRoomLinkData.RestoreCalendarActivityTeacherRoomLink(body.Arg<int>("id"), RequestorId);

        public Task<IEnumerable<CalendarActivityTeacherRoomLink>> CalendarActivityTeacherRoomLink_Update([FromBody] JObject body) => CalendarActivityTeacherRoomLinkData.UpdateCalendarActivityTeacherRoomLinks(body.Arg<IEnumerable<CalendarActivityTeacherRoomLink>>("items"), null, null, RequestorId);

        public Task<CalendarActivityTeacher> CalendarActivityTeacher_Get([FromBody] JObject body) => CalendarActivityTeacherData.GetCalendarActivityTeacher(body.Arg<int>("itemId"), RequestorId);

        public Task<IEnumerable<CalendarActivityTeacher>> CalendarActivityTeacher_List([FromBody] JObject body) => CalendarActivityTeacherData.GetCalendarActivityTeacher_List(body.Arg<int>("calendarId"), RequestorId);

        public Task<IEnumerable<CalendarActivityTeacher>> CalendarActivityTeacher_ListForActivityDays([FromBody] JObject body) => CalendarActivityTeacherData.GetCalendarActivityTeacher_ListForActivityDays(body.Arg<IEnumerable<int>>("activityDayIds"), RequestorId);

        /// <summary>
        /// The Get for a timeframe calls GetCalendarActivityPeriod.
        /// </summary>
        public Task<CalendarActivityTimeframe> CalendarActivityTimeframe_Get([FromBody] JObject body) => CalendarActivityTimeframeData.GetCalendarActivityPeriod(body.Arg<int>("itemId"), RequestorId);

        public Task<IEnumerable<CalendarActivityTimeframe>> CalendarActivityTimeframe_List([FromBody] JObject body) => CalendarActivityTimeframeData.GetCalendarActivityTimeframe_List(body.Arg<int>("calendarId"), RequestorId);

        /// <summary>
        /// Filters timeframes by "dayIds".
        /// </summary>
        public Task<IEnumerable<CalendarActivityTimeframe>> CalendarActivityTimeframe_ListForDays([FromBody] JObject body) => CalendarActivityTimeframeData.GetCalendarActivityTimeframe_ListForDays(body.Arg<IEnumerable<int>>("dayIds"), RequestorId);

        /// <summary>
        /// Takes a single "activity" object, not an items array, plus SchoolId.
        /// </summary>
        public Task CalendarActivity_BulkSave([FromBody] JObject body) => CalendarActivityData.CalendarActivity_BulkSave(body.Arg<CalendarActivity>("activity"), SchoolId, RequestorId);

        /// <summary>
        /// The only single-record delete here that also passes SchoolId.
        /// </summary>
        public Task CalendarActivity_Delete([FromBody] JObject body) => CalendarActivityData.DeleteCalendarActivity(body.Arg<int>("id"), SchoolId, RequestorId);

        public Task<CalendarActivity> CalendarActivity_Get([FromBody] JObject body) => CalendarActivityData.GetCalendarActivity(body.Arg<int>("itemId"), RequestorId);

        public Task<IEnumerable<CalendarActivity>> CalendarActivity_List([FromBody] JObject body) => CalendarActivityData.GetCalendarActivity_List(body.Arg<int>("calendarId"), RequestorId);

        /// <summary>
        /// Lists activities for one calendar and one "date".
        /// </summary>
        public Task<IEnumerable<CalendarActivity>> CalendarActivity_ListForCalendar([FromBody] JObject body) => CalendarActivityData.GetCalendarActivity_ListForCalendar(body.Arg<int>("calendarId"), body.Arg<DateTime>("date"), RequestorId);

        /// <summary>
        /// Filters by an integer "type" within the calendar.
        /// </summary>
        public Task<IEnumerable<CalendarActivity>> CalendarActivity_ListForType([FromBody] JObject body) => CalendarActivityData.GetCalendarActivity_ListForType(body.Arg<int>("calendarId"), body.Arg<int>("type"), RequestorId);

        /// <summary>
        /// Body-less factory; passes null first and returns the activity directly.
        /// </summary>
        public CalendarActivity CalendarActivity_New() => CalendarActivityData.GetNewCalendarActivity(null, RequestorId);

        /// <summary>
        /// Passes the literal false after RequestorId as the last argument to
        /// UpdateCalendarActivities.
        /// </summary>
        public Task<IEnumerable<CalendarActivity>> CalendarActivity_Update([FromBody] JObject body) => CalendarActivityData.UpdateCalendarActivities(body.Arg<IEnumerable<CalendarActivity>>("items"), null, null, RequestorId, false);

        /// <summary>
        /// Argument order is calendarId first, then the items, then SchoolId and two nulls.
        /// </summary>
        public Task<IEnumerable<CalendarDayEdit>> CalendarDayEdit_Add([FromBody] JObject body) => CalendarDayEditData.AddCalendarDayEdits(body.Arg<int>("calendarId"), body.Arg<IEnumerable<CalendarDayEdit>>("items"), SchoolId, null, null, RequestorId);

        /// <summary>
        /// Unlike the other single deletes, this returns a list of CalendarDayEdit records,
        /// whatever DeleteCalendarDayEdit hands back. It needs both "calendarId" and "id".
        /// </summary>
        public Task<IEnumerable<CalendarDayEdit>> CalendarDayEdit_Delete([FromBody] JObject body) => CalendarDayEditData.DeleteCalendarDayEdit(body.Arg<int>("calendarId"), body.Arg<int>("id"), RequestorId);

        public Task<CalendarDayEdit> CalendarDayEdit_Get([FromBody] JObject body) => CalendarDayEditData.GetCalendarDayEdit(body.Arg<int>("itemId"), RequestorId);

        /// <summary>
        /// Reads calendarId, date and an integer type, and returns one CalendarDayEdit from
        /// GetCalendarDayEdit_WithTypeBefore.
        /// </summary>
        public Task<CalendarDayEdit> CalendarDayEdit_GetLastBeforeWithType([FromBody] JObject body) => CalendarDayEditData.GetCalendarDayEdit_WithTypeBefore(body.Arg<int>("calendarId"), body.Arg<DateTime>("date"), body.Arg<int>("type"), RequestorId);

        /// <summary>
        /// Lists the day edits for a calendar after the given date.
        /// </summary>
        public Task<IEnumerable<CalendarDayEdit>> CalendarDayEdit_ListForCalendarAfterDate([FromBody] JObject body) => CalendarDayEditData.GetCalendarDayEdit_ListForCalendarAfterDate(body.Arg<int>("calendarId"), body.Arg<DateTime>("date"), RequestorId);

        public Task<IEnumerable<CalendarDayEdit>> CalendarDayEdit_ListForCalendarAndDate([FromBody] JObject body) => CalendarDayEditData.GetCalendarDayEdit_ListForCalendarAndDate(body.Arg<int>("calendarId"), body.Arg<DateTime>("date"), RequestorId);

        public Task<IEnumerable<CalendarDayEdit>> CalendarDayEdit_ListForCalendarAndType([FromBody] JObject body) => CalendarDayEditData.GetCalendarDayEdit_ListForCalendarAndType(body.Arg<int>("calendarId"), body.Arg<int>("type"), RequestorId);

        public Task<IEnumerable<CalendarDayEdit>> CalendarDayEdit_ListForCalendar([FromBody] JObject body) => CalendarDayEditData.GetCalendarDayEdit_ListForCalendar(body.Arg<int>("calendarId"), RequestorId);

        /// <summary>
        /// Filters by calendar, date and type together.
        /// </summary>
        public Task<IEnumerable<CalendarDayEdit>> CalendarDayEdit_ListForCalendarDateAndType([FromBody] JObject body) => CalendarDayEditData.GetCalendarDayEdit_ListForCalendarDateAndType(body.Arg<int>("calendarId"), body.Arg<DateTime>("date"), body.Arg<int>("type"), RequestorId);

        public CalendarDayEdit CalendarDayEdit_New() => CalendarDayEditData.GetNewCalendarDayEdit(null, RequestorId);

        public Task CalendarDayEdit_Recycle([FromBody] JObject body) => CalendarDayEditData.RecycleCalendarDayEdit(body.Arg<int>("id"), RequestorId);

        public Task CalendarDayEdit_Restore([FromBody] JObject body) => CalendarDayEditData.RestoreCalendarDayEdit(body.Arg<int>("id"), RequestorId);

        /// <summary>
        /// The calendar id comes before the items, as in CalendarDayEdit_Add.
        /// </summary>
        public Task<IEnumerable<CalendarDayEdit>> CalendarDayEdit_Update([FromBody] JObject body) => CalendarDayEditData.UpdateCalendarDayEdits(body.Arg<int>("calendarId"), body.Arg<IEnumerable<CalendarDayEdit>>("items"), null, null, RequestorId);

        /// <summary>
        /// Passes the inherited Logger as the last positional argument.
        /// </summary>
        public Task<IEnumerable<Calendar>> Calendar_Add([FromBody] JObject body) => CalendarData.AddCalendars(body.Arg<IEnumerable<Calendar>>("items"), SchoolId, null, null, RequestorId, Logger);

        /// <summary>
        /// Identical to Calendar_Add except for the named argument noPublish: true, which is the
        /// only thing separating the two actions.
        /// </summary>
        public Task<IEnumerable<Calendar>> Calendar_AddNoPublish([FromBody] JObject body) => CalendarData.AddCalendars(body.Arg<IEnumerable<Calendar>>("items"), SchoolId, null, null, RequestorId, Logger, noPublish: true);

        /// <summary>
        /// Copies one calendar under a "newName" string and returns the resulting Calendar.
        /// </summary>
        public Task<Calendar> Calendar_Copy([FromBody] JObject body) => CalendarData.CopyCalendar(body.Arg<int>("calendarId"), body.Arg<string>("newName"), RequestorId);

        /// <summary>
        /// No body; counts calendars for the inherited SchoolId.
        /// </summary>
        public Task<int> Calendar_Count() => CalendarData.GetCalendarCount(SchoolId, RequestorId);

        /// <summary>
        /// Deletes one calendar by "id".
        /// </summary>
        public Task Calendar_Delete([FromBody] JObject body) => CalendarData.DeleteCalendar(body.Arg<int>("id"), RequestorId);

        /// <summary>
        /// Wraps the single "dofId" in a collection expression so it can call the list-based
        /// GetCalendarListForDOFs, with true as the flag.
        /// </summary>
        public Task<IEnumerable<Calendar>> Calendar_ForDOF([FromBody] JObject body) => CalendarData.GetCalendarListForDOFs([body.Arg<int>("dofId")], true, RequestorId);

        public Task<Calendar> Calendar_Get([FromBody] JObject body) => CalendarData.GetCalendar(body.Arg<int>("itemId"), RequestorId);

        /// <summary>
        /// Initialises a calendar as of the given date and returns nothing.
        /// </summary>
        public Task Calendar_Initialise([FromBody] JObject body) => CalendarData.InitialiseCalendar(body.Arg<int>("calendarId"), body.Arg<DateTime>("date"), RequestorId);

        /// <summary>
        /// Calendar_Legacy and Calendar_List both pass SchoolId and true, but they call different
        /// methods.
        /// </summary>
        public Task<IEnumerable<Calendar>> Calendar_Legacy() => CalendarData.GetCalendar_Legacy(SchoolId, true, RequestorId);

        public Task<IEnumerable<Calendar>> Calendar_List() => CalendarData.GetCalendar_List(SchoolId, true, RequestorId);

        /// <summary>
        /// No body; returns the unlinked calendars for the caller's school.
        /// </summary>
        public Task<IEnumerable<Calendar>> Calendar_List_Unlinked() => CalendarData.GetUnlinkedCalendar_List(SchoolId, RequestorId);

        public Calendar Calendar_New() => CalendarData.GetNewCalendar(null, RequestorId);

        /// <summary>
        /// Publishing passes AuthenticationId and Logger as well as SchoolId and RequestorId. The
        /// bool result is returned as-is.
        /// </summary>
        public Task<bool> Calendar_Publish([FromBody] JObject body) => CalendarData.PublishCalendar(body.Arg<int>("calendarId"), SchoolId, RequestorId, AuthenticationId, Logger);

        /// <summary>
        /// Unlike OrganiserExtController's Calendar_Published actions, this takes no body, so it
        /// always uses the inherited SchoolId.
        /// </summary>
        public Task<int> Calendar_Published() => CalendarData.GetPublishedCalendarID(SchoolId, RequestorId);

        public Task Calendar_Recycle([FromBody] JObject body) => CalendarData.RecycleCalendar(body.Arg<int>("id"), RequestorId);

        public Task Calendar_Restore([FromBody] JObject body) => CalendarData.RestoreCalendar(body.Arg<int>("id"), RequestorId);

        /// <summary>
        /// Mirrors Calendar_Publish with the same five arguments, calling UnpublishCalendar.
        /// </summary>
        public Task<bool> Calendar_Unpublish([FromBody] JObject body) => CalendarData.UnpublishCalendar(body.Arg<int>("calendarId"), SchoolId, RequestorId, AuthenticationId, Logger);

        public Task<IEnumerable<Calendar>> Calendar_Update([FromBody] JObject body) => CalendarData.UpdateCalendars(body.Arg<IEnumerable<Calendar>>("items"), null, null, RequestorId);

        public Task<IEnumerable<CancellationReason>> CancellationReason_Add([FromBody] JObject body) => CancellationReasonData.AddCancellationReasons(body.Arg<IEnumerable<CancellationReason>>("items"), SchoolId, null, null, RequestorId);

        /// <summary>
        /// Reads the relocation target as "relocateItemId", while the room-availability and
        /// teacher-absence reason deletes read "relocateToId".
        /// </summary>
        public Task CancellationReason_Delete([FromBody] JObject body) => CancellationReasonData.DeleteCancellationReason(body.Arg<int>("id"), body.Arg<int>("relocateItemId"), RequestorId);

        public Task<CancellationReason> CancellationReason_Get([FromBody] JObject body) => CancellationReasonData.GetCancellationReason(body.Arg<int>("itemId"), RequestorId);

        /// <summary>
        /// Returns how many records use the reason given by "reasonId"; the room and absence reason
        /// actions follow the same pattern.
        /// </summary>
        public Task<int> CancellationReason_InUseCount([FromBody] JObject body) => CancellationReasonData.GetCancellationReasonInUseCount(body.Arg<int>("reasonId"), RequestorId);

        public Task<IEnumerable<CancellationReason>> CancellationReason_ListForCalendar([FromBody] JObject body) => CancellationReasonData.GetCancellationReason_ListForCalendar(body.Arg<int>("calendarId"), RequestorId);

        /// <summary>
        /// Wraps the one "calendarId" in a collection expression to call the multi-calendar
        /// GetCancellationReason_ListForCalendars.
        /// </summary>
        public Task<IEnumerable<CancellationReason>> CancellationReason_ListForCalendarWithRecycled([FromBody] JObject body) => CancellationReasonData.GetCancellationReason_ListForCalendars([body.Arg<int>("calendarId")], RequestorId);

        /// <summary>
        /// Wraps the single "id" in a collection and moves it to "reallocateId" through the batch
        /// ReallocateCancellationReasons.
        /// </summary>
        public Task CancellationReason_Reallocate([FromBody] JObject body) => CancellationReasonData.ReallocateCancellationReasons([body.Arg<int>("id")], body.Arg<int>("reallocateId"), RequestorId);

        public Task CancellationReason_Recycle([FromBody] JObject body) => CancellationReasonData.RecycleCancellationReason(body.Arg<int>("id"), RequestorId);

        public Task CancellationReason_Restore([FromBody] JObject body) => CancellationReasonData.RestoreCancellationReason(body.Arg<int>("id"), RequestorId);

        public Task<IEnumerable<CancellationReason>> CancellationReason_Update([FromBody] JObject body) => CancellationReasonData.UpdateCancellationReasons(body.Arg<IEnumerable<CancellationReason>>("items"), null, null, RequestorId);

        /// <summary>
        /// No body; returns an array of archive entries for the caller's school.
        /// </summary>
        public Task<DOCalendarArchive[]> DOCalendarArchiveList() => DailyOrganiserArchiveData.GetDOCalendarArchiveList(SchoolId, RequestorId);

        public Task<IEnumerable<DOSetting>> DOSetting_Add([FromBody] JObject body) => DOSettingsData.AddDOSettings(body.Arg<IEnumerable<DOSetting>>("items"), SchoolId, null, null, RequestorId);

        public Task DOSetting_Delete([FromBody] JObject body) => DOSettingsData.DeleteDOSetting(body.Arg<int>("id"), RequestorId);

        public Task<DOSetting> DOSetting_Get([FromBody] JObject body) => DOSettingsData.GetDOSetting(body.Arg<int>("itemId"), RequestorId);

        /// <summary>
        /// Lists settings by "calendarId".
        /// </summary>
        public Task<IEnumerable<DOSetting>> DOSetting_List([FromBody] JObject body) => DOSettingsData.GetDOSetting_List(body.Arg<int>("calendarId"), RequestorId);

        public DOSetting DOSetting_New() => DOSettingsData.GetNewDOSetting(null, RequestorId);

        public Task DOSetting_Recycle([FromBody] JObject body) => DOSettingsData.RecycleDOSetting(body.Arg<int>("id"), RequestorId);

        public Task DOSetting_Restore([FromBody] JObject body) => DOSettingsData.RestoreDOSetting(body.Arg<int>("id"), RequestorId);

        public Task<IEnumerable<DOSetting>> DOSetting_Update([FromBody] JObject body) => DOSettingsData.UpdateDOSettings(body.Arg<IEnumerable<DOSetting>>("items"), null, null, RequestorId);

        /// <summary>
        /// Clears a replacement room for a calendar, date and "refId", carrying the same
        /// "allInComp" flag as AssignReplacementRoom.
        /// </summary>
        public Task DeleteReplacementRoom([FromBody] JObject body) => RoomAvailabilityReplacementData.DeleteReplacementRoom(body.Arg<int>("calendarId"), body.Arg<DateTime>("date"), body.Arg<int>("refId"), body.Arg<bool>("allInComp"), RequestorId);

        /// <summary>
        /// The teacher counterpart of DeleteReplacementRoom, with the same four keys.
        /// </summary>
        public Task DeleteReplacementTeacher([FromBody] JObject body) => TeacherReplacementData.DeleteReplacementTeacher(body.Arg<int>("calendarId"), body.Arg<DateTime>("date"), body.Arg<int>("refId"), body.Arg<bool>("allInComp"), RequestorId);

        /// <summary>
        /// Argument order is items, calendarId, two nulls, SchoolId, RequestorId.
        /// </summary>
        public Task<IEnumerable<EmergencyTeacherAvailability>> EmergencyTeacherAvailability_Add([FromBody] JObject body) => EmergencyTeacherAvailableData.AddEmergencyTeacherAvailabilities(body.Arg<IEnumerable<EmergencyTeacherAvailability>>("items"), body.Arg<int>("calendarId"), null, null, SchoolId, RequestorId);

        public Task EmergencyTeacherAvailability_Delete([FromBody] JObject body) => EmergencyTeacherAvailableData.DeleteEmergencyTeacherAvailability(body.Arg<int>("id"), RequestorId);

        public Task<EmergencyTeacherAvailability> EmergencyTeacherAvailability_Get([FromBody] JObject body) => EmergencyTeacherAvailableData.GetEmergencyTeacherAvailability(body.Arg<int>("itemId"), RequestorId);

        /// <summary>
        /// Takes a "date" as well as the calendar id, unlike OrganiserExtController's version.
        /// </summary>
        public Task<IEnumerable<EmergencyTeacherAvailability>> EmergencyTeacherAvailability_List([FromBody] JObject body) => EmergencyTeacherAvailableData.GetEmergencyTeacherAvailability_ListForCalendar(body.Arg<int>("calendarId"), body.Arg<DateTime>("date"), RequestorId);

        public Task<IEnumerable<EmergencyTeacherAvailability>> EmergencyTeacherAvailability_Update([FromBody] JObject body) => EmergencyTeacherAvailableData.UpdateEmergencyTeacherAvailabilities(body.Arg<IEnumerable<EmergencyTeacherAvailability>>("items"), null, null, RequestorId);

        /// <summary>
        /// SchoolId comes before calendarId in this call, the reverse of
        /// EmergencyTeacherAvailability_Add above.
        /// </summary>
        public Task<IEnumerable<EmergencyTeacher>> EmergencyTeacher_Add([FromBody] JObject body) => EmergencyTeacherData.AddEmergencyTeachers(body.Arg<IEnumerable<EmergencyTeacher>>("items"), SchoolId, body.Arg<int>("calendarId"), null, null, RequestorId);

        public Task EmergencyTeacher_Delete([FromBody] JObject body) => EmergencyTeacherData.DeleteEmergencyTeacher(body.Arg<int>("id"), RequestorId);

        public Task<EmergencyTeacher> EmergencyTeacher_Get([FromBody] JObject body) => EmergencyTeacherData.GetEmergencyTeacher(body.Arg<int>("itemId"), RequestorId);

        /// <summary>
        /// Needs both "calendarId" and "date".
        /// </summary>
        public Task<IEnumerable<EmergencyTeacher>> EmergencyTeacher_ListForCalendar([FromBody] JObject body) => EmergencyTeacherData.GetEmergencyTeacher_List(body.Arg<int>("calendarId"), body.Arg<DateTime>("date"), RequestorId);

        public EmergencyTeacher EmergencyTeacher_New() => EmergencyTeacherData.GetNewEmergencyTeacher(null, RequestorId);

        public Task EmergencyTeacher_Recycle([FromBody] JObject body) => EmergencyTeacherData.RecycleEmergencyTeacher(body.Arg<int>("id"), RequestorId);

        public Task<IEnumerable<EmergencyTeacher>> EmergencyTeacher_Update([FromBody] JObject body) => EmergencyTeacherData.UpdateEmergencyTeachers(body.Arg<IEnumerable<EmergencyTeacher>>("items"), null, null, RequestorId);

        /// <summary>
        /// Returns FullTeacherDOData, the same type as the teacher variant, filled from a
        /// "studentCode".
        /// </summary>
        public Task<FullTeacherDOData> GetAllDOData_ForStudent([FromBody] JObject body) => BundleData.GetAllDODataForStudent(body.Arg<int>("calendarId"), body.Arg<string>("studentCode"), RequestorId);

        /// <summary>
        /// Reads "teacherCode" and calls GetAllDODataForTeacherAsync.
        /// </summary>
        public Task<FullTeacherDOData> GetAllDOData_ForTeacher([FromBody] JObject body) => BundleData.GetAllDODataForTeacherAsync(body.Arg<int>("calendarId"), body.Arg<string>("teacherCode"), RequestorId);

        /// <summary>
        /// This action and the range action below call overloads of
        /// GetBaseEmergencyTeacherDOData_ForDate: one with a single date, one with "startDate" and
        /// "endDate".
        /// </summary>
        public Task<BaseEmergencyTeacherDOData> GetBaseEmergencyTeacherDOData_ForDate([FromBody] JObject body) => BundleData.GetBaseEmergencyTeacherDOData_ForDate(body.Arg<int>("calendarId"), body.Arg<DateTime>("date"), RequestorId);

        /// <summary>
        /// For example, a body with startDate and endDate a week apart goes to the three-value
        /// overload instead of the single-date one.
        /// </summary>
        public Task<BaseEmergencyTeacherDOData> GetBaseEmergencyTeacherDOData_ForDateRange([FromBody] JObject body) => BundleData.GetBaseEmergencyTeacherDOData_ForDate(body.Arg<int>("calendarId"), body.Arg<DateTime>("startDate"), body.Arg<DateTime>("endDate"), RequestorId);

        /// <summary>
        /// Reads the reason data for one calendar and date; the next action reads the recycled
        /// reasons with the same keys.
        /// </summary>
        public Task<BaseReasonData> GetBaseReasonData([FromBody] JObject body) => BundleData.GetBaseReasonData(body.Arg<int>("calendarId"), body.Arg<DateTime>("date"), RequestorId);

        public Task<BaseReasonData> GetBaseRecycledReasonData([FromBody] JObject body) => BundleData.GetBaseRecycledReasonData(body.Arg<int>("calendarId"), body.Arg<DateTime>("date"), RequestorId);

        public Task<BaseRoomDOData> GetBaseRoomDOData([FromBody] JObject body) => BundleData.GetBaseRoomDOData(body.Arg<int>("calendarId"), RequestorId);

        /// <summary>
        /// The date is read as a nullable DateTime, so a null value reaches
        /// GetBaseRoomDOData_ForDate unchanged.
        /// </summary>
        public Task<BaseRoomDOData> GetBaseRoomDOData_ForDate([FromBody] JObject body) => BundleData.GetBaseRoomDOData_ForDate(body.Arg<int>("calendarId"), body.Arg<DateTime?>("date"), RequestorId);

        /// <summary>
        /// The range overload takes non-nullable "startDate" and "endDate".
        /// </summary>
        public Task<BaseRoomDOData> GetBaseRoomDOData_ForDateRange([FromBody] JObject body) => BundleData.GetBaseRoomDOData_ForDate(body.Arg<int>("calendarId"), body.Arg<DateTime>("startDate"), body.Arg<DateTime>("endDate"), RequestorId);

        public Task<BaseStudentDOData> GetBaseStudentDOData([FromBody] JObject body) => BundleData.GetBaseStudentDOData(body.Arg<int>("calendarId"), RequestorId);

        /// <summary>
        /// The student single-date variant reads a non-nullable "date", unlike the room and teacher
        /// ones.
        /// </summary>
        public Task<BaseStudentDOData> GetBaseStudentDOData_ForDate([FromBody] JObject body) => BundleData.GetBaseStudentDOData_ForDate(body.Arg<int>("calendarId"), body.Arg<DateTime>("date"), RequestorId);

        public Task<BaseTeacherDOData> GetBaseTeacherDOData([FromBody] JObject body) => BundleData.GetBaseTeacherDOData(body.Arg<int>("calendarId"), RequestorId);

        /// <summary>
        /// The teacher single-date variant reads a nullable "date", like the room one.
        /// </summary>
        public Task<BaseTeacherDOData> GetBaseTeacherDOData_ForDate([FromBody] JObject body) => BundleData.GetBaseTeacherDOData_ForDate(body.Arg<int>("calendarId"), body.Arg<DateTime?>("date"), RequestorId);

        public Task<BaseTeacherDOData> GetBaseTeacherDOData_ForDateRange([FromBody] JObject body) => BundleData.GetBaseTeacherDOData_ForDate(body.Arg<int>("calendarId"), body.Arg<DateTime>("startDate"), body.Arg<DateTime>("endDate"), RequestorId);

        public Task<CalendarActivityBundle> GetCalendarActivityData([FromBody] JObject body) => BundleData.GetCalendarActivityData(body.Arg<int>("calendarId"), RequestorId);

        /// <summary>
        /// The activity bundle also takes a nullable date.
        /// </summary>
        public Task<CalendarActivityBundle> GetCalendarActivityData_ForDate([FromBody] JObject body) => BundleData.GetCalendarActivityData_ForDate(body.Arg<int>("calendarId"), body.Arg<DateTime?>("date"), RequestorId);

        /// <summary>
        /// Returns the calendar's days from TimetableDayData.
        /// </summary>
        public Task<IEnumerable<CalendarDay>> GetCalendarDays([FromBody] JObject body) => TimetableDayData.GetCalendarDays(body.Arg<int>("calendarId"), RequestorId);

        /// <summary>
        /// "updateCalendarDays" is read as a nullable bool and defaults to true through ??, so a
        /// body without it, or with null, gets true. Note that RequestorId sits before the flag in
        /// this call.
        /// </summary>
        public Task<Dictionary<DateTime, ArchiveDay>> GetDatesAndTimetableArchiveDays_FromCalendar([FromBody] JObject body) => TimetableDayData.GetDatesAndTimetableArchiveDays_FromCalendar(body.Arg<int>("calendarId"), RequestorId, body.Arg<bool?>("updateCalendarDays") ?? true);

        public Task<IEnumerable<LessonDigest>> GetDigest([FromBody] JObject body) => BundleData.GetDigest(body.Arg<int>("calendarId"), body.Arg<DateTime>("date"), RequestorId);

        public Task<IEnumerable<LessonDigestCycle>> GetDigestCycle([FromBody] JObject body) => BundleData.GetDigestCycle(body.Arg<int>("calendarId"), body.Arg<DateTime>("date"), RequestorId);

        /// <summary>
        /// Returns DO_GetFileUncountedResult rows, a type from the DBData.Primary.SPModels
        /// namespace imported above.
        /// </summary>
        public Task<IEnumerable<DO_GetFileUncountedResult>> GetFileUncountedStatistics([FromBody] JObject body) => CalendarData.GetFileUncountedStatistics(body.Arg<int>("calendarId"), RequestorId);

        /// <summary>
        /// Returns the CalendarEditState for one calendar.
        /// </summary>
        public Task<CalendarEditState> GetLastEditedDateForCalendar([FromBody] JObject body) => CalendarData.GetLastEditedDateForCalendar(body.Arg<int>("calendarId"), RequestorId);

        /// <summary>
        /// Builds the default settings for a new calendar from a "groupId".
        /// </summary>
        public Task<Calendar> GetNewCalendarDefaultSettings([FromBody] JObject body) => CalendarData.GetNewCalendarDefaultSettings(body.Arg<int>("groupId"), RequestorId);

        public Task<IEnumerable<RoomChanges>> GetRoomChangesForDate([FromBody] JObject body) => RoomAvailabilityData.GetRoomChangesForDate(body.Arg<int>("calendarId"), body.Arg<DateTime>("date"), RequestorId);

        /// <summary>
        /// Keyed only by "teacherId", with no calendar id.
        /// </summary>
        public Task<SingleTeacherDOData> GetSingleTeacherDOData([FromBody] JObject body) => BundleData.GetSingleTeacherDOData(body.Arg<int>("teacherId"), RequestorId);

        /// <summary>
        /// Student is the alias to Business.StaffStudentAP.Student. "exportOptions" is read twice,
        /// once for Timeframe.Order and once for Timeframe.Date. Both the options and their
        /// Timeframe must be present: a null at either step throws NullReferenceException before
        /// the roll is fetched.
        /// </summary>
        public Task<StudentRoll> GetStudentsForStudentClass([FromBody] JObject body) => Student.GetRollForStudentClass(body.Arg<int>("calendarId"), body.Arg<string>("studentCode"), RequestorId, body.Arg<ExportOptions>("exportOptions").Timeframe.Order, body.Arg<ExportOptions>("exportOptions").Timeframe.Date);

        /// <summary>
        /// Same as the student variant but keyed by "teacherCode". The same requirement applies
        /// that exportOptions and its Timeframe be present.
        /// </summary>
        public Task<StudentRoll> GetStudentsForTeacherClass([FromBody] JObject body) => Student.GetRollForTeacherClass(body.Arg<int>("calendarId"), body.Arg<string>("teacherCode"), RequestorId, body.Arg<ExportOptions>("exportOptions").Timeframe.Order, body.Arg<ExportOptions>("exportOptions").Timeframe.Date);

        /// <summary>
        /// The action name differs from its method: it calls BundleData.GetLessonDigest for one
        /// calendar and date and returns a List.
        /// </summary>
        public Task<List<LessonDigest>> GetTimetableBundleData([FromBody] JObject body) => BundleData.GetLessonDigest(body.Arg<int>("calendarId"), body.Arg<DateTime>("date"), RequestorId);

        /// <summary>
        /// Reads a source and a target calendar id plus a DO_ImportOptions object, and returns the
        /// resulting Calendar.
        /// </summary>
        public Task<Calendar> ImportCalendarData([FromBody] JObject body) => CalendarData.ImportCalendarData(body.Arg<int>("sourceCalendarId"), body.Arg<int>("newCalendarId"), body.Arg<DO_ImportOptions>("options"), RequestorId);

        /// <summary>
        /// The "is var c" pattern binds the deserialised CancellationConfig once, so all six fields
        /// come from one object instead of six Arg calls. The cancellations, the period, roll-class
        /// and mrcg selections, and the two include flags are passed positionally, followed by
        /// SchoolId.
        /// </summary>
        public Task<IEnumerable<LessonCancellation>> LessonCancellation_Add([FromBody] JObject body) => body.Arg<CancellationConfig>("cancellationConfig") is var c ? LessonCancellationData.AddLessonCancellations(body.Arg<int>("calendarId"), c.Cancellations, c.forPeriod, c.forRollClass, c.forMrcg, c.includeMRCGs, c.includeComposites, SchoolId, RequestorId) : null;

        /// <summary>
        /// Deletes one lesson cancellation by "id".
        /// </summary>
        public Task LessonCancellation_Delete([FromBody] JObject body) => LessonCancellationData.DeleteLessonCancellation(body.Arg<int>("id"), RequestorId);

        public Task<LessonCancellation> LessonCancellation_Get([FromBody] JObject body) => LessonCancellationData.GetLessonCancellation(body.Arg<int>("itemId"), RequestorId);

        public Task<IEnumerable<LessonCancellation>> LessonCancellation_List([FromBody] JObject body) => LessonCancellationData.GetLessonCancellation_ListForCalendar(body.Arg<int>("calendarId"), RequestorId);

        /// <summary>
        /// Uses the same config binding as LessonCancellation_Add and sends the same six fields to
        /// RemoveLessonCancellations, but without SchoolId.
        /// </summary>
        public Task<IEnumerable<LessonCancellation>> LessonCancellation_Remove([FromBody] JObject body) => body.Arg<CancellationConfig>("cancellationConfig") is var c ? LessonCancellationData.RemoveLessonCancellations(body.Arg<int>("calendarId"), c.Cancellations, c.forPeriod, c.forRollClass, c.forMrcg, c.includeMRCGs, c.includeComposites, RequestorId) : null;

        /// <summary>
        /// Non-_V3 add with SchoolId and two nulls.
        /// </summary>
        public Task<IEnumerable<LoadAdjustment>> LoadAdjustment_Add([FromBody] JObject body) => LoadAdjustmentData.AddLoadAdjustments(body.Arg<IEnumerable<LoadAdjustment>>("items"), SchoolId, null, null, RequestorId);

        public Task LoadAdjustment_Delete([FromBody] JObject body) => LoadAdjustmentData.DeleteLoadAdjustment(body.Arg<int>("id"), RequestorId);

        public Task<LoadAdjustment> LoadAdjustment_Get([FromBody] JObject body) => LoadAdjustmentData.GetLoadAdjustment(body.Arg<int>("itemId"), RequestorId);

        /// <summary>
        /// Passes the literal false with no date; the next action passes a date and true to another
        /// overload of GetLoadAdjustment_ListForCalendar.
        /// </summary>
        public Task<IEnumerable<LoadAdjustment>> LoadAdjustment_ListForCalendarAll([FromBody] JObject body) => LoadAdjustmentData.GetLoadAdjustment_ListForCalendar(body.Arg<int>("calendarId"), false, RequestorId);

        /// <summary>
        /// Date-scoped overload called with true.
        /// </summary>
        public Task<IEnumerable<LoadAdjustment>> LoadAdjustment_ListForCalendar([FromBody] JObject body) => LoadAdjustmentData.GetLoadAdjustment_ListForCalendar(body.Arg<int>("calendarId"), body.Arg<DateTime>("date"), true, RequestorId);

        /// <summary>
        /// Filters adjustments by "teacherCode" within the calendar.
        /// </summary>
        public Task<IEnumerable<LoadAdjustment>> LoadAdjustment_ListForTeacher([FromBody] JObject body) => LoadAdjustmentData.GetLoadAdjustment_ListForTeacher(body.Arg<int>("calendarId"), body.Arg<string>("teacherCode"), RequestorId);

        public Task LoadAdjustment_Recycle([FromBody] JObject body) => LoadAdjustmentData.RecycleLoadAdjustment(body.Arg<int>("id"), RequestorId);

        public Task LoadAdjustment_Restore([FromBody] JObject body) => LoadAdjustmentData.RestoreLoadAdjustment(body.Arg<int>("id"), RequestorId);

        public Task<IEnumerable<LoadAdjustment>> LoadAdjustment_Update([FromBody] JObject body) => LoadAdjustmentData.UpdateLoadAdjustments(body.Arg<IEnumerable<LoadAdjustment>>("items"), null, null, RequestorId);

        /// <summary>
        /// Wraps the single "id" in a collection expression so one record goes through the batch
        /// ConvertTeacherDetailsToEmergency.
        /// </summary>
        public Task OtherTeacherDetail_ConvertToEmergency([FromBody] JObject body) => TeacherDetailsData.ConvertTeacherDetailsToEmergency([body.Arg<int>("id")], RequestorId);

        /// <summary>
        /// The reverse conversion wraps the single id and calls BulkDelete.
        /// </summary>
        public Task OtherTeacherDetail_DeconvertToEmergency([FromBody] JObject body) => TeacherDetailsData.BulkDelete([body.Arg<int>("id")], RequestorId);

        /// <summary>
        /// Calls DeleteTeacherDetail with true. TeacherDetail_Delete calls the same method with
        /// false, and that flag is the only difference between the two.
        /// </summary>
        public Task OtherTeacherDetail_Delete([FromBody] JObject body) => TeacherDetailsData.DeleteTeacherDetail(body.Arg<int>("id"), true, RequestorId);

        public Task<IEnumerable<TeacherDetail>> OtherTeacherDetail_List([FromBody] JObject body) => TeacherDetailsData.GetOtherTeacherDetail_List(body.Arg<int>("calendarId"), body.Arg<DateTime>("date"), RequestorId);

        /// <summary>
        /// Identical to TeacherDetail_Update: same keys, same call to UpdateTeacherDetails_List.
        /// </summary>
        public Task<IEnumerable<TeacherDetail>> OtherTeacherDetail_Update([FromBody] JObject body) => TeacherDetailsData.UpdateTeacherDetails_List(body.Arg<int>("calendarId"), body.Arg<IEnumerable<TeacherDetail>>("items"), body.Arg<DateTime>("date"), null, null, RequestorId);

        public Task<IEnumerable<ReminderMessage>> ReminderMessage_Add([FromBody] JObject body) => ReminderNoteData.AddReminderMessages(body.Arg<IEnumerable<ReminderMessage>>("items"), SchoolId, null, null, RequestorId);

        /// <summary>
        /// Deletes one reminder by "id".
        /// </summary>
        public Task ReminderMessage_Delete([FromBody] JObject body) => ReminderNoteData.DeleteReminderMessage(body.Arg<int>("id"), RequestorId);

        public Task<ReminderMessage> ReminderMessage_Get([FromBody] JObject body) => ReminderNoteData.GetReminderMessage(body.Arg<int>("itemId"), RequestorId);

        /// <summary>
        /// Lists reminders by "calendarId".
        /// </summary>
        public Task<IEnumerable<ReminderMessage>> ReminderMessage_List([FromBody] JObject body) => ReminderNoteData.GetReminderMessage_ListForCalendar(body.Arg<int>("calendarId"), RequestorId);

        public Task ReminderMessage_Recycle([FromBody] JObject body) => ReminderNoteData.RecycleReminderMessage(body.Arg<int>("id"), RequestorId);

        public Task ReminderMessage_Restore([FromBody] JObject body) => ReminderNoteData.RestoreReminderMessage(body.Arg<int>("id"), RequestorId);

        public Task<IEnumerable<ReminderMessage>> ReminderMessage_Update([FromBody] JObject body) => ReminderNoteData.UpdateReminderMessages(body.Arg<IEnumerable<ReminderMessage>>("items"), null, null, RequestorId);

        /// <summary>
        /// Binds the "sdo" StudentDisplayOptions once. It passes sdo.Options.Timeframe.Order and
        /// Date, then sdo itself and sdo.Options, to SystemIO.RollForTeacherClassExport, and
        /// returns the string it produces.
        /// </summary>
        public Task<string> RollForTeacherClassExport([FromBody] JObject body) => body.Arg<Student.StudentDisplayOptions>("sdo") is var sdo ? SystemIO.RollForTeacherClassExport(body.Arg<int>("calendarId"), body.Arg<string>("teacherCode"), sdo.Options.Timeframe.Order, sdo.Options.Timeframe.Date, sdo, sdo.Options, RequestorId) : null;

        public Task<IEnumerable<RoomAvailabilityReason>> RoomAvailabilityReason_Add([FromBody] JObject body) => RoomAvailabilityReasonData.AddRoomAvailabilityReasons(body.Arg<IEnumerable<RoomAvailabilityReason>>("items"), SchoolId, null, null, RequestorId);

        /// <summary>
        /// Reads "relocateToId" as the target for the deleted reason.
        /// </summary>
        public Task RoomAvailabilityReason_Delete([FromBody] JObject body) => RoomAvailabilityReasonData.DeleteRoomAvailabilityReason(body.Arg<int>("id"), body.Arg<int>("relocateToId"), RequestorId);

        public Task<RoomAvailabilityReason> RoomAvailabilityReason_Get([FromBody] JObject body) => RoomAvailabilityReasonData.GetRoomAvailabilityReason(body.Arg<int>("itemId"), RequestorId);

        /// <summary>
        /// Counts how many records use the given "reasonId".
        /// </summary>
        public Task<int> RoomAvailabilityReason_InUseCount([FromBody] JObject body) => RoomAvailabilityReasonData.GetRoomAvailabilityReasonInUseCount(body.Arg<int>("reasonId"), RequestorId);

        public Task<IEnumerable<RoomAvailabilityReason>> RoomAvailabilityReason_ListForCalendar([FromBody] JObject body) => RoomAvailabilityReasonData.GetRoomAvailabilityReason_ListForCalendar(body.Arg<int>("calendarId"), RequestorId);

        /// <summary>
        /// Wraps the calendar id in a collection for the multi-calendar list method.
        /// </summary>
        public Task<IEnumerable<RoomAvailabilityReason>> RoomAvailabilityReason_ListForCalendarWithRecycled([FromBody] JObject body) => RoomAvailabilityReasonData.GetRoomAvailabilityReason_ListForCalendars([body.Arg<int>("calendarId")], RequestorId);

        /// <summary>
        /// Wraps the single "id" and sends it to "reallocateId".
        /// </summary>
        public Task RoomAvailabilityReason_Reallocate([FromBody] JObject body) => RoomAvailabilityReasonData.ReallocateRoomAvailabilityReasons([body.Arg<int>("id")], body.Arg<int>("reallocateId"), RequestorId);

        public Task RoomAvailabilityReason_Recycle([FromBody] JObject body) => RoomAvailabilityReasonData.RecycleRoomAvailabilityReason(body.Arg<int>("id"), RequestorId);

        public Task RoomAvailabilityReason_Restore([FromBody] JObject body) => RoomAvailabilityReasonData.RestoreRoomAvailabilityReason(body.Arg<int>("id"), RequestorId);

        public Task<IEnumerable<RoomAvailabilityReason>> RoomAvailabilityReason_Update([FromBody] JObject body) => RoomAvailabilityReasonData.UpdateRoomAvailabilityReasons(body.Arg<IEnumerable<RoomAvailabilityReason>>("items"), null, null, RequestorId);

        public Task<IEnumerable<RoomAvailability>> RoomAvailability_Add([FromBody] JObject body) => RoomAvailabilityData.AddRoomAvailabilities(body.Arg<IEnumerable<RoomAvailability>>("items"), SchoolId, null, null, RequestorId);

        /// <summary>
        /// Wraps the single "id" in a collection so the _V3 batch delete removes one record.
        /// </summary>
        public Task RoomAvailability_Delete([FromBody] JObject body) => RoomAvailabilityData.DeleteRoomAvailabilities_V3([body.Arg<int>("id")], RequestorId);

        public Task<RoomAvailability> RoomAvailability_Get([FromBody] JObject body) => RoomAvailabilityData.GetRoomAvailability(body.Arg<int>("itemId"), RequestorId);

        /// <summary>
        /// Takes both "calendarId" and "date".
        /// </summary>
        public Task<IEnumerable<RoomAvailability>> RoomAvailability_ListForCalendar([FromBody] JObject body) => RoomAvailabilityData.GetRoomAvailability_ListForCalendar(body.Arg<int>("calendarId"), body.Arg<DateTime>("date"), RequestorId);

        /// <summary>
        /// Argument order is SchoolId and RequestorId first, then calendarId, date and roomCode,
        /// unlike most calls here.
        /// </summary>
        public Task<IEnumerable<RoomAvailability>> RoomAvailability_List_FromRoom([FromBody] JObject body) => RoomAvailabilityData.GetRoomAvailability_ListForRoom(SchoolId, RequestorId, body.Arg<int>("calendarId"), body.Arg<DateTime>("date"), body.Arg<string>("roomCode"));

        /// <summary>
        /// The calendar id comes before the items.
        /// </summary>
        public Task<IEnumerable<RoomAvailability>> RoomAvailability_Update([FromBody] JObject body) => RoomAvailabilityData.UpdateRoomAvailabilities(body.Arg<int>("calendarId"), body.Arg<IEnumerable<RoomAvailability>>("items"), null, null, RequestorId);

        /// <summary>
        /// Deletes one room extension by "id"; there is no add action here for room extensions.
        /// </summary>
        public Task RoomExtension_Delete([FromBody] JObject body) => RoomExtensionData.DeleteRoomExtension(body.Arg<int>("id"), RequestorId);

        public Task<RoomExtension> RoomExtension_Get([FromBody] JObject body) => RoomExtensionData.GetRoomExtension(body.Arg<int>("itemId"), RequestorId);

        public Task<IEnumerable<RoomExtension>> RoomExtension_List([FromBody] JObject body) => RoomExtensionData.GetRoomExtension_List(body.Arg<int>("calendarId"), RequestorId);

        public Task RoomExtension_Recycle([FromBody] JObject body) => RoomExtensionData.RecycleRoomExtension(body.Arg<int>("id"), RequestorId);

        public Task RoomExtension_Restore([FromBody] JObject body) => RoomExtensionData.RestoreRoomExtension(body.Arg<int>("id"), RequestorId);

        /// <summary>
        /// Items come first, then calendarId, then two nulls.
        /// </summary>
        public Task<IEnumerable<RoomExtension>> RoomExtension_Update([FromBody] JObject body) => RoomExtensionData.UpdateRoomExtensions(body.Arg<IEnumerable<RoomExtension>>("items"), body.Arg<int>("calendarId"), null, null, RequestorId);

        /// <summary>
        /// Same argument order as RoomAvailability_List_FromRoom: SchoolId, RequestorId,
        /// calendarId, date, roomCode.
        /// </summary>
        public Task<IEnumerable<RoomReplacement>> RoomReplacementList_FromRoom([FromBody] JObject body) => RoomAvailabilityReplacementData.GetRoomReplacement_ListForRoom(SchoolId, RequestorId, body.Arg<int>("calendarId"), body.Arg<DateTime>("date"), body.Arg<string>("roomCode"));

        /// <summary>
        /// Non-_V3 add with SchoolId and two nulls.
        /// </summary>
        public Task<IEnumerable<RoomReplacement>> RoomReplacement_Add([FromBody] JObject body) => RoomAvailabilityReplacementData.AddRoomReplacements(body.Arg<IEnumerable<RoomReplacement>>("items"), SchoolId, null, null, RequestorId);

        public Task RoomReplacement_Delete([FromBody] JObject body) => RoomAvailabilityReplacementData.DeleteRoomReplacement(body.Arg<int>("id"), RequestorId);

        public Task<RoomReplacement> RoomReplacement_Get([FromBody] JObject body) => RoomAvailabilityReplacementData.GetRoomReplacement(body.Arg<int>("itemId"), RequestorId);

        /// <summary>
        /// Takes both "calendarId" and "date".
        /// </summary>
        public Task<IEnumerable<RoomReplacement>> RoomReplacement_ListForCalendar([FromBody] JObject body) => RoomAvailabilityReplacementData.GetRoomReplacement_ListForCalendar(body.Arg<int>("calendarId"), body.Arg<DateTime>("date"), RequestorId);

        /// <summary>
        /// The calendar id comes before the items.
        /// </summary>
        public Task<IEnumerable<RoomReplacement>> RoomReplacement_Update([FromBody] JObject body) => RoomAvailabilityReplacementData.UpdateRoomReplacements(body.Arg<int>("calendarId"), body.Arg<IEnumerable<RoomReplacement>>("items"), null, null, RequestorId);

        /// <summary>
        /// Singular action name (StudentAttendanceChange_) with the non-_V3 add.
        /// </summary>
        public Task<IEnumerable<StudentAttendanceChange>> StudentAttendanceChange_Add([FromBody] JObject body) => StudentAttendanceChangeData.AddStudentAttendanceChanges(body.Arg<IEnumerable<StudentAttendanceChange>>("items"), SchoolId, null, null, RequestorId);

        public Task StudentAttendanceChange_Delete([FromBody] JObject body) => StudentAttendanceChangeData.DeleteStudentAttendanceChange(body.Arg<int>("id"), RequestorId);

        public Task<StudentAttendanceChange> StudentAttendanceChange_Get([FromBody] JObject body) => StudentAttendanceChangeData.GetStudentAttendanceChange(body.Arg<int>("itemId"), RequestorId);

        /// <summary>
        /// Reads "calendarId", whereas OrganiserExtController reads "id" for the same method.
        /// </summary>
        public Task<IEnumerable<StudentAttendanceChange>> StudentAttendanceChange_List([FromBody] JObject body) => StudentAttendanceChangeData.GetStudentAttendanceChange_ListForCalendar(body.Arg<int>("calendarId"), RequestorId);

        public Task<IEnumerable<StudentAttendanceChange>> StudentAttendanceChange_Update([FromBody] JObject body) => StudentAttendanceChangeData.UpdateStudentAttendanceChanges(body.Arg<IEnumerable<StudentAttendanceChange>>("items"), null, null, RequestorId);

        public Task<IEnumerable<TeacherAbsenceReason>> TeacherAbsenceReason_Add([FromBody] JObject body) => TeacherAbsenceReasonData.AddTeacherAbsenceReasons(body.Arg<IEnumerable<TeacherAbsenceReason>>("items"), SchoolId, null, null, RequestorId);

        /// <summary>
        /// Reads "relocateToId" as the relocation target.
        /// </summary>
        public Task TeacherAbsenceReason_Delete([FromBody] JObject body) => TeacherAbsenceReasonData.DeleteTeacherAbsenceReason(body.Arg<int>("id"), body.Arg<int>("relocateToId"), RequestorId);

        public Task<TeacherAbsenceReason> TeacherAbsenceReason_Get([FromBody] JObject body) => TeacherAbsenceReasonData.GetTeacherAbsenceReason(body.Arg<int>("itemId"), RequestorId);

        /// <summary>
        /// Counts how many records use the given "reasonId".
        /// </summary>
        public Task<int> TeacherAbsenceReason_InUseCount([FromBody] JObject body) => TeacherAbsenceReasonData.GetTeacherAbsenceReasonInUseCount(body.Arg<int>("reasonId"), RequestorId);

        public Task<IEnumerable<TeacherAbsenceReason>> TeacherAbsenceReason_ListForCalendar([FromBody] JObject body) => TeacherAbsenceReasonData.GetTeacherAbsenceReason_ListForCalendar(body.Arg<int>("calendarId"), RequestorId);

        /// <summary>
        /// Wraps the calendar id in a collection for the multi-calendar reason list.
        /// </summary>
        public Task<IEnumerable<TeacherAbsenceReason>> TeacherAbsenceReason_ListForCalendarWithRecycled([FromBody] JObject body) => TeacherAbsenceReasonData.GetTeacherAbsenceReason_ListForCalendars([body.Arg<int>("calendarId")], RequestorId);

        /// <summary>
        /// Wraps the single "id" and reallocates it to "reallocateId".
        /// </summary>
        public Task TeacherAbsenceReason_Reallocate([FromBody] JObject body) => TeacherAbsenceReasonData.ReallocateTeacherAbsenceReasons([body.Arg<int>("id")], body.Arg<int>("reallocateId"), RequestorId);

        public Task TeacherAbsenceReason_Recycle([FromBody] JObject body) => TeacherAbsenceReasonData.RecycleTeacherAbsenceReason(body.Arg<int>("id"), RequestorId);

        public Task TeacherAbsenceReason_Restore([FromBody] JObject body) => TeacherAbsenceReasonData.RestoreTeacherAbsenceReason(body.Arg<int>("id"), RequestorId);

        public Task<IEnumerable<TeacherAbsenceReason>> TeacherAbsenceReason_Update([FromBody] JObject body) => TeacherAbsenceReasonData.UpdateTeacherAbsenceReasons(body.Arg<IEnumerable<TeacherAbsenceReason>>("items"), null, null, RequestorId);

        /// <summary>
        /// Non-_V3 add with SchoolId and two nulls.
        /// </summary>
        public Task<IEnumerable<TeacherAbsence>> TeacherAbsence_Add([FromBody] JObject body) => TeacherAbsenceData.AddTeacherAbsences(body.Arg<IEnumerable<TeacherAbsence>>("items"), SchoolId, null, null, RequestorId);

        /// <summary>
        /// Wraps the single "id" for the _V3 batch delete.
        /// </summary>
        public Task TeacherAbsence_Delete([FromBody] JObject body) => TeacherAbsenceData.DeleteTeacherAbsences_V3([body.Arg<int>("id")], RequestorId);

        public Task<TeacherAbsence> TeacherAbsence_Get([FromBody] JObject body) => TeacherAbsenceData.GetTeacherAbsence(body.Arg<int>("itemId"), RequestorId);

        /// <summary>
        /// The date key is "selectedDate".
        /// </summary>
        public Task<IEnumerable<TeacherAbsence>> TeacherAbsence_ListForCalendar([FromBody] JObject body) => TeacherAbsenceData.GetTeacherAbsence_ListForCalendar(body.Arg<int>("calendarId"), body.Arg<DateTime>("selectedDate"), RequestorId);

        /// <summary>
        /// Calendar id first, and RequestorId comes before SchoolId at the end of this call.
        /// </summary>
        public Task<IEnumerable<TeacherAbsence>> TeacherAbsence_Update([FromBody] JObject body) => TeacherAbsenceData.UpdateTeacherAbsences(body.Arg<int>("calendarId"), body.Arg<IEnumerable<TeacherAbsence>>("items"), null, null, RequestorId, SchoolId);

        /// <summary>
        /// SchoolId comes before calendarId, then two nulls.
        /// </summary>
        public Task<IEnumerable<TeacherDetail>> TeacherDetail_Add([FromBody] JObject body) => TeacherDetailsData.AddTeacherDetails(body.Arg<IEnumerable<TeacherDetail>>("items"), SchoolId, body.Arg<int>("calendarId"), null, null, RequestorId);

        /// <summary>
        /// Passes false to DeleteTeacherDetail; OtherTeacherDetail_Delete passes true to the same
        /// method.
        /// </summary>
        public Task TeacherDetail_Delete([FromBody] JObject body) => TeacherDetailsData.DeleteTeacherDetail(body.Arg<int>("id"), false, RequestorId);

        /// <summary>
        /// The single Get calls GetTeacherDetails with "itemId".
        /// </summary>
        public Task<TeacherDetail> TeacherDetail_Get([FromBody] JObject body) => TeacherDetailsData.GetTeacherDetails(body.Arg<int>("itemId"), RequestorId);

        /// <summary>
        /// Needs both "calendarId" and "date".
        /// </summary>
        public Task<IEnumerable<TeacherDetail>> TeacherDetail_List([FromBody] JObject body) => TeacherDetailsData.GetTeacherDetails_List(body.Arg<int>("calendarId"), body.Arg<DateTime>("date"), RequestorId);

        public Task TeacherDetail_Recycle([FromBody] JObject body) => TeacherDetailsData.RecycleTeacherDetail(body.Arg<int>("id"), RequestorId);

        public Task TeacherDetail_Restore([FromBody] JObject body) => TeacherDetailsData.RestoreTeacherDetail(body.Arg<int>("id"), RequestorId);

        /// <summary>
        /// Takes calendarId, items and date, then two nulls.
        /// </summary>
        public Task<IEnumerable<TeacherDetail>> TeacherDetail_Update([FromBody] JObject body) => TeacherDetailsData.UpdateTeacherDetails_List(body.Arg<int>("calendarId"), body.Arg<IEnumerable<TeacherDetail>>("items"), body.Arg<DateTime>("date"), null, null, RequestorId);

        /// <summary>
        /// Sends the items to Teachers_UpdateOrders with only RequestorId.
        /// </summary>
        public Task<IEnumerable<TeacherDetail>> TeacherDetail_UpdateOrders([FromBody] JObject body) => TeacherDetailsData.Teachers_UpdateOrders(body.Arg<IEnumerable<TeacherDetail>>("items"), RequestorId);

        /// <summary>
        /// Non-_V3 add with SchoolId and RequestorId.
        /// </summary>
        public Task<IEnumerable<TeacherReplacement>> TeacherReplacement_Add([FromBody] JObject body) => TeacherReplacementData.AddTeacherReplacements(body.Arg<IEnumerable<TeacherReplacement>>("items"), SchoolId, RequestorId);

        /// <summary>
        /// Wraps the single "id" for the _V3 batch delete.
        /// </summary>
        public Task TeacherReplacement_Delete([FromBody] JObject body) => TeacherReplacementData.DeleteTeacherReplacements_V3([body.Arg<int>("id")], RequestorId);

        public Task<TeacherReplacement> TeacherReplacement_Get([FromBody] JObject body) => TeacherReplacementData.GetTeacherReplacement(body.Arg<int>("itemId"), RequestorId);

        /// <summary>
        /// Non-_V3 update with two nulls.
        /// </summary>
        public Task<IEnumerable<TeacherReplacement>> TeacherReplacement_Update([FromBody] JObject body) => TeacherReplacementData.UpdateTeacherReplacements(body.Arg<IEnumerable<TeacherReplacement>>("items"), null, null, RequestorId);

        /// <summary>
        /// Calendar id first and the literal true last, after RequestorId.
        /// </summary>
        public Task<IEnumerable<UnsupervisedClass>> UnsupervisedClass_Add([FromBody] JObject body) => UnsupervisedClassData.AddUnsupervisedClasses(body.Arg<int>("calendarId"), body.Arg<IEnumerable<UnsupervisedClass>>("items"), SchoolId, null, null, RequestorId, true);

        /// <summary>
        /// Removes every unsupervised class for the given calendar in one call.
        /// </summary>
        public Task UnsupervisedClass_DeleteAll([FromBody] JObject body) => UnsupervisedClassData.DeleteUnsupervisedClassesForCalendar(body.Arg<int>("calendarId"), RequestorId);

        /// <summary>
        /// The single delete needs "calendarId" as well as "id".
        /// </summary>
        public Task UnsupervisedClass_Delete([FromBody] JObject body) => UnsupervisedClassData.DeleteUnsupervisedClass(body.Arg<int>("calendarId"), body.Arg<int>("id"), RequestorId);

        public Task<UnsupervisedClass> UnsupervisedClass_Get([FromBody] JObject body) => UnsupervisedClassData.GetUnsupervisedClass(body.Arg<int>("itemId"), RequestorId);

        /// <summary>
        /// Lists unsupervised classes by "calendarId".
        /// </summary>
        public Task<IEnumerable<UnsupervisedClass>> UnsupervisedClass_List([FromBody] JObject body) => UnsupervisedClassData.GetUnsupervisedClass_ListForCalendar(body.Arg<int>("calendarId"), RequestorId);

        /// <summary>
        /// Body-less factory that passes null first and returns the object directly.
        /// </summary>
        public UnsupervisedClass UnsupervisedClass_New() => UnsupervisedClassData.GetNewUnsupervisedClass(null, RequestorId);

        /// <summary>
        /// Calendar id first, then items, SchoolId, two nulls and RequestorId.
        /// </summary>
        public Task<IEnumerable<YardDutyCancellation>> YardDutyCancellation_Add([FromBody] JObject body) => YardDutyCancellationData.AddYardDutyCancellations(body.Arg<int>("calendarId"), body.Arg<IEnumerable<YardDutyCancellation>>("items"), SchoolId, null, null, RequestorId);

        /// <summary>
        /// Deletes one yard-duty cancellation by "id".
        /// </summary>
        public Task YardDutyCancellation_Delete([FromBody] JObject body) => YardDutyCancellationData.DeleteYardDutyCancellation(body.Arg<int>("id"), RequestorId);

        public Task<YardDutyCancellation> YardDutyCancellation_Get([FromBody] JObject body) => YardDutyCancellationData.GetYardDutyCancellation(body.Arg<int>("itemId"), RequestorId);

        /// <summary>
        /// Lists one calendar's cancellations for a given "date" through the dated
        /// GetYardDutyCancellation_ListForCalendar.
        /// </summary>
        public Task<IEnumerable<YardDutyCancellation>> YardDutyCancellation_ListByDate([FromBody] JObject body) => YardDutyCancellationData.GetYardDutyCancellation_ListForCalendar(body.Arg<int>("calendarId"), body.Arg<DateTime>("date"), RequestorId);
    }
}
