/*
 * Exposes daily-organiser operations as controller actions that each take one JSON object from the
 * request body. Each action pulls named arguments out of that object with Arg<T> and passes them
 * straight to a static data-layer method. The caller's RequestorId, and for most inserts the
 * SchoolId, are taken from the inherited ServiceController rather than from the body. Almost every
 * entity has the same four batch actions: Add takes an "items" array, Delete takes an "ids" array,
 * List is keyed by a calendar id, and Update takes "items", so a whole set of records moves in one
 * request. The controller holds no fields of its own, and any persistence or checking happens
 * inside the data classes it calls.
 */
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
using SelteRia.Business;
using SelteRia.Business.DailyOrganiser;
using CalendarData = SelteRia.Business.DailyOrganiser.CalendarData;
using SelteRia.Model;
using SelteRia.Model.Daily;
using SelteRia.Model.StaffStudentAP;
using SelteRia.Model.TDArchive;

namespace SelteRia.Services
{
    /// <summary>
    /// RequestorId and SchoolId come from the ServiceController base class and are never read from
    /// the body. The only exception is the two Calendar_Published actions, which let the body
    /// override the school. A client therefore cannot supply the requestor for any call here.
    /// </summary>
    public class OrganiserExtController : ServiceController
    {
        /// <summary>
        /// Reads the replacement key as "repId", while the matching AssignCount in
        /// OrganisersController reads "refId". Clients of the two controllers must send different
        /// key names for the same TeacherReplacementData.AssignCount call. The count is
        /// deserialised as a decimal, and the decimal the data method returns is handed back
        /// unchanged.
        /// </summary>
        public Task<decimal> AssignCount([FromBody] JObject body) => TeacherReplacementData.AssignCount(body.Arg<int>("calendarId"), body.Arg<DateTime>("date"), body.Arg<int>("repId"), body.Arg<decimal>("count"), RequestorId);

        /// <summary>
        /// Takes the same calendarId, date and "repId" keys as AssignCount, with "note" in place of
        /// "count". The returned string is whatever TeacherReplacementData.AssignNote produces.
        /// </summary>
        public Task<string> AssignNote([FromBody] JObject body) => TeacherReplacementData.AssignNote(body.Arg<int>("calendarId"), body.Arg<DateTime>("date"), body.Arg<int>("repId"), body.Arg<string>("note"), RequestorId);

        /// <summary>
        /// Unlike most Add actions below, this one reads calendarId as a separate body field and
        /// passes it between the items and SchoolId. A client must send the calendar id alongside
        /// the array, not only inside each message.
        /// </summary>
        public Task<IEnumerable<BulletinMessage>> BulletinMessage_Add([FromBody] JObject body) => BulletinData.AddBulletinMessages(body.Arg<IEnumerable<BulletinMessage>>("items"), body.Arg<int>("calendarId"), SchoolId, RequestorId);

        /// <summary>
        /// Returns a bare Task, so the client gets no payload back. The whole "ids" array,
        /// including an empty one, is passed through in a single call.
        /// </summary>
        public Task BulletinMessage_Delete([FromBody] JObject body) => BulletinData.DeleteBulletinMessages(body.Arg<IEnumerable<int>>("ids"), RequestorId);

        /// <summary>
        /// Lists by "calendarId" through the same GetBulletinMessageList that
        /// OrganisersController's BulletinMessage_List uses.
        /// </summary>
        public Task<IEnumerable<BulletinMessage>> BulletinMessage_ListForCalendar([FromBody] JObject body) => BulletinData.GetBulletinMessageList(body.Arg<int>("calendarId"), RequestorId);

        /// <summary>
        /// Update passes only the items and RequestorId. Unlike the Add above it, there is no
        /// calendar or school argument.
        /// </summary>
        public Task<IEnumerable<BulletinMessage>> BulletinMessage_Update([FromBody] JObject body) => BulletinData.UpdateBulletinMessages(body.Arg<IEnumerable<BulletinMessage>>("items"), RequestorId);

        /// <summary>
        /// The two nulls sit between SchoolId and RequestorId. The position of SchoolId and the
        /// nulls varies between calls in this controller (compare CalendarActivity_Add and
        /// YardDutyCancellation_Add). When editing, match each call to its own data method's
        /// signature rather than copying a neighbour.
        /// </summary>
        public Task<IEnumerable<CalendarActivityDay>> CalendarActivityDay_Add([FromBody] JObject body) => CalendarActivityDayData.AddCalendarActivityDays(body.Arg<IEnumerable<CalendarActivityDay>>("items"), SchoolId, null, null, RequestorId);

        /// <summary>
        /// Deletion goes through the _V3 batch method, so every id in the body is handled by one
        /// call.
        /// </summary>
        public Task CalendarActivityDay_Delete([FromBody] JObject body) => CalendarActivityDayData.DeleteCalendarActivityDays_V3(body.Arg<IEnumerable<int>>("ids"), RequestorId);

        /// <summary>
        /// Reads the calendar key as "id", while the student, teacher-room-link and most other List
        /// actions here read "calendarId". OrganisersController reads "calendarId" for this same
        /// data method.
        /// </summary>
        public Task<IEnumerable<CalendarActivityDay>> CalendarActivityDay_List([FromBody] JObject body) => CalendarActivityDayData.GetCalendarActivityDay_List(body.Arg<int>("id"), RequestorId);

