/*
 * Gives callers calendar, timetable, staffing, room and activity data through one awaited call per
 * public static method. Each method builds a new ServicesClient<OrganiserExtClient>, gets the
 * proxy from GetClient(), awaits one OrganiserExt_ operation and lets the using block dispose the
 * client once the await completes. The class has no fields, so no state carries between calls and
 * no call order is required. Arguments pass through unchanged, with three exceptions: some Add
 * methods first write CalendarID into each item, some wrappers reorder their parameters, and one
 * converts its date.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using BrataZo.Services;

namespace BrataZo.Client
{
    /// <summary>
    /// Every member is static and owns its client for the length of a single call. No client
    /// instance outlives its method, because using disposes it whether the awaited operation
    /// completes or throws.
    /// </summary>
    public class OrganiserExt
    {
        /// <summary>
        /// Fetches the FileBundle for calendarId. The await must stay inside the using block:
        /// returning the task without awaiting would dispose the client as soon as the call
        /// started, before the remote operation had finished.
        /// </summary>
        public static async Task<FileBundle> GetFileData(int calendarId)
        {
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                return await client.GetClient().OrganiserExt_GetFileDataAsync(calendarId);
            }
        }

        /// <summary>
        /// Returns the service's string for calendarId exactly as received. Nothing here
        /// decompresses or parses it, so that work is left to whoever consumes the string.
        /// </summary>
        public static async Task<string> GetFileDataCompressed(int calendarId)
        {
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                return await client.GetClient().OrganiserExt_GetFileDataCompressedAsync(calendarId);
            }
        }

        /// <summary>
        /// Fetches the TimetableBundle for calendarId through its own short-lived client, in the
        /// same way as GetFileData.
        /// </summary>
        public static async Task<TimetableBundle> GetTimetableData(int calendarId)
        {
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                return await client.GetClient().OrganiserExt_GetTimetableDataAsync(calendarId);
            }
        }

        /// <summary>
        /// String counterpart of GetTimetableData. The value is handed back without any decoding in
        /// this method.
        /// </summary>
        public static async Task<string> GetTimetableDataCompressed(int calendarId)
        {
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                return await client.GetClient().OrganiserExt_GetTimetableDataCompressedAsync(calendarId);
            }
        }

        /// <summary>
        /// Lists LessonDigest entries for calendarId. The declared return type is IEnumerable, so
        /// callers that need a count or index access have to materialize the result themselves.
        /// </summary>
        public static async Task<IEnumerable<LessonDigest>> GetDigestData(int calendarId)
        {
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                return await client.GetClient().OrganiserExt_GetDigestDataAsync(calendarId);
            }
        }

        /// <summary>
        /// Lists PublishLink records for calendarId, passing the id through and returning the
        /// service's sequence as is.
        /// </summary>
        public static async Task<IEnumerable<PublishLink>> GetFileLinks(int calendarId)
        {
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                return await client.GetClient().OrganiserExt_GetFileLinksAsync(calendarId);
            }
        }

        /// <summary>
        /// Looks up a calendar id from a teacher code. The service operation's first argument is
        /// sent as null and the code goes second. The int result is returned unchanged, and this
        /// wrapper gives no special meaning to any value such as zero.
        /// </summary>
        public static async Task<int> GetPublishedCalendarIDForTeacher(string teacherCode)
        {
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                // The null first argument is fixed here, so callers cannot supply that parameter
                // through this wrapper.
                return await client.GetClient().OrganiserExt_Calendar_PublishedTeacherAsync(null, teacherCode);
            }
        }

        /// <summary>
        /// Same lookup as GetPublishedCalendarIDForTeacher, but it goes through the student
        /// operation, again with null first and the code second.
        /// </summary>
        public static async Task<int> GetPublishedCalendarIDForStudent(string studentCode)
        {
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                return await client.GetClient().OrganiserExt_Calendar_PublishedStudentAsync(null, studentCode);
            }
        }

        /// <summary>
        /// Sends the whole items sequence in one request and returns what the service sends back.
        /// An empty sequence is still sent; this method does not short-circuit it.
        /// </summary>
        public static async Task<IEnumerable<DOSetting>> DOSetting_Update(IEnumerable<DOSetting> items)
        {
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                return await client.GetClient().OrganiserExt_DOSetting_UpdateAsync(items);
            };
        }

        /// <summary>
        /// Reads the DOSetting rows for calendarId. The ICollection return lets callers count the
        /// rows without copying them into another collection.
        /// </summary>
        public static async Task<ICollection<DOSetting>> DOSetting_List(int calendarId)
        {
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                return await client.GetClient().OrganiserExt_DOSetting_ListAsync(calendarId);
            };
        }

        /// <summary>
        /// Returns TimeframeArchive collections keyed by string for calendarId. The dictionary
        /// arrives as the service built it, with no merging, filtering or key checks here.
        /// </summary>
        public static async Task<IDictionary<string, ICollection<TimeframeArchive>>> GetAllTimeframes(int calendarId)
        {
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                return await client.GetClient().OrganiserExt_GetAllTimeframesAsync(calendarId);
            };
        }

        /// <summary>
        /// Takes the same DOSetting item type as DOSetting_Update but routes it to the calendar
        /// parameters operation. The same items therefore reach a different remote endpoint
        /// depending on which wrapper is called.
        /// </summary>
        public static async Task<IEnumerable<DOSetting>> CalendarParameters_Update(IEnumerable<DOSetting> items)
        {
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                return await client.GetClient().OrganiserExt_CalendarParameters_UpdateAsync(items);
            };
        }

        /// <summary>
        /// Reads the UnsupervisedClass entries attached to calendarId.
        /// </summary>
        public static async Task<ICollection<UnsupervisedClass>> UnsupervisedClass_List(int calendarId)
        {
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                return await client.GetClient().OrganiserExt_UnsupervisedClass_ListAsync(calendarId);
            };
        }

        /// <summary>
        /// Sends the items as given. Unlike ReminderMessage_Add, it takes no calendar or link id
        /// and sets nothing on the items before the call.
        /// </summary>
        public static async Task<IEnumerable<UnsupervisedClass>> UnsupervisedClass_Add(IEnumerable<UnsupervisedClass> items)
        {
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                return await client.GetClient().OrganiserExt_UnsupervisedClass_AddAsync(items);
            };
        }

        /// <summary>
        /// Sends changed UnsupervisedClass items and returns the service's version of them, which
        /// may differ from the objects passed in.
        /// </summary>
        public static async Task<IEnumerable<UnsupervisedClass>> UnsupervisedClass_Update(IEnumerable<UnsupervisedClass> items)
        {
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                return await client.GetClient().OrganiserExt_UnsupervisedClass_UpdateAsync(items);
            };
        }

        /// <summary>
        /// Removes entries by id. The task carries no value: it completes when the service call
        /// finishes, and any exception from that call reaches the awaiting caller after the client
        /// has been disposed.
        /// </summary>
        public static async Task UnsupervisedClass_Delete(IEnumerable<int> ids)
        {
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                await client.GetClient().OrganiserExt_UnsupervisedClass_DeleteAsync(ids);
            };
        }

        /// <summary>
        /// Goes through the ListForCalendar operation and returns the ReminderMessage rows for
        /// calendarId.
        /// </summary>
        public static async Task<ICollection<ReminderMessage>> ReminderMessage_List(int calendarId)
        {
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                return await client.GetClient().OrganiserExt_ReminderMessage_ListForCalendarAsync(calendarId);
            };
        }

        /// <summary>
        /// Writes linkId into CalendarID on every item, then sends them all in one call. The loop
        /// runs before any client exists, so a null items argument faults the returned task with
        /// NullReferenceException and no client is ever created.
        /// </summary>
        public static async Task<IEnumerable<ReminderMessage>> ReminderMessage_Add(IEnumerable<ReminderMessage> items, long linkId)
        {
            // Items are changed in place before being handed to the service. The new CalendarID
            // only reaches the request when enumerating items again yields the same objects, as an
            // array or List does. A deferred projection that builds new objects on each pass would
            // lose the assignment.
            foreach (var item in items)
                item.CalendarID = (int)linkId;
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                return await client.GetClient().OrganiserExt_ReminderMessage_AddAsync(items);
            };
        }

        /// <summary>
        /// Sends the items without touching CalendarID, so each one keeps whatever calendar id it
        /// already carries.
        /// </summary>
        public static async Task<IEnumerable<ReminderMessage>> ReminderMessage_Update(IEnumerable<ReminderMessage> items)
        {
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                return await client.GetClient().OrganiserExt_ReminderMessage_UpdateAsync(items);
            };
        }

        /// <summary>
        /// Deletes reminder messages by id in a single request and returns once the service call
        /// has completed.
        /// </summary>
        public static async Task ReminderMessage_Delete(IEnumerable<int> ids)
        {
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                await client.GetClient().OrganiserExt_ReminderMessage_DeleteAsync(ids);
            };
        }

        /// <summary>
        /// Reads every LoadAdjustment for calendarId through the ListForCalendarAll operation.
        /// </summary>
        public static async Task<ICollection<LoadAdjustment>> LoadAdjustment_ListForCalendarAll(int calendarId)
        {
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                return await client.GetClient().OrganiserExt_LoadAdjustment_ListForCalendarAllAsync(calendarId);
            };
        }

        /// <summary>
        /// Follows the ReminderMessage_Add pattern: it sets CalendarID on each item from linkId,
        /// then sends them all together. A null items argument faults the task before any client is
        /// created.
        /// </summary>
        public static async Task<IEnumerable<LoadAdjustment>> LoadAdjustment_Add(IEnumerable<LoadAdjustment> items, long linkId)
        {
            foreach (var item in items)
                item.CalendarID = (int)linkId;
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                return await client.GetClient().OrganiserExt_LoadAdjustment_AddAsync(items);
            };
        }

        /// <summary>
        /// Sends changed LoadAdjustment items and returns the service's result. No calendar id is
        /// written here.
        /// </summary>
        public static async Task<IEnumerable<LoadAdjustment>> LoadAdjustment_Update(IEnumerable<LoadAdjustment> items)
        {
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                return await client.GetClient().OrganiserExt_LoadAdjustment_UpdateAsync(items);
            };
        }

        /// <summary>
        /// Removes load adjustments by id and completes once the service call finishes.
        /// </summary>
        public static async Task LoadAdjustment_Delete(IEnumerable<int> ids)
        {
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                await client.GetClient().OrganiserExt_LoadAdjustment_DeleteAsync(ids);
            };
        }

        /// <summary>
        /// Reads the BulletinMessage rows for calendarId through the ListForCalendar operation.
        /// </summary>
        public static async Task<ICollection<BulletinMessage>> BulletinMessage_List(int calendarId)
        {
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                return await client.GetClient().OrganiserExt_BulletinMessage_ListForCalendarAsync(calendarId);
            };
        }

        /// <summary>
        /// Passes calendarId to the service as a separate argument and leaves the items untouched,
        /// instead of stamping each item as ReminderMessage_Add does.
        /// </summary>
        public static async Task<IEnumerable<BulletinMessage>> BulletinMessage_Add(int calendarId, IEnumerable<BulletinMessage> items)
        {
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                return await client.GetClient().OrganiserExt_BulletinMessage_AddAsync(calendarId, items);
            };
        }

        /// <summary>
        /// Sends changed bulletin messages. No calendar id is supplied or written by this wrapper.
        /// </summary>
        public static async Task<IEnumerable<BulletinMessage>> BulletinMessage_Update(IEnumerable<BulletinMessage> items)
        {
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                return await client.GetClient().OrganiserExt_BulletinMessage_UpdateAsync(items);
            };
        }

        /// <summary>
        /// Deletes bulletin messages by id and returns once the service has finished.
        /// </summary>
        public static async Task BulletinMessage_Delete(IEnumerable<int> ids)
        {
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                await client.GetClient().OrganiserExt_BulletinMessage_DeleteAsync(ids);
            };
        }

        /// <summary>
        /// Sets CalendarID on each item from linkId through the same narrowing cast as the other
        /// linkId-based Add methods, then sends the items in one request.
        /// </summary>
        public static async Task<IEnumerable<CancellationReason>> CancellationReason_Add(IEnumerable<CancellationReason> items, long linkId)
        {
            foreach (var item in items)
                item.CalendarID = (int)linkId;
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                return await client.GetClient().OrganiserExt_CancellationReason_AddAsync(items);
            };
        }

        /// <summary>
        /// Sends changed CancellationReason items and returns the service's version of them.
        /// </summary>
        public static async Task<IEnumerable<CancellationReason>> CancellationReason_Update(IEnumerable<CancellationReason> items)
        {
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                return await client.GetClient().OrganiserExt_CancellationReason_UpdateAsync(items);
            };
        }

        /// <summary>
        /// Swaps the argument order on the way out: the wrapper takes ids first, but the service
        /// receives relocateToId first and then ids. For example, CancellationReason_Delete(new[] {
        /// 3, 4 }, 7) sends 7 followed by the ids 3 and 4. Callers must use the wrapper's order,
        /// not the service's.
        /// </summary>
        public static async Task CancellationReason_Delete(IEnumerable<int> ids, int relocateToId)
        {
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                await client.GetClient().OrganiserExt_CancellationReason_DeleteAsync(relocateToId, ids);
            };
        }

        /// <summary>
        /// Reads the CancellationReason rows for calendarId through the ListForCalendar operation.
        /// </summary>
        public static async Task<ICollection<CancellationReason>> CancellationReason_List(int calendarId)
        {
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                return await client.GetClient().OrganiserExt_CancellationReason_ListForCalendarAsync(calendarId);
            };
        }

        /// <summary>
        /// Reads the RoomAvailabilityReason rows for calendarId.
        /// </summary>
        public static async Task<ICollection<RoomAvailabilityReason>> RoomAvailabilityReason_List(int calendarId)
        {
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                return await client.GetClient().OrganiserExt_RoomAvailabilityReason_ListForCalendarAsync(calendarId);
            };
        }

        /// <summary>
        /// Sets CalendarID from the parameter named fileId rather than linkId. The cast and the
        /// in-place update work as in CancellationReason_Add, so fileId 9 sets CalendarID to 9.
        /// </summary>
        public static async Task<IEnumerable<RoomAvailabilityReason>> RoomAvailabilityReason_Add(IEnumerable<RoomAvailabilityReason> items, long fileId)
        {
            foreach (var item in items)
                item.CalendarID = (int)fileId;

            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                return await client.GetClient().OrganiserExt_RoomAvailabilityReason_AddAsync(items);
            };
        }

        /// <summary>
        /// Sends changed RoomAvailabilityReason items without altering their CalendarID.
        /// </summary>
        public static async Task<IEnumerable<RoomAvailabilityReason>> RoomAvailabilityReason_Update(IEnumerable<RoomAvailabilityReason> items)
        {
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                return await client.GetClient().OrganiserExt_RoomAvailabilityReason_UpdateAsync(items);
            };
        }

        /// <summary>
        /// Reorders its arguments in the same way as CancellationReason_Delete: relocateToId goes
        /// to the service first, then ids.
        /// </summary>
        public static async Task RoomAvailabilityReason_Delete(IEnumerable<int> ids, int relocateToId)
        {
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                await client.GetClient().OrganiserExt_RoomAvailabilityReason_DeleteAsync(relocateToId, ids);
            };
        }

        /// <summary>
        /// Reads the TeacherAbsenceReason rows for calendarId.
        /// </summary>
        public static async Task<ICollection<TeacherAbsenceReason>> TeacherAbsenceReason_List(int calendarId)
        {
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                return await client.GetClient().OrganiserExt_TeacherAbsenceReason_ListForCalendarAsync(calendarId);
            };
        }

        /// <summary>
        /// Sends the items exactly as given. No calendar id is passed or written here, unlike the
        /// Add methods for cancellation and room availability reasons.
        /// </summary>
        public static async Task<IEnumerable<TeacherAbsenceReason>> TeacherAbsenceReason_Add(IEnumerable<TeacherAbsenceReason> items)
        {
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                return await client.GetClient().OrganiserExt_TeacherAbsenceReason_AddAsync(items);
            };
        }

        /// <summary>
        /// Sends changed TeacherAbsenceReason items and returns the service's result.
        /// </summary>
        public static async Task<IEnumerable<TeacherAbsenceReason>> TeacherAbsenceReason_Update(IEnumerable<TeacherAbsenceReason> items)
        {
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                return await client.GetClient().OrganiserExt_TeacherAbsenceReason_UpdateAsync(items);
            };
        }

        /// <summary>
        /// Also reorders its arguments, sending relocateToId before ids. Passing (new[] { 5 }, 2)
        /// sends 2 and then the id 5.
        /// </summary>
        public static async Task TeacherAbsenceReason_Delete(IEnumerable<int> ids, int relocateToId)
        {
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                await client.GetClient().OrganiserExt_TeacherAbsenceReason_DeleteAsync(relocateToId, ids);
            };
        }

        /// <summary>
        /// Sends calendarId and the full DateTimeOffset, offset included, to the list operation.
        /// Casuals_List, by contrast, strips the offset.
        /// </summary>
        public static async Task<ICollection<TeacherDetail>> TeacherDetail_List(int calendarId, DateTimeOffset date)
        {
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                return await client.GetClient().OrganiserExt_TeacherDetail_ListAsync(calendarId, date);
            };
        }

        /// <summary>
        /// Passes calendarId beside the items instead of writing it into them, and returns the
        /// service's result.
        /// </summary>
        public static async Task<IEnumerable<TeacherDetail>> TeacherDetail_Add(int calendarId, IEnumerable<TeacherDetail> items)
        {
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                return await client.GetClient().OrganiserExt_TeacherDetail_AddAsync(calendarId, items);
            };
        }

        /// <summary>
        /// Update counterpart of TeacherDetail_Add, which also sends calendarId as its own
        /// argument.
        /// </summary>
        public static async Task<IEnumerable<TeacherDetail>> TeacherDetail_Update(int calendarId, IEnumerable<TeacherDetail> items)
        {
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                return await client.GetClient().OrganiserExt_TeacherDetail_UpdateAsync(calendarId, items);
            };
        }

        /// <summary>
        /// Reads the TeacherUncounted rows for calendarId.
        /// </summary>
        public static async Task<ICollection<TeacherUncounted>> TeacherUncounted_List(int calendarId)
        {
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                return await client.GetClient().OrganiserExt_TeacherUncounted_ListAsync(calendarId);
            };
        }

        /// <summary>
        /// Writes calendarId into each item's CalendarID and also passes it as a separate argument,
        /// so the items and the request carry the same id. No cast is needed because calendarId is
        /// already an int.
        /// </summary>
        public static async Task<IEnumerable<TeacherUncounted>> TeacherUncounted_Add(int calendarId, IEnumerable<TeacherUncounted> items)
        {
            foreach (var item in items)
                item.CalendarID = calendarId;
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                return await client.GetClient().OrganiserExt_TeacherUncounted_AddAsync(calendarId, items);
            };
        }

        /// <summary>
        /// Sends changed TeacherUncounted items. No calendar id is supplied or written here.
        /// </summary>
        public static async Task<IEnumerable<TeacherUncounted>> TeacherUncounted_Update(IEnumerable<TeacherUncounted> items)
        {
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                return await client.GetClient().OrganiserExt_TeacherUncounted_UpdateAsync(items);
            };
        }

        /// <summary>
        /// Deletes TeacherUncounted rows by id through a single request and completes when it
        /// returns.
        /// </summary>
        public static async Task TeacherUncounted_Delete(int calendarId, IEnumerable<int> ids)
        {
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                await client.GetClient().OrganiserExt_TeacherUncounted_DeleteAsync(ids);
            };
        }

        /// <summary>
        /// Applies the convert operation to the given ids in one request. Apart from completion,
        /// nothing comes back.
        /// </summary>
        public static async Task OtherTeacherDetail_ConvertToEmergency(IEnumerable<int> ids)
        {
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                await client.GetClient().OrganiserExt_OtherTeacherDetail_ConvertToEmergencyAsync(ids);
            };
        }

        /// <summary>
        /// Companion operation to OtherTeacherDetail_ConvertToEmergency. It also takes only ids and
        /// returns nothing beyond completion.
        /// </summary>
        public static async Task OtherTeacherDetail_DeconvertToEmergency(IEnumerable<int> ids)
        {
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                await client.GetClient().OrganiserExt_OtherTeacherDetail_DeconvertToEmergencyAsync(ids);
            };
        }

        /// <summary>
        /// Calls the EmergencyTeacher ListForCalendar operation with date.DateTime. That property
        /// drops the offset and keeps the clock time, so 09:00 at +10:00 goes out as 09:00 with
        /// DateTimeKind.Unspecified and is not converted to UTC. The other date-taking wrappers
        /// here pass the DateTimeOffset whole.
        /// </summary>
        public static async Task<ICollection<EmergencyTeacher>> Casuals_List(int calendarId, DateTimeOffset date)
        {
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                return await client.GetClient().OrganiserExt_EmergencyTeacher_ListForCalendarAsync(calendarId, date.DateTime);
            };
        }

        /// <summary>
        /// Returns TeacherDetail items through the OtherTeacherDetail operation, so this type is
        /// listed by two different operations. This one keeps the date's offset.
        /// </summary>
        public static async Task<ICollection<TeacherDetail>> OtherTeacherDetail_List(int calendarId, DateTimeOffset date)
        {
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                return await client.GetClient().OrganiserExt_OtherTeacherDetail_ListAsync(calendarId, date);
            }
        }

        /// <summary>
        /// Sends EmergencyTeacher items through the Casuals add operation, with calendarId as a
        /// separate argument.
        /// </summary>
        public static async Task<IEnumerable<EmergencyTeacher>> Casuals_Add(int calendarId, IEnumerable<EmergencyTeacher> items)
        {
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                return await client.GetClient().OrganiserExt_Casuals_AddAsync(calendarId, items);
            };
        }

        /// <summary>
        /// Sends changed EmergencyTeacher items together with calendarId and returns what the
        /// service gives back.
        /// </summary>
        public static async Task<IEnumerable<EmergencyTeacher>> Casuals_Update(int calendarId, IEnumerable<EmergencyTeacher> items)
        {
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                return await client.GetClient().OrganiserExt_Casuals_UpdateAsync(calendarId, items);
            };
        }

        /// <summary>
        /// Sends the items to the UpdateSorts operation, not to Casuals_Update, with calendarId as
        /// a separate argument. This method does not reorder or renumber anything.
        /// </summary>
        public static async Task<IEnumerable<EmergencyTeacher>> Casuals_UpdateSorts(int calendarId, IEnumerable<EmergencyTeacher> items)
        {
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                return await client.GetClient().OrganiserExt_Casuals_UpdateSortsAsync(calendarId, items);
            };
        }

        /// <summary>
        /// Unlike most Delete wrappers here, this one sends calendarId along with the ids.
        /// </summary>
        public static async Task Casuals_Delete(int calendarId, IEnumerable<int> ids)
        {
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                await client.GetClient().OrganiserExt_Casuals_DeleteAsync(calendarId, ids);
            };
        }

        /// <summary>
        /// Reads the CalendarDayEdit rows for calendarId through the ListForCalendar operation.
        /// </summary>
        public static async Task<ICollection<CalendarDayEdit>> CalendarDayEdit_List(int calendarId)
        {
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                return await client.GetClient().OrganiserExt_CalendarDayEdit_ListForCalendarAsync(calendarId);
            };
        }

        /// <summary>
        /// Stores the awaited value in a local and returns it after the using block ends. The
        /// client is disposed either way before the caller receives the value.
        /// </summary>
        public static async Task<ICollection<CalendarDayEdit>> CalendarDayEdits_Add(int calendarId, ICollection<CalendarDayEdit> items)
        {
            // The empty array is only the starting value. After a successful await, result holds
            // whatever the service returned; if the call throws, the method exits without
            // returning anything.
            ICollection<CalendarDayEdit> result = new CalendarDayEdit[] { };
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                result = await client.GetClient().OrganiserExt_CalendarDayEdits_AddAsync(calendarId, items);
            };
            return result;
        }

        /// <summary>
        /// Sends changed day edits together with calendarId and returns the service's result.
        /// </summary>
        public static async Task<IEnumerable<CalendarDayEdit>> CalendarDayEdits_Update(int calendarId, IEnumerable<CalendarDayEdit> items)
        {
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                return await client.GetClient().OrganiserExt_CalendarDayEdits_UpdateAsync(calendarId, items);
            };
        }

        /// <summary>
        /// Deletes day edits by id and includes calendarId in the request.
        /// </summary>
        public static async Task CalendarDayEdits_Delete(int calendarId, IEnumerable<int> ids)
        {
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                await client.GetClient().OrganiserExt_CalendarDayEdits_DeleteAsync(calendarId, ids);
            };
        }

        /// <summary>
        /// Calls the CalendarStudents update operation, passing calendarId and the
        /// TDS_StudentsArchive items, and returns the service's result.
        /// </summary>
        public static async Task<IEnumerable<TDS_StudentsArchive>> Students_Update(int calendarId, IEnumerable<TDS_StudentsArchive> items)
        {
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                return await client.GetClient().OrganiserExt_CalendarStudents_UpdateAsync(calendarId, items);
            };
        }

        /// <summary>
        /// Passes id unchanged to the attendance change list operation and returns its collection.
        /// </summary>
        public static async Task<ICollection<StudentAttendanceChange>> StudentAttendanceChange_List(int id)
        {
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                return await client.GetClient().OrganiserExt_StudentAttendanceChange_ListAsync(id);
            };
        }

        /// <summary>
        /// The wrapper's name is singular, but it calls the plural StudentAttendanceChanges add
        /// operation. The result local starts empty and is replaced by the awaited value.
        /// </summary>
        public static async Task<ICollection<StudentAttendanceChange>> StudentAttendanceChange_Add(ICollection<StudentAttendanceChange> items)
        {
            ICollection<StudentAttendanceChange> result = new StudentAttendanceChange[] { };
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                result = await client.GetClient().OrganiserExt_StudentAttendanceChanges_AddAsync(items);
            };
            return result;
        }

        /// <summary>
        /// Sends changed attendance records through the plural update operation and returns the
        /// service's collection, not the items passed in.
        /// </summary>
        public static async Task<ICollection<StudentAttendanceChange>> StudentAttendanceChange_Update(ICollection<StudentAttendanceChange> items)
        {
            ICollection<StudentAttendanceChange> result = new StudentAttendanceChange[] { };
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                result = await client.GetClient().OrganiserExt_StudentAttendanceChanges_UpdateAsync(items);
            };
            return result;
        }

        /// <summary>
        /// Deletes attendance changes by id through the plural delete operation.
        /// </summary>
        public static async Task StudentAttendanceChange_Delete(ICollection<int> ids)
        {
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                await client.GetClient().OrganiserExt_StudentAttendanceChanges_DeleteAsync(ids);
            };
        }

        /// <summary>
        /// Sends new TeacherAbsence items and returns the service's collection. The empty starting
        /// value is replaced once the await succeeds.
        /// </summary>
        public static async Task<ICollection<TeacherAbsence>> TeacherAbsence_Add(ICollection<TeacherAbsence> items)
        {
            ICollection<TeacherAbsence> result = new TeacherAbsence[] { };
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                result = await client.GetClient().OrganiserExt_TeacherAbsence_AddAsync(items);
            };
            return result;
        }

        /// <summary>
        /// Sends changed absences and returns the collection the service hands back.
        /// </summary>
        public static async Task<ICollection<TeacherAbsence>> TeacherAbsence_Update(ICollection<TeacherAbsence> items)
        {
            ICollection<TeacherAbsence> result = new TeacherAbsence[] { };
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                result = await client.GetClient().OrganiserExt_TeacherAbsence_UpdateAsync(items);
            };
            return result;
        }

        /// <summary>
        /// Deletes absences by id in one request.
        /// </summary>
        public static async Task TeacherAbsence_Delete(ICollection<int> ids)
        {
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                await client.GetClient().OrganiserExt_TeacherAbsence_DeleteAsync(ids);
            };
        }

        /// <summary>
        /// Reads the TeacherAbsence rows for calendarId through the ListForCalendar operation.
        /// </summary>
        public static async Task<ICollection<TeacherAbsence>> TeacherAbsence_List(int calendarId)
        {
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                return await client.GetClient().OrganiserExt_TeacherAbsence_ListForCalendarAsync(calendarId);
            };
        }

        /// <summary>
        /// Reads the CalendarActivity rows for calendarId.
        /// </summary>
        public static async Task<ICollection<CalendarActivity>> CalendarActivity_List(int calendarId)
        {
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                return await client.GetClient().OrganiserExt_CalendarActivity_ListAsync(calendarId);
            };
        }

        /// <summary>
        /// Starts result as an empty List rather than an array. After success the service's
        /// collection replaces it, so callers get whatever collection type the service returns, not
        /// necessarily a List.
        /// </summary>
        public static async Task<ICollection<CalendarActivity>> CalendarActivity_Add(ICollection<CalendarActivity> items)
        {
            ICollection<CalendarActivity> result = new List<CalendarActivity>();
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                result = await client.GetClient().OrganiserExt_CalendarActivity_AddAsync(items);
            };
            return result;
        }

        /// <summary>
        /// Sends the whole collection to the sort operation and returns the service's collection.
        /// Nothing is sorted locally.
        /// </summary>
        public static async Task<ICollection<CalendarActivity>> CalendarActivity_Sort(ICollection<CalendarActivity> items)
        {
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                return await client.GetClient().OrganiserExt_CalendarActivity_SortAsync(items);
            };
        }

        /// <summary>
        /// Sends changed activities and returns the service's result.
        /// </summary>
        public static async Task<ICollection<CalendarActivity>> CalendarActivity_Update(ICollection<CalendarActivity> items)
        {
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                return await client.GetClient().OrganiserExt_CalendarActivity_UpdateAsync(items);
            };
        }

        /// <summary>
        /// Deletes activities by id through a single request.
        /// </summary>
        public static async Task CalendarActivity_Delete(IEnumerable<int> ids)
        {
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                await client.GetClient().OrganiserExt_CalendarActivity_DeleteAsync(ids);
            };
        }

        /// <summary>
        /// Passes id unchanged to the activity day list operation.
        /// </summary>
        public static async Task<ICollection<CalendarActivityDay>> CalendarActivityDay_List(int id)
        {
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                return await client.GetClient().OrganiserExt_CalendarActivityDay_ListAsync(id);
            };
        }

        /// <summary>
        /// Adds activity days in one request. The result local starts as an empty array and ends
        /// with the awaited value.
        /// </summary>
        public static async Task<ICollection<CalendarActivityDay>> CalendarActivityDay_Add(ICollection<CalendarActivityDay> items)
        {
            ICollection<CalendarActivityDay> result = new CalendarActivityDay[] { };
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                result = await client.GetClient().OrganiserExt_CalendarActivityDay_AddAsync(items);
            };
            return result;
        }

        /// <summary>
        /// Sends changed activity days and returns the collection the service gives back.
        /// </summary>
        public static async Task<ICollection<CalendarActivityDay>> CalendarActivityDay_Update(ICollection<CalendarActivityDay> items)
        {
            ICollection<CalendarActivityDay> result = new CalendarActivityDay[] { };
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                result = await client.GetClient().OrganiserExt_CalendarActivityDay_UpdateAsync(items);
            };
            return result;
        }

        /// <summary>
        /// Deletes activity days by id.
        /// </summary>
        public static async Task CalendarActivityDay_Delete(IEnumerable<int> ids)
        {
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                await client.GetClient().OrganiserExt_CalendarActivityDay_DeleteAsync(ids);
            };
        }

        /// <summary>
        /// Passes id unchanged to the activity timeframe list operation.
        /// </summary>
        public static async Task<ICollection<CalendarActivityTimeframe>> CalendarActivityTimeframe_List(int id)
        {
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                return await client.GetClient().OrganiserExt_CalendarActivityTimeframe_ListAsync(id);
            };
        }

        /// <summary>
        /// Adds activity timeframes in one call and returns the service's collection.
        /// </summary>
        public static async Task<ICollection<CalendarActivityTimeframe>> CalendarActivityTimeframe_Add(ICollection<CalendarActivityTimeframe> items)
        {
            ICollection<CalendarActivityTimeframe> result = new CalendarActivityTimeframe[] { };
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                result = await client.GetClient().OrganiserExt_CalendarActivityTimeframe_AddAsync(items);
            };
            return result;
        }

        /// <summary>
        /// Sends changed timeframes; the empty starting value is replaced once the await succeeds.
        /// </summary>
        public static async Task<ICollection<CalendarActivityTimeframe>> CalendarActivityTimeframe_Update(ICollection<CalendarActivityTimeframe> items)
        {
            ICollection<CalendarActivityTimeframe> result = new CalendarActivityTimeframe[] { };
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                result = await client.GetClient().OrganiserExt_CalendarActivityTimeframe_UpdateAsync(items);
            };
            return result;
        }

        /// <summary>
        /// Deletes activity timeframes by id.
        /// </summary>
        public static async Task CalendarActivityTimeframe_Delete(IEnumerable<int> ids)
        {
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                await client.GetClient().OrganiserExt_CalendarActivityTimeframe_DeleteAsync(ids);
            };
        }

        /// <summary>
        /// Passes id unchanged to the activity teacher list operation.
        /// </summary>
        public static async Task<ICollection<CalendarActivityTeacher>> CalendarActivityTeacher_List(int id)
        {
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                return await client.GetClient().OrganiserExt_CalendarActivityTeacher_ListAsync(id);
            };
        }

        /// <summary>
        /// Adds activity teachers in one request and returns what the service sends back.
        /// </summary>
        public static async Task<ICollection<CalendarActivityTeacher>> CalendarActivityTeacher_Add(ICollection<CalendarActivityTeacher> items)
        {
            ICollection<CalendarActivityTeacher> result = new CalendarActivityTeacher[] { };
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                result = await client.GetClient().OrganiserExt_CalendarActivityTeacher_AddAsync(items);
            };
            return result;
        }

        /// <summary>
        /// Sends changed activity teacher rows and returns the service's collection.
        /// </summary>
        public static async Task<ICollection<CalendarActivityTeacher>> CalendarActivityTeacher_Update(ICollection<CalendarActivityTeacher> items)
        {
            ICollection<CalendarActivityTeacher> result = new CalendarActivityTeacher[] { };
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                result = await client.GetClient().OrganiserExt_CalendarActivityTeacher_UpdateAsync(items);
            };
            return result;
        }

        /// <summary>
        /// Deletes activity teacher rows by id.
        /// </summary>
        public static async Task CalendarActivityTeacher_Delete(IEnumerable<int> ids)
        {
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                await client.GetClient().OrganiserExt_CalendarActivityTeacher_DeleteAsync(ids);
            };
        }

        /// <summary>
        /// Passes id unchanged to the activity room list operation.
        /// </summary>
        public static async Task<ICollection<CalendarActivityRoom>> CalendarActivityRoom_List(int id)
        {
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                return await client.GetClient().OrganiserExt_CalendarActivityRoom_ListAsync(id);
            };
        }

        /// <summary>
        /// Starts result as an empty List; once the await succeeds it holds the service's
        /// collection instead.
        /// </summary>
        public static async Task<ICollection<CalendarActivityRoom>> CalendarActivityRoom_Add(ICollection<CalendarActivityRoom> items)
        {
            ICollection<CalendarActivityRoom> result = new List<CalendarActivityRoom>();
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                result = await client.GetClient().OrganiserExt_CalendarActivityRoom_AddAsync(items);
            };
            return result;
        }

        /// <summary>
        /// Sends changed activity room rows and returns the collection the service gives back.
        /// </summary>
        public static async Task<ICollection<CalendarActivityRoom>> CalendarActivityRoom_Update(ICollection<CalendarActivityRoom> items)
        {
            ICollection<CalendarActivityRoom> result = new CalendarActivityRoom[] { };
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                result = await client.GetClient().OrganiserExt_CalendarActivityRoom_UpdateAsync(items);
            };
            return result;
        }

        /// <summary>
        /// Deletes activity room rows by id.
        /// </summary>
        public static async Task CalendarActivityRoom_Delete(IEnumerable<int> ids)
        {
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                await client.GetClient().OrganiserExt_CalendarActivityRoom_DeleteAsync(ids);
            };
        }

        /// <summary>
        /// Reads the teacher and room link rows for calendarId.
        /// </summary>
        public static async Task<ICollection<CalendarActivityTeacherRoomLink>> CalendarActivityTeacherRoomLink_List(int calendarId)
        {
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                return await client.GetClient().OrganiserExt_CalendarActivityTeacherRoomLink_ListAsync(calendarId);
            };
        }

        /// <summary>
        /// Calls the CalendarActivityLinks add operation rather than one named after
        /// CalendarActivityTeacherRoomLink, while the update and delete wrappers below use the
        /// longer name.
        /// </summary>
        public static async Task<ICollection<CalendarActivityTeacherRoomLink>> CalendarActivityTeacherRoomLink_Add(ICollection<CalendarActivityTeacherRoomLink> items)
        {
            ICollection<CalendarActivityTeacherRoomLink> result = new CalendarActivityTeacherRoomLink[] { };
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                result = await client.GetClient().OrganiserExt_CalendarActivityLinks_AddAsync(items);
            };
            return result;
        }

        /// <summary>
        /// Sends changed link rows to the CalendarActivityTeacherRoomLink update operation and
        /// returns the service's collection.
        /// </summary>
        public static async Task<ICollection<CalendarActivityTeacherRoomLink>> CalendarActivityTeacherRoomLink_Update(ICollection<CalendarActivityTeacherRoomLink> items)
        {
            ICollection<CalendarActivityTeacherRoomLink> result = new CalendarActivityTeacherRoomLink[] { };
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                result = await client.GetClient().OrganiserExt_CalendarActivityTeacherRoomLink_UpdateAsync(items);
            };
            return result;
        }

        /// <summary>
        /// Deletes link rows by id. It takes an ICollection rather than an IEnumerable, so a lazy
        /// sequence has to be materialized before the call.
        /// </summary>
        public static async Task CalendarActivityTeacherRoomLink_Delete(ICollection<int> ids)
        {
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                await client.GetClient().OrganiserExt_CalendarActivityTeacherRoomLink_DeleteAsync(ids);
            };
        }

        /// <summary>
        /// Reads the CalendarActivityStudent rows for calendarId.
        /// </summary>
        public static async Task<ICollection<CalendarActivityStudent>> CalendarActivityStudent_List(int calendarId)
        {
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                return await client.GetClient().OrganiserExt_CalendarActivityStudent_ListAsync(calendarId);
            };
        }

        /// <summary>
        /// Adds activity students in one request and returns the service's collection.
        /// </summary>
        public static async Task<ICollection<CalendarActivityStudent>> CalendarActivityStudent_Add(ICollection<CalendarActivityStudent> items)
        {
            ICollection<CalendarActivityStudent> result = new CalendarActivityStudent[] { };
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                result = await client.GetClient().OrganiserExt_CalendarActivityStudent_AddAsync(items);
            };
            return result;
        }

        /// <summary>
        /// Starts result as an empty List that the awaited value replaces, and returns the
        /// service's version of the students.
        /// </summary>
        public static async Task<ICollection<CalendarActivityStudent>> CalendarActivityStudent_Update(ICollection<CalendarActivityStudent> items)
        {
            ICollection<CalendarActivityStudent> result = new List<CalendarActivityStudent>();
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                result = await client.GetClient().OrganiserExt_CalendarActivityStudent_UpdateAsync(items);
            };
            return result;
        }

        /// <summary>
        /// Deletes activity student rows by id.
        /// </summary>
        public static async Task CalendarActivityStudent_Delete(IEnumerable<int> ids)
        {
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                await client.GetClient().OrganiserExt_CalendarActivityStudent_DeleteAsync(ids);
            };
        }

        /// <summary>
        /// Passes id unchanged to the roll class list operation.
        /// </summary>
        public static async Task<ICollection<CalendarActivityRollClass>> CalendarActivityRollClass_List(int id)
        {
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                return await client.GetClient().OrganiserExt_CalendarActivityRollClass_ListAsync(id);
            };
        }

        /// <summary>
        /// Adds roll classes in one request; the empty List is replaced by the service's result.
        /// </summary>
        public static async Task<ICollection<CalendarActivityRollClass>> CalendarActivityRollClass_Add(ICollection<CalendarActivityRollClass> items)
        {
            ICollection<CalendarActivityRollClass> result = new List<CalendarActivityRollClass>();
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                result = await client.GetClient().OrganiserExt_CalendarActivityRollClass_AddAsync(items);
            };
            return result;
        }

        /// <summary>
        /// Sends changed roll classes and returns the collection the service hands back.
        /// </summary>
        public static async Task<ICollection<CalendarActivityRollClass>> CalendarActivityRollClass_Update(ICollection<CalendarActivityRollClass> items)
        {
            ICollection<CalendarActivityRollClass> result = new List<CalendarActivityRollClass>();
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                result = await client.GetClient().OrganiserExt_CalendarActivityRollClass_UpdateAsync(items);
            };
            return result;
        }

        /// <summary>
        /// Deletes roll classes by id.
        /// </summary>
        public static async Task CalendarActivityRollClass_Delete(IEnumerable<int> ids)
        {
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                await client.GetClient().OrganiserExt_CalendarActivityRollClass_DeleteAsync(ids);
            };
        }

        /// <summary>
        /// Reads the EmergencyTeacherAvailability rows for calendarId.
        /// </summary>
        public static async Task<ICollection<EmergencyTeacherAvailability>> EmergencyTeacherAvailability_List(int calendarId)
        {
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                return await client.GetClient().OrganiserExt_EmergencyTeacherAvailability_ListAsync(calendarId);
            };
        }

        /// <summary>
        /// Sends calendarId beside the items rather than writing it into them, and returns the
        /// service's collection.
        /// </summary>
        public static async Task<ICollection<EmergencyTeacherAvailability>> EmergencyTeacherAvailability_Add(int calendarId, ICollection<EmergencyTeacherAvailability> items)
        {
            ICollection<EmergencyTeacherAvailability> result = new EmergencyTeacherAvailability[] { };
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                result = await client.GetClient().OrganiserExt_EmergencyTeacherAvailability_AddAsync(calendarId, items);
            };
            return result;
        }

        /// <summary>
        /// Sends changed availability rows with no calendar id, unlike the add method above.
        /// </summary>
        public static async Task<ICollection<EmergencyTeacherAvailability>> EmergencyTeacherAvailability_Update(ICollection<EmergencyTeacherAvailability> items)
        {
            ICollection<EmergencyTeacherAvailability> result = new EmergencyTeacherAvailability[] { };
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                result = await client.GetClient().OrganiserExt_EmergencyTeacherAvailability_UpdateAsync(items);
            };
            return result;
        }

        /// <summary>
        /// Deletes availability rows by id in one request.
        /// </summary>
        public static async Task EmergencyTeacherAvailability_Delete(IEnumerable<int> ids)
        {
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                await client.GetClient().OrganiserExt_EmergencyTeacherAvailability_DeleteAsync(ids);
            };
        }

        /// <summary>
        /// Reads the RoomAvailability rows for calendarId through the ListForCalendar operation.
        /// </summary>
        public static async Task<ICollection<RoomAvailability>> RoomAvailability_List(int calendarId)
        {
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                return await client.GetClient().OrganiserExt_RoomAvailability_ListForCalendarAsync(calendarId);
            };
        }

        /// <summary>
        /// Adds room availability rows and returns the service's collection. No calendar id is
        /// supplied, so the items are sent exactly as given.
        /// </summary>
        public static async Task<ICollection<RoomAvailability>> RoomAvailability_Add(ICollection<RoomAvailability> items)
        {
            ICollection<RoomAvailability> result = new RoomAvailability[] { };
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                result = await client.GetClient().OrganiserExt_RoomAvailability_AddAsync(items);
            };
            return result;
        }

        /// <summary>
        /// Sends changed room availability rows and returns the collection the service gives back.
        /// </summary>
        public static async Task<ICollection<RoomAvailability>> RoomAvailability_Update(ICollection<RoomAvailability> items)
        {
            ICollection<RoomAvailability> result = new RoomAvailability[] { };
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                result = await client.GetClient().OrganiserExt_RoomAvailability_UpdateAsync(items);
            };
            return result;
        }

        /// <summary>
        /// Deletes room availability rows by id.
        /// </summary>
        public static async Task RoomAvailability_Delete(ICollection<int> ids)
        {
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                await client.GetClient().OrganiserExt_RoomAvailability_DeleteAsync(ids);
            };
        }

        /// <summary>
        /// Reads the RoomReplacement rows for calendarId through the ListForCalendar operation.
        /// </summary>
        public static async Task<ICollection<RoomReplacement>> RoomReplacement_List(int calendarId)
        {
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                return await client.GetClient().OrganiserExt_RoomReplacement_ListForCalendarAsync(calendarId);
            };
        }

        /// <summary>
        /// Adds room replacements in one request; the empty starting array gives way to the awaited
        /// value.
        /// </summary>
        public static async Task<ICollection<RoomReplacement>> RoomReplacement_Add(ICollection<RoomReplacement> items)
        {
            ICollection<RoomReplacement> result = new RoomReplacement[] { };
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                result = await client.GetClient().OrganiserExt_RoomReplacement_AddAsync(items);
            };
            return result;
        }

        /// <summary>
        /// Sends changed room replacements and returns the service's collection.
        /// </summary>
        public static async Task<ICollection<RoomReplacement>> RoomReplacement_Update(ICollection<RoomReplacement> items)
        {
            ICollection<RoomReplacement> result = new RoomReplacement[] { };
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                result = await client.GetClient().OrganiserExt_RoomReplacement_UpdateAsync(items);
            };
            return result;
        }

        /// <summary>
        /// Deletes room replacements by id.
        /// </summary>
        public static async Task RoomReplacement_Delete(ICollection<int> ids)
        {
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                await client.GetClient().OrganiserExt_RoomReplacement_DeleteAsync(ids);
            };
        }

        /// <summary>
        /// Reads the LessonCancellation rows for calendarId.
        /// </summary>
        public static async Task<ICollection<LessonCancellation>> LessonCancellation_List(int calendarId)
        {
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                return await client.GetClient().OrganiserExt_LessonCancellation_ListAsync(calendarId);
            };
        }

        /// <summary>
        /// Adds lesson cancellations in one request and returns what the service sends back.
        /// </summary>
        public static async Task<ICollection<LessonCancellation>> LessonCancellation_Add(ICollection<LessonCancellation> items)
        {
            ICollection<LessonCancellation> result = new LessonCancellation[] { };
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                result = await client.GetClient().OrganiserExt_LessonCancellation_AddAsync(items);
            };
            return result;
        }

        /// <summary>
        /// Sends changed lesson cancellations and returns the service's collection rather than the
        /// items passed in.
        /// </summary>
        public static async Task<ICollection<LessonCancellation>> LessonCancellation_Update(ICollection<LessonCancellation> items)
        {
            ICollection<LessonCancellation> result = new LessonCancellation[] { };
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                result = await client.GetClient().OrganiserExt_LessonCancellation_UpdateAsync(items);
            };
            return result;
        }

        /// <summary>
        /// Deletes lesson cancellations by id.
        /// </summary>
        public static async Task LessonCancellation_Delete(ICollection<int> ids)
        {
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                await client.GetClient().OrganiserExt_LessonCancellation_DeleteAsync(ids);
            };
        }

        /// <summary>
        /// Reads the YardDutyCancellation rows for calendarId.
        /// </summary>
        public static async Task<ICollection<YardDutyCancellation>> YardDutyCancellation_List(int calendarId)
        {
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                return await client.GetClient().OrganiserExt_YardDutyCancellation_ListAsync(calendarId);
            };
        }

        /// <summary>
        /// Adds yard duty cancellations in one request and returns the service's collection.
        /// </summary>
        public static async Task<ICollection<YardDutyCancellation>> YardDutyCancellation_Add(ICollection<YardDutyCancellation> items)
        {
            ICollection<YardDutyCancellation> result = new YardDutyCancellation[] { };
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                result = await client.GetClient().OrganiserExt_YardDutyCancellation_AddAsync(items);
            };
            return result;
        }

        /// <summary>
        /// Sends changed yard duty cancellations and returns what the service gives back.
        /// </summary>
        public static async Task<ICollection<YardDutyCancellation>> YardDutyCancellation_Update(ICollection<YardDutyCancellation> items)
        {
            ICollection<YardDutyCancellation> result = new YardDutyCancellation[] { };
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                result = await client.GetClient().OrganiserExt_YardDutyCancellation_UpdateAsync(items);
            };
            return result;
        }

        /// <summary>
        /// Deletes yard duty cancellations by id.
        /// </summary>
        public static async Task YardDutyCancellation_Delete(ICollection<int> ids)
        {
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                await client.GetClient().OrganiserExt_YardDutyCancellation_DeleteAsync(ids);
            };
        }

        /// <summary>
        /// Reads the TeacherReplacement rows for calendarId.
        /// </summary>
        public static async Task<ICollection<TeacherReplacement>> TeacherReplacement_List(int calendarId)
        {
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                return await client.GetClient().OrganiserExt_TeacherReplacement_ListAsync(calendarId);
            };
        }

        /// <summary>
        /// Adds teacher replacements in one request and returns the service's collection.
        /// </summary>
        public static async Task<ICollection<TeacherReplacement>> TeacherReplacement_Add(ICollection<TeacherReplacement> items)
        {
            ICollection<TeacherReplacement> result = new TeacherReplacement[] { };
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                result = await client.GetClient().OrganiserExt_TeacherReplacement_AddAsync(items);
            };
            return result;
        }

        /// <summary>
        /// Sends changed teacher replacements and returns the collection the service hands back.
        /// </summary>
        public static async Task<ICollection<TeacherReplacement>> TeacherReplacement_Update(ICollection<TeacherReplacement> items)
        {
            ICollection<TeacherReplacement> result = new TeacherReplacement[] { };
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                result = await client.GetClient().OrganiserExt_TeacherReplacement_UpdateAsync(items);
            };
            return result;
        }

        /// <summary>
        /// Deletes teacher replacements by id.
        /// </summary>
        public static async Task TeacherReplacement_Delete(ICollection<int> ids)
        {
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                await client.GetClient().OrganiserExt_TeacherReplacement_DeleteAsync(ids);
            };
        }

        /// <summary>
        /// Reorders its arguments: the wrapper takes (repId, calendarId, date, count), but the
        /// service receives (calendarId, date, repId, count). For example, a call with repId 12,
        /// calendarId 3 and count 1.5 sends 3, the date, 12 and then 1.5. The double returned is
        /// the service's value, not the count passed in, and the date keeps its offset.
        /// </summary>
        public static async Task<double> TeacherReplacement_AssignCount(int repId, int calendarId, DateTimeOffset date, double count)
        {
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                return await client.GetClient().OrganiserExt_AssignCountAsync(calendarId, date, repId, count);
            };
        }

        /// <summary>
        /// Uses the same reordering as TeacherReplacement_AssignCount, sending calendarId, date,
        /// repId and then note. It returns the string from the service, which need not match the
        /// note that was sent.
        /// </summary>
        public static async Task<string> TeacherReplacement_AssignNote(int repId, int calendarId, DateTimeOffset date, string note)
        {
            using (var client = new ServicesClient<OrganiserExtClient>())
            {
                return await client.GetClient().OrganiserExt_AssignNoteAsync(calendarId, date, repId, note);
            };
        }
    }
}