        /// <summary>
        /// Returns ICollection rather than IEnumerable, matching what UpdateCalendarActivityDays
        /// hands back.
        /// </summary>
        public Task<ICollection<CalendarActivityDay>> CalendarActivityDay_Update([FromBody] JObject body) => CalendarActivityDayData.UpdateCalendarActivityDays(body.Arg<IEnumerable<CalendarActivityDay>>("items"), RequestorId);

        /// <summary>
        /// Clients call this action by the shorter CalendarActivityLinks_ prefix. The matching
        /// delete, list and update actions use the full CalendarActivityTeacherRoomLink_ prefix.
        /// </summary>
        public Task<IEnumerable<CalendarActivityTeacherRoomLink>> CalendarActivityLinks_Add([FromBody] JObject body) => CalendarActivityTeacherRoomLinkData.AddCalendarActivityTeacherRoomLinks_V3(body.Arg<IEnumerable<CalendarActivityTeacherRoomLink>>("items"), SchoolId, null, null, RequestorId);

        public Task<IEnumerable<CalendarActivityRollClass>> CalendarActivityRollClass_Add([FromBody] JObject body) => CalendarActivityRollClassData.AddCalendarActivityRollClasses(body.Arg<IEnumerable<CalendarActivityRollClass>>("items"), SchoolId, null, null, RequestorId);

        public Task CalendarActivityRollClass_Delete([FromBody] JObject body) => CalendarActivityRollClassData.DeleteCalendarActivityRollClasss_V3(body.Arg<IEnumerable<int>>("ids"), RequestorId);

        /// <summary>
        /// Keyed by "id", like the day, room, teacher and timeframe lists. The student and
        /// teacher-room-link lists use "calendarId".
        /// </summary>
        public Task<IEnumerable<CalendarActivityRollClass>> CalendarActivityRollClass_List([FromBody] JObject body) => CalendarActivityRollClassData.GetCalendarActivityRollClass_ListForCalendar(body.Arg<int>("id"), RequestorId);

        /// <summary>
        /// Returns ICollection, matching UpdateCalendarActivityRollClasses.
        /// </summary>
        public Task<ICollection<CalendarActivityRollClass>> CalendarActivityRollClass_Update([FromBody] JObject body) => CalendarActivityRollClassData.UpdateCalendarActivityRollClasses(body.Arg<IEnumerable<CalendarActivityRollClass>>("items"), RequestorId);

        public Task<IEnumerable<CalendarActivityRoom>> CalendarActivityRoom_Add([FromBody] JObject body) => CalendarActivityRoomData.AddCalendarActivityRooms(body.Arg<IEnumerable<CalendarActivityRoom>>("items"), SchoolId, null, null, RequestorId);

        public Task CalendarActivityRoom_Delete([FromBody] JObject body) => CalendarActivityRoomData.DeleteCalendarActivityRooms_V3(body.Arg<IEnumerable<int>>("ids"), RequestorId);

        /// <summary>
        /// Keyed by "id" rather than "calendarId", as in the day list above.
        /// </summary>
        public Task<IEnumerable<CalendarActivityRoom>> CalendarActivityRoom_List([FromBody] JObject body) => CalendarActivityRoomData.GetCalendarActivityRoom_List(body.Arg<int>("id"), RequestorId);

        public Task<ICollection<CalendarActivityRoom>> CalendarActivityRoom_Update([FromBody] JObject body) => CalendarActivityRoomData.UpdateCalendarActivityRooms(body.Arg<IEnumerable<CalendarActivityRoom>>("items"), RequestorId);

        /// <summary>
        /// Uses the _V3 add method, while the day, room and roll-class adds above call their
        /// non-_V3 methods.
        /// </summary>
        public Task<IEnumerable<CalendarActivityStudent>> CalendarActivityStudent_Add([FromBody] JObject body) => CalendarActivityStudentData.AddCalendarActivityStudents_V3(body.Arg<IEnumerable<CalendarActivityStudent>>("items"), SchoolId, null, null, RequestorId);

        public Task CalendarActivityStudent_Delete([FromBody] JObject body) => CalendarActivityStudentData.DeleteCalendarActivityStudents_V3(body.Arg<IEnumerable<int>>("ids"), RequestorId);

        /// <summary>
        /// Reads "calendarId" rather than "id", unlike the day, roll-class, room, teacher and
        /// timeframe lists.
        /// </summary>
        public Task<IEnumerable<CalendarActivityStudent>> CalendarActivityStudent_List([FromBody] JObject body) => CalendarActivityStudentData.GetCalendarActivityStudent_ListForCalendar(body.Arg<int>("calendarId"), RequestorId);

        /// <summary>
        /// Unlike the Add above it, passes no SchoolId, only the two nulls and RequestorId, to the
        /// _V3 update.
        /// </summary>
        public Task<IEnumerable<CalendarActivityStudent>> CalendarActivityStudent_Update([FromBody] JObject body) => CalendarActivityStudentData.UpdateCalendarActivityStudents_V3(body.Arg<IEnumerable<CalendarActivityStudent>>("items"), null, null, RequestorId);

        public Task CalendarActivityTeacherRoomLink_Delete([FromBody] JObject body) => CalendarActivityTeacherRoomLinkData.DeleteCalendarActivityTeacherRoomLinks_V3(body.Arg<IEnumerable<int>>("ids"), RequestorId);

        /// <summary>
        /// Lists links for a calendar through the ListForCalendar method, keyed by "calendarId".
        /// </summary>
        public Task<IEnumerable<CalendarActivityTeacherRoomLink>> CalendarActivityTeacherRoomLink_List([FromBody] JObject body) => CalendarActivityTeacherRoomLinkData.GetCalendarActivityTeacherRoomLink_ListForCalendar(body.Arg<int>("calendarId"), RequestorId);

        /// <summary>
        /// Same argument shape as the student update: items, two nulls, RequestorId.
        /// </summary>
        public Task<IEnumerable<CalendarActivityTeacherRoomLink>> CalendarActivityTeacherRoomLink_Update([FromBody] JObject body) => CalendarActivityTeacherRoomLinkData.UpdateCalendarActivityTeacherRoomLinks_V3(body.Arg<IEnumerable<CalendarActivityTeacherRoomLink>>("items"), null, null, RequestorId);

        public Task<IEnumerable<CalendarActivityTeacher>> CalendarActivityTeacher_Add([FromBody] JObject body) => CalendarActivityTeacherData.AddCalendarActivityTeachers(body.Arg<IEnumerable<CalendarActivityTeacher>>("items"), SchoolId, null, null, RequestorId);

        public Task CalendarActivityTeacher_Delete([FromBody] JObject body) => CalendarActivityTeacherData.DeleteCalendarActivityTeachers_V3(body.Arg<IEnumerable<int>>("ids"), RequestorId);

        /// <summary>
        /// Keyed by "id"; OrganisersController sends "calendarId" to the same
        /// GetCalendarActivityTeacher_List.
        /// </summary>
        public Task<IEnumerable<CalendarActivityTeacher>> CalendarActivityTeacher_List([FromBody] JObject body) => CalendarActivityTeacherData.GetCalendarActivityTeacher_List(body.Arg<int>("id"), RequestorId);

        /// <summary>
        /// The only Update here that asks Arg for an ICollection instead of an IEnumerable, because
        /// UpdateCalendarActivityTeachers takes the collection type.
        /// </summary>
        public Task<ICollection<CalendarActivityTeacher>> CalendarActivityTeacher_Update([FromBody] JObject body) => CalendarActivityTeacherData.UpdateCalendarActivityTeachers(body.Arg<ICollection<CalendarActivityTeacher>>("items"), RequestorId);

        public Task<IEnumerable<CalendarActivityTimeframe>> CalendarActivityTimeframe_Add([FromBody] JObject body) => CalendarActivityTimeframeData.AddCalendarActivityTimeframes(body.Arg<IEnumerable<CalendarActivityTimeframe>>("items"), SchoolId, null, null, RequestorId);

        public Task CalendarActivityTimeframe_Delete([FromBody] JObject body) => CalendarActivityTimeframeData.DeleteCalendarActivityTimeframes_V3(body.Arg<IEnumerable<int>>("ids"), RequestorId);

        /// <summary>
        /// Keyed by "id", as with the other activity-part lists that use that key.
        /// </summary>
        public Task<IEnumerable<CalendarActivityTimeframe>> CalendarActivityTimeframe_List([FromBody] JObject body) => CalendarActivityTimeframeData.GetCalendarActivityTimeframe_List(body.Arg<int>("id"), RequestorId);

        public Task<ICollection<CalendarActivityTimeframe>> CalendarActivityTimeframe_Update([FromBody] JObject body) => CalendarActivityTimeframeData.UpdateCalendarActivityTimeframes(body.Arg<IEnumerable<CalendarActivityTimeframe>>("items"), RequestorId);

        /// <summary>
        /// Argument order differs from the other Add calls: the two nulls come before SchoolId, not
        /// after it.
        /// </summary>
        public Task<IEnumerable<CalendarActivity>> CalendarActivity_Add([FromBody] JObject body) => CalendarActivityData.AddCalendarActivities(body.Arg<IEnumerable<CalendarActivity>>("items"), null, null, SchoolId, RequestorId);

        public Task CalendarActivity_Delete([FromBody] JObject body) => CalendarActivityData.DeleteCalendarActivities_V3(body.Arg<IEnumerable<int>>("ids"), RequestorId);

        /// <summary>
        /// Lists activities by "calendarId", unlike the activity-day and activity-part lists above,
        /// which use "id".
        /// </summary>
        public Task<IEnumerable<CalendarActivity>> CalendarActivity_List([FromBody] JObject body) => CalendarActivityData.GetCalendarActivity_List(body.Arg<int>("calendarId"), RequestorId);

        /// <summary>
        /// The only action that constructs a CalendarActivityData instance and calls its instance
        /// Save instead of a static method. The items are passed with RequestorId, and whatever
        /// Save returns goes back to the client.
        /// </summary>
        public Task<IEnumerable<CalendarActivity>> CalendarActivity_Sort([FromBody] JObject body) => new CalendarActivityData().Save(body.Arg<IEnumerable<CalendarActivity>>("items"), RequestorId);

        /// <summary>
        /// Update uses the _V3 variant with two nulls and no school argument.
        /// </summary>
        public Task<IEnumerable<CalendarActivity>> CalendarActivity_Update([FromBody] JObject body) => CalendarActivityData.UpdateCalendarActivities_V3(body.Arg<IEnumerable<CalendarActivity>>("items"), null, null, RequestorId);

        /// <summary>
        /// The CalendarDayEdit actions call the NG methods, which take calendarId as a separate
        /// argument even for updates and deletes.
        /// </summary>
        public Task<IEnumerable<CalendarDayEdit>> CalendarDayEdit_ListForCalendar([FromBody] JObject body) => CalendarDayEditData.GetCalendarDayEdit_ListForCalendarNG(body.Arg<int>("calendarId"), RequestorId);

        /// <summary>
        /// Passes items, then calendarId, then SchoolId, so the body must carry both the array and
        /// the calendar id.
        /// </summary>
        public Task<IEnumerable<CalendarDayEdit>> CalendarDayEdits_Add([FromBody] JObject body) => CalendarDayEditData.AddCalendarDayEditsNG(body.Arg<IEnumerable<CalendarDayEdit>>("items"), body.Arg<int>("calendarId"), SchoolId, RequestorId);

        /// <summary>
        /// Deleting needs calendarId as well as the ids; leaving out either key changes what
        /// reaches DeleteCalendarDayEditsNG.
        /// </summary>
        public Task CalendarDayEdits_Delete([FromBody] JObject body) => CalendarDayEditData.DeleteCalendarDayEditsNG(body.Arg<IEnumerable<int>>("ids"), body.Arg<int>("calendarId"), RequestorId);

        /// <summary>
        /// Same argument shape as the add above, including SchoolId, but goes to
        /// UpdateCalendarDayEditsNG.
        /// </summary>
        public Task<IEnumerable<CalendarDayEdit>> CalendarDayEdits_Update([FromBody] JObject body) => CalendarDayEditData.UpdateCalendarDayEditsNG(body.Arg<IEnumerable<CalendarDayEdit>>("items"), body.Arg<int>("calendarId"), SchoolId, RequestorId);

        /// <summary>
        /// CalendarData here is the alias to Business.DailyOrganiser.CalendarData. The items are
        /// DOSetting records, the same type DOSetting_Update takes, but they go through
        /// UpdateCalendarParameters instead.
        /// </summary>
        public Task<IEnumerable<DOSetting>> CalendarParameters_Update([FromBody] JObject body) => CalendarData.UpdateCalendarParameters(body.Arg<IEnumerable<DOSetting>>("items"), null, null, RequestorId);

        /// <summary>
        /// Sends TDS_StudentsArchive items to TDArchiveData.Students_UpdateOrdersNG, the archive
        /// data class rather than a daily-organiser one.
        /// </summary>
        public Task<IEnumerable<TDS_StudentsArchive>> CalendarStudents_Update([FromBody] JObject body) => TDArchiveData.Students_UpdateOrdersNG(body.Arg<IEnumerable<TDS_StudentsArchive>>("items"), RequestorId);

        /// <summary>
        /// Reads "schoolId" as a nullable int, and the ?? operator falls back to the inherited
        /// SchoolId when it resolves to null. For example, a body of {"schoolId": null} looks up
        /// the caller's own school, while {"schoolId": 7} looks up school 7.
        /// </summary>
        public Task<int> Calendar_PublishedStudent([FromBody] JObject body) => CalendarData.GetPublishedCalendarID(body.Arg<int?>("schoolId") ?? SchoolId, RequestorId);

        /// <summary>
        /// Identical to Calendar_PublishedStudent; both call GetPublishedCalendarID with the same
        /// arguments, so they return the same id for the same school.
        /// </summary>
        public Task<int> Calendar_PublishedTeacher([FromBody] JObject body) => CalendarData.GetPublishedCalendarID(body.Arg<int?>("schoolId") ?? SchoolId, RequestorId);

        public Task<IEnumerable<CancellationReason>> CancellationReason_Add([FromBody] JObject body) => CancellationReasonData.AddCancellationReasons(body.Arg<IEnumerable<CancellationReason>>("items"), SchoolId, null, null, RequestorId);

        /// <summary>
        /// "relocateToId" is read as one plain int and passed with the whole id list, so every
        /// reason deleted in a request shares one relocation target.
        /// </summary>
        public Task CancellationReason_Delete([FromBody] JObject body) => CancellationReasonData.DeleteCancellationReasons_V3(body.Arg<IEnumerable<int>>("ids"), body.Arg<int>("relocateToId"), RequestorId);

        /// <summary>
        /// Lists cancellation reasons by "calendarId" through the ListForCalendar method.
        /// </summary>
        public Task<IEnumerable<CancellationReason>> CancellationReason_ListForCalendar([FromBody] JObject body) => CancellationReasonData.GetCancellationReason_ListForCalendar(body.Arg<int>("calendarId"), RequestorId);

        public Task<IEnumerable<CancellationReason>> CancellationReason_Update([FromBody] JObject body) => CancellationReasonData.UpdateCancellationReasons(body.Arg<IEnumerable<CancellationReason>>("items"), null, null, RequestorId);

        /// <summary>
        /// Casual entries are EmergencyTeacher records. The add goes through the NG method with
        /// calendarId and SchoolId read separately.
        /// </summary>
        public Task<IEnumerable<EmergencyTeacher>> Casuals_Add([FromBody] JObject body) => EmergencyTeacherData.AddEmergencyTeachersNG(body.Arg<IEnumerable<EmergencyTeacher>>("items"), body.Arg<int>("calendarId"), SchoolId, RequestorId);

        /// <summary>
        /// Calls EmergencyTeacherData.Delete with the id list, not a _V3 or NG variant.
        /// </summary>
        public Task Casuals_Delete([FromBody] JObject body) => EmergencyTeacherData.Delete(body.Arg<IEnumerable<int>>("ids"), RequestorId);

        /// <summary>
        /// Plain update with two nulls; it carries no calendar or school.
        /// </summary>
        public Task<IEnumerable<EmergencyTeacher>> Casuals_Update([FromBody] JObject body) => EmergencyTeacherData.UpdateEmergencyTeachers(body.Arg<IEnumerable<EmergencyTeacher>>("items"), null, null, RequestorId);

        /// <summary>
        /// Goes to UpdateExisting with calendarId and SchoolId, while Casuals_Update above sends
        /// the same item type to UpdateEmergencyTeachers with only nulls and RequestorId. Changes
        /// to sort handling belong in UpdateExisting.
        /// </summary>
        public Task<IEnumerable<EmergencyTeacher>> Casuals_UpdateSorts([FromBody] JObject body) => EmergencyTeacherData.UpdateExisting(body.Arg<IEnumerable<EmergencyTeacher>>("items"), body.Arg<int>("calendarId"), SchoolId, RequestorId);

        public Task<IEnumerable<DOSetting>> DOSetting_List([FromBody] JObject body) => DOSettingsData.GetDOSetting_List(body.Arg<int>("calendarId"), RequestorId);

        public Task<IEnumerable<DOSetting>> DOSetting_Update([FromBody] JObject body) => DOSettingsData.UpdateDOSettings(body.Arg<IEnumerable<DOSetting>>("items"), null, null, RequestorId);

        /// <summary>
        /// Argument order is items, calendarId, two nulls, SchoolId, RequestorId; calendarId sits
        /// before the nulls and SchoolId after them.
        /// </summary>
        public Task<IEnumerable<EmergencyTeacherAvailability>> EmergencyTeacherAvailability_Add([FromBody] JObject body) => EmergencyTeacherAvailableData.AddEmergencyTeacherAvailabilities(body.Arg<IEnumerable<EmergencyTeacherAvailability>>("items"), body.Arg<int>("calendarId"), null, null, SchoolId, RequestorId);

        public Task EmergencyTeacherAvailability_Delete([FromBody] JObject body) => EmergencyTeacherAvailableData.DeleteEmergencyTeacherAvailabilities_V3(body.Arg<IEnumerable<int>>("ids"), RequestorId);

        /// <summary>
        /// Unlike the OrganisersController version, takes no date, only "calendarId".
        /// </summary>
        public Task<IEnumerable<EmergencyTeacherAvailability>> EmergencyTeacherAvailability_List([FromBody] JObject body) => EmergencyTeacherAvailableData.GetEmergencyTeacherAvailability_ListForCalendar(body.Arg<int>("calendarId"), RequestorId);

        public Task<IEnumerable<EmergencyTeacherAvailability>> EmergencyTeacherAvailability_Update([FromBody] JObject body) => EmergencyTeacherAvailableData.UpdateEmergencyTeacherAvailabilities(body.Arg<IEnumerable<EmergencyTeacherAvailability>>("items"), null, null, RequestorId);

        /// <summary>
        /// Needs a "date" as well as the calendar id.
        /// </summary>
        public Task<IEnumerable<EmergencyTeacher>> EmergencyTeacher_ListForCalendar([FromBody] JObject body) => EmergencyTeacherData.GetEmergencyTeacher_List(body.Arg<int>("calendarId"), body.Arg<DateTime>("date"), RequestorId);

        /// <summary>
        /// Returns archived timeframes grouped in a dictionary keyed by date, for the whole
        /// calendar in one call.
        /// </summary>
        public Task<Dictionary<DateTime, IEnumerable<TimeframeArchive>>> GetAllTimeframes([FromBody] JObject body) => TDArchiveData.Timeframes_ListForCalendar(body.Arg<int>("calendarId"), RequestorId);

        /// <summary>
        /// Passes null as the middle argument of GetDigestData, between the calendar id and
        /// RequestorId.
        /// </summary>
        public Task<List<LessonDigest>> GetDigestData([FromBody] JObject body) => BundleData.GetDigestData(body.Arg<int>("calendarId"), null, RequestorId);

        /// <summary>
        /// Returns a single FileBundle for the calendar.
        /// </summary>
        public Task<FileBundle> GetFileData([FromBody] JObject body) => BundleData.GetFileBundle(body.Arg<int>("calendarId"), RequestorId);

        /// <summary>
        /// The _V3 add takes only SchoolId and RequestorId after the items, with no nulls.
        /// </summary>
        public Task<IEnumerable<LessonCancellation>> LessonCancellation_Add([FromBody] JObject body) => LessonCancellationData.AddLessonCancellations_V3(body.Arg<IEnumerable<LessonCancellation>>("items"), SchoolId, RequestorId);

        public Task LessonCancellation_Delete([FromBody] JObject body) => LessonCancellationData.DeleteLessonCancellations_V3(body.Arg<IEnumerable<int>>("ids"), RequestorId);

        public Task<IEnumerable<LessonCancellation>> LessonCancellation_List([FromBody] JObject body) => LessonCancellationData.GetLessonCancellation_ListForCalendar(body.Arg<int>("calendarId"), RequestorId);

        /// <summary>
        /// Update passes two nulls before RequestorId.
        /// </summary>
        public Task<IEnumerable<LessonCancellation>> LessonCancellation_Update([FromBody] JObject body) => LessonCancellationData.UpdateLessonCancellations_V3(body.Arg<IEnumerable<LessonCancellation>>("items"), null, null, RequestorId);

        public Task<IEnumerable<LoadAdjustment>> LoadAdjustment_Add([FromBody] JObject body) => LoadAdjustmentData.AddLoadAdjustments(body.Arg<IEnumerable<LoadAdjustment>>("items"), SchoolId, null, null, RequestorId);

        /// <summary>
        /// Deletes through the non-_V3 batch method DeleteLoadAdjustments.
        /// </summary>
        public Task LoadAdjustment_Delete([FromBody] JObject body) => LoadAdjustmentData.DeleteLoadAdjustments(body.Arg<IEnumerable<int>>("ids"), RequestorId);

        /// <summary>
        /// Passes the literal false between the calendar id and RequestorId. OrganisersController's
        /// LoadAdjustment_ListForCalendar passes a date and true to another overload.
        /// </summary>
        public Task<IEnumerable<LoadAdjustment>> LoadAdjustment_ListForCalendarAll([FromBody] JObject body) => LoadAdjustmentData.GetLoadAdjustment_ListForCalendar(body.Arg<int>("calendarId"), false, RequestorId);

        public Task<IEnumerable<LoadAdjustment>> LoadAdjustment_Update([FromBody] JObject body) => LoadAdjustmentData.UpdateLoadAdjustments(body.Arg<IEnumerable<LoadAdjustment>>("items"), null, null, RequestorId);

        /// <summary>
        /// Converts every listed teacher detail through ConvertTeacherDetailsToEmergency in one
        /// call.
        /// </summary>
        public Task OtherTeacherDetail_ConvertToEmergency([FromBody] JObject body) => TeacherDetailsData.ConvertTeacherDetailsToEmergency(body.Arg<IEnumerable<int>>("ids"), RequestorId);

        /// <summary>
        /// The reverse conversion is carried out by TeacherDetailsData.BulkDelete on the same kind
        /// of id list.
        /// </summary>
        public Task OtherTeacherDetail_DeconvertToEmergency([FromBody] JObject body) => TeacherDetailsData.BulkDelete(body.Arg<IEnumerable<int>>("ids"), RequestorId);

        /// <summary>
        /// Needs both "calendarId" and "date".
        /// </summary>
        public Task<IEnumerable<TeacherDetail>> OtherTeacherDetail_List([FromBody] JObject body) => TeacherDetailsData.GetOtherTeacherDetail_List(body.Arg<int>("calendarId"), body.Arg<DateTime>("date"), RequestorId);

        public Task<IEnumerable<ReminderMessage>> ReminderMessage_Add([FromBody] JObject body) => ReminderNoteData.AddReminderMessages(body.Arg<IEnumerable<ReminderMessage>>("items"), SchoolId, null, null, RequestorId);

        /// <summary>
        /// Deletes reminders through DeleteReminderMessages in one call.
        /// </summary>
        public Task ReminderMessage_Delete([FromBody] JObject body) => ReminderNoteData.DeleteReminderMessages(body.Arg<IEnumerable<int>>("ids"), RequestorId);

        public Task<IEnumerable<ReminderMessage>> ReminderMessage_ListForCalendar([FromBody] JObject body) => ReminderNoteData.GetReminderMessage_ListForCalendar(body.Arg<int>("calendarId"), RequestorId);

        public Task<IEnumerable<ReminderMessage>> ReminderMessage_Update([FromBody] JObject body) => ReminderNoteData.UpdateReminderMessages(body.Arg<IEnumerable<ReminderMessage>>("items"), null, null, RequestorId);

        public Task<IEnumerable<RoomAvailabilityReason>> RoomAvailabilityReason_Add([FromBody] JObject body) => RoomAvailabilityReasonData.AddRoomAvailabilityReasons(body.Arg<IEnumerable<RoomAvailabilityReason>>("items"), SchoolId, null, null, RequestorId);

        /// <summary>
        /// Like the cancellation-reason delete, one "relocateToId" applies to every id in the
        /// request.
        /// </summary>
        public Task RoomAvailabilityReason_Delete([FromBody] JObject body) => RoomAvailabilityReasonData.DeleteRoomAvailabilityReasons_V3(body.Arg<IEnumerable<int>>("ids"), body.Arg<int>("relocateToId"), RequestorId);

        public Task<IEnumerable<RoomAvailabilityReason>> RoomAvailabilityReason_ListForCalendar([FromBody] JObject body) => RoomAvailabilityReasonData.GetRoomAvailabilityReason_ListForCalendar(body.Arg<int>("calendarId"), RequestorId);

        public Task<IEnumerable<RoomAvailabilityReason>> RoomAvailabilityReason_Update([FromBody] JObject body) => RoomAvailabilityReasonData.UpdateRoomAvailabilityReasons(body.Arg<IEnumerable<RoomAvailabilityReason>>("items"), null, null, RequestorId);

        /// <summary>
        /// Uses the _V3 add, with SchoolId followed by two nulls.
        /// </summary>
        public Task<IEnumerable<RoomAvailability>> RoomAvailability_Add([FromBody] JObject body) => RoomAvailabilityData.AddRoomAvailabilities_V3(body.Arg<IEnumerable<RoomAvailability>>("items"), SchoolId, null, null, RequestorId);

        public Task RoomAvailability_Delete([FromBody] JObject body) => RoomAvailabilityData.DeleteRoomAvailabilities_V3(body.Arg<IEnumerable<int>>("ids"), RequestorId);

        public Task<IEnumerable<RoomAvailability>> RoomAvailability_ListForCalendar([FromBody] JObject body) => RoomAvailabilityData.GetRoomAvailability_ListForCalendar(body.Arg<int>("calendarId"), RequestorId);

        public Task<IEnumerable<RoomAvailability>> RoomAvailability_Update([FromBody] JObject body) => RoomAvailabilityData.UpdateRoomAvailabilities_V3(body.Arg<IEnumerable<RoomAvailability>>("items"), null, null, RequestorId);

        public Task<IEnumerable<RoomReplacement>> RoomReplacement_Add([FromBody] JObject body) => RoomAvailabilityReplacementData.AddRoomReplacements_V3(body.Arg<IEnumerable<RoomReplacement>>("items"), SchoolId, null, null, RequestorId);

        public Task RoomReplacement_Delete([FromBody] JObject body) => RoomAvailabilityReplacementData.DeleteRoomReplacements_V3(body.Arg<IEnumerable<int>>("ids"), RequestorId);

        public Task<IEnumerable<RoomReplacement>> RoomReplacement_ListForCalendar([FromBody] JObject body) => RoomAvailabilityReplacementData.GetRoomReplacement_ListForCalendar(body.Arg<int>("calendarId"), RequestorId);

        public Task<IEnumerable<RoomReplacement>> RoomReplacement_Update([FromBody] JObject body) => RoomAvailabilityReplacementData.UpdateRoomReplacements_V3(body.Arg<IEnumerable<RoomReplacement>>("items"), null, null, RequestorId);

        /// <summary>
        /// Keyed by "id" rather than "calendarId"; OrganisersController's
        /// StudentAttendanceChange_List reads "calendarId".
        /// </summary>
        public Task<IEnumerable<StudentAttendanceChange>> StudentAttendanceChange_List([FromBody] JObject body) => StudentAttendanceChangeData.GetStudentAttendanceChange_ListForCalendar(body.Arg<int>("id"), RequestorId);

        /// <summary>
        /// The action name is plural (StudentAttendanceChanges_), unlike the singular list action
        /// above it.
        /// </summary>
        public Task<IEnumerable<StudentAttendanceChange>> StudentAttendanceChanges_Add([FromBody] JObject body) => StudentAttendanceChangeData.AddStudentAttendanceChanges_V3(body.Arg<IEnumerable<StudentAttendanceChange>>("items"), SchoolId, null, null, RequestorId);

        public Task StudentAttendanceChanges_Delete([FromBody] JObject body) => StudentAttendanceChangeData.DeleteStudentAttendanceChanges_V3(body.Arg<IEnumerable<int>>("ids"), RequestorId);

        public Task<IEnumerable<StudentAttendanceChange>> StudentAttendanceChanges_Update([FromBody] JObject body) => StudentAttendanceChangeData.UpdateStudentAttendanceChanges_V3(body.Arg<IEnumerable<StudentAttendanceChange>>("items"), null, null, RequestorId);

        public Task<IEnumerable<TeacherAbsenceReason>> TeacherAbsenceReason_Add([FromBody] JObject body) => TeacherAbsenceReasonData.AddTeacherAbsenceReasons(body.Arg<IEnumerable<TeacherAbsenceReason>>("items"), SchoolId, null, null, RequestorId);

        /// <summary>
        /// The reason delete shares one "relocateToId" across all ids.
        /// </summary>
        public Task TeacherAbsenceReason_Delete([FromBody] JObject body) => TeacherAbsenceReasonData.DeleteTeacherAbsenceReasons_V3(body.Arg<IEnumerable<int>>("ids"), body.Arg<int>("relocateToId"), RequestorId);

        public Task<IEnumerable<TeacherAbsenceReason>> TeacherAbsenceReason_ListForCalendar([FromBody] JObject body) => TeacherAbsenceReasonData.GetTeacherAbsenceReason_ListForCalendar(body.Arg<int>("calendarId"), RequestorId);

        public Task<IEnumerable<TeacherAbsenceReason>> TeacherAbsenceReason_Update([FromBody] JObject body) => TeacherAbsenceReasonData.UpdateTeacherAbsenceReasons(body.Arg<IEnumerable<TeacherAbsenceReason>>("items"), null, null, RequestorId);

        /// <summary>
        /// The _V3 add takes SchoolId and RequestorId only.
        /// </summary>
        public Task<IEnumerable<TeacherAbsence>> TeacherAbsence_Add([FromBody] JObject body) => TeacherAbsenceData.AddTeacherAbsences_V3(body.Arg<IEnumerable<TeacherAbsence>>("items"), SchoolId, RequestorId);

        public Task TeacherAbsence_Delete([FromBody] JObject body) => TeacherAbsenceData.DeleteTeacherAbsences_V3(body.Arg<IEnumerable<int>>("ids"), RequestorId);

        public Task<IEnumerable<TeacherAbsence>> TeacherAbsence_ListForCalendar([FromBody] JObject body) => TeacherAbsenceData.GetTeacherAbsence_ListForCalendar(body.Arg<int>("calendarId"), RequestorId);

        /// <summary>
        /// The _V3 update takes only the items and RequestorId.
        /// </summary>
        public Task<IEnumerable<TeacherAbsence>> TeacherAbsence_Update([FromBody] JObject body) => TeacherAbsenceData.UpdateTeacherAbsences_V3(body.Arg<IEnumerable<TeacherAbsence>>("items"), RequestorId);

        /// <summary>
        /// Adds through the NG method with calendarId and SchoolId.
        /// </summary>
        public Task<IEnumerable<TeacherDetail>> TeacherDetail_Add([FromBody] JObject body) => TeacherDetailsData.AddTeacherDetailNG(body.Arg<IEnumerable<TeacherDetail>>("items"), body.Arg<int>("calendarId"), SchoolId, RequestorId);

        /// <summary>
        /// Needs both "calendarId" and "date".
        /// </summary>
        public Task<IEnumerable<TeacherDetail>> TeacherDetail_List([FromBody] JObject body) => TeacherDetailsData.GetTeacherDetails_List(body.Arg<int>("calendarId"), body.Arg<DateTime>("date"), RequestorId);

        /// <summary>
        /// Calls CreateImportedTeacherDetails with calendarId and SchoolId rather than an update
        /// method, so changes to that method change this action.
        /// </summary>
        public Task<IEnumerable<TeacherDetail>> TeacherDetail_Update([FromBody] JObject body) => TeacherDetailsData.CreateImportedTeacherDetails(body.Arg<IEnumerable<TeacherDetail>>("items"), body.Arg<int>("calendarId"), SchoolId, RequestorId);

        public Task<IEnumerable<TeacherReplacement>> TeacherReplacement_Add([FromBody] JObject body) => TeacherReplacementData.AddTeacherReplacements_V3(body.Arg<IEnumerable<TeacherReplacement>>("items"), SchoolId, RequestorId);

        public Task TeacherReplacement_Delete([FromBody] JObject body) => TeacherReplacementData.DeleteTeacherReplacements_V3(body.Arg<IEnumerable<int>>("ids"), RequestorId);

        public Task<IEnumerable<TeacherReplacement>> TeacherReplacement_List([FromBody] JObject body) => TeacherReplacementData.GetTeacherReplacement_ListForCalendar(body.Arg<int>("calendarId"), RequestorId);

        public Task<IEnumerable<TeacherReplacement>> TeacherReplacement_Update([FromBody] JObject body) => TeacherReplacementData.UpdateTeacherReplacements_V3(body.Arg<IEnumerable<TeacherReplacement>>("items"), null, null, RequestorId);

        /// <summary>
        /// Uncounted-teacher records are handled by TeacherDetailsData; the add takes calendarId
        /// and SchoolId.
        /// </summary>
        public Task<IEnumerable<TeacherUncounted>> TeacherUncounted_Add([FromBody] JObject body) => TeacherDetailsData.AddTeacherUncounted(body.Arg<IEnumerable<TeacherUncounted>>("items"), body.Arg<int>("calendarId"), SchoolId, RequestorId);

        /// <summary>
        /// The only Delete here that reads its ids as int[], matching the parameter
        /// DeleteTeacherUncounted takes.
        /// </summary>
        public Task TeacherUncounted_Delete([FromBody] JObject body) => TeacherDetailsData.DeleteTeacherUncounted(body.Arg<int[]>("ids"), RequestorId);

        /// <summary>
        /// Returns ICollection rather than IEnumerable.
        /// </summary>
        public Task<ICollection<TeacherUncounted>> TeacherUncounted_List([FromBody] JObject body) => TeacherDetailsData.GetTeacherUncounted_ListForCalendar(body.Arg<int>("calendarId"), RequestorId);

        public Task<IEnumerable<TeacherUncounted>> TeacherUncounted_Update([FromBody] JObject body) => TeacherDetailsData.UpdateTeacherUncounted(body.Arg<IEnumerable<TeacherUncounted>>("items"), RequestorId);

        /// <summary>
        /// Passes the literal true after RequestorId as the last argument; OrganisersController's
        /// UnsupervisedClass_Add passes true in the same place.
        /// </summary>
        public Task<IEnumerable<UnsupervisedClass>> UnsupervisedClass_Add([FromBody] JObject body) => UnsupervisedClassData.AddUnsupervisedClasses_V3(body.Arg<IEnumerable<UnsupervisedClass>>("items"), SchoolId, null, null, RequestorId, true);

        public Task UnsupervisedClass_Delete([FromBody] JObject body) => UnsupervisedClassData.DeleteUnsupervisedClasses_V3(body.Arg<IEnumerable<int>>("ids"), RequestorId);

        /// <summary>
        /// Lists by "calendarId" through ListForCalendar.
        /// </summary>
        public Task<IEnumerable<UnsupervisedClass>> UnsupervisedClass_List([FromBody] JObject body) => UnsupervisedClassData.GetUnsupervisedClass_ListForCalendar(body.Arg<int>("calendarId"), RequestorId);

        public Task<IEnumerable<UnsupervisedClass>> UnsupervisedClass_Update([FromBody] JObject body) => UnsupervisedClassData.UpdateUnsupervisedClasses_V3(body.Arg<IEnumerable<UnsupervisedClass>>("items"), null, null, RequestorId);

        /// <summary>
        /// RequestorId comes before SchoolId here, the reverse of every other Add in this
        /// controller.
        /// </summary>
        public Task<IEnumerable<YardDutyCancellation>> YardDutyCancellation_Add([FromBody] JObject body) => YardDutyCancellationData.AddYardDutyCancellations_V3(body.Arg<IEnumerable<YardDutyCancellation>>("items"), RequestorId, SchoolId);

        public Task YardDutyCancellation_Delete([FromBody] JObject body) => YardDutyCancellationData.DeleteYardDutyCancellations_V3(body.Arg<IEnumerable<int>>("ids"), RequestorId);

        /// <summary>
        /// Lists by "calendarId" only; the OrganisersController counterpart also takes a date.
        /// </summary>
        public Task<IEnumerable<YardDutyCancellation>> YardDutyCancellation_List([FromBody] JObject body) => YardDutyCancellationData.GetYardDutyCancellation_ListForCalendar(body.Arg<int>("calendarId"), RequestorId);

        /// <summary>
        /// The _V3 update takes only the items and RequestorId.
        /// </summary>
        public Task<IEnumerable<YardDutyCancellation>> YardDutyCancellation_Update([FromBody] JObject body) => YardDutyCancellationData.UpdateYardDutyCancellations_V3(body.Arg<IEnumerable<YardDutyCancellation>>("items"), RequestorId);
    }
}
