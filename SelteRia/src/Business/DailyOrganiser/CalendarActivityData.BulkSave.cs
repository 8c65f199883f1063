/*
 * Saves a calendar activity with its days, each day's timeframes, teachers, rooms and reminder
 * message, and the activity's roll classes, all through one database context. After the access
 * check, it loads the stored children of the activity once and then walks the incoming object
 * tree. Items that match a stored row are compared field by field and logged only when a field
 * differs. Unmatched items are added with audit fields and an add log, and stored rows missing
 * from a non-null incoming collection are deleted and logged. A single SaveChangesAsync writes the
 * tracked changes, the incoming tree gets its IDs and parent links refreshed and is returned, and
 * activity orders for the calendar are then cleaned up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Logging;
using SelteRia.Model;
using SelteRia.Model.Daily;
using ZenvaFen;

namespace SelteRia.Business.DailyOrganiser
{
    public partial class CalendarActivityData
    {
        #region Save 
        /// <summary>
        /// Returns the same activity instance it was given, with IDs filled in after the save. An
        /// ID of 0 takes the add path for the activity. A positive ID must name an activity stored
        /// under activity.CalendarID, or an exception is thrown before any change is written.
        /// </summary>
        public static async Task<CalendarActivity> CalendarActivity_BulkSave_V3(CalendarActivity activity, int requestorId)
        {
            // Validate Calendar Access
            await DataAccessSecurity.CheckCalendarAccess(activity.CalendarID, requestorId);

            // Init Booleans and Primitives
            bool isNew = false;
            // Set from dbAct.Id after the save and used as the parent ID of roll classes in the ID
            // fix-up.
            var activityId = 0;
            // Maps the activity's calendar ID to the distinct dates, with the time stripped, that
            // this save touches. These are incoming day dates, the stored dates of edited days and
            // the dates of removed days. Only one key, dbAct.CalendarID, is ever added.
            var calendarIds = new Dictionary<int, List<DateTime>>();

            using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                // Calendar
                var calendar = db.DO_Calendars.Where(a => a.Id.Equals(activity.CalendarID)).FirstOrDefault();
                // A missing calendar leaves dofId and schoolId null. Both are only passed along as
                // context to the change sets and logs below.
                var dofId = calendar?.DOFID;
                var schoolId = calendar?.SchoolID;

                // Determine Deletes
                var existingDays = activity.ID > 0 ? db.DO_CalendarActivityDays.Where(a => a.CalendarActivityID == activity.ID).ToArray() : new DO_CalendarActivityDay[] { };
                var existingRoll = activity.ID > 0 ? db.DO_CalendarActivityRollClasses.Where(a => a.CalendarActivityID == activity.ID).ToArray() : new DO_CalendarActivityRollClass[] { };

                // Timeframes, teachers and rooms for every stored day are loaded in three queries.
                // Later matching filters these arrays in memory by day ID instead of querying once
                // per day.
                var dayIds = existingDays.Select(a => a.Id).ToArray();
                var existingTime = db.DO_CalendarActivityTimeframes.Where(a => dayIds.Contains(a.CalendarActivityDayID)).ToArray();
                var existingTchr = db.DO_CalendarActivityTeachers.Where(a => dayIds.Contains(a.CalendarActivityDayID)).ToArray();
                var existingRoom = db.DO_CalendarActivityRooms.Where(a => dayIds.Contains(a.CalendarActivityDayID)).ToArray();

                #region Save Activity
                var dbAct = activity.ID > 0 ? db.DO_CalendarActivities.Where(a => a.Id == activity.ID && a.CalendarID == activity.CalendarID).FirstOrDefault() : null;
                // Reached only when a positive ID has no row in this calendar. A wrong ID
                // therefore fails here rather than silently creating a new activity.
                if (dbAct == null && activity.ID > 0)
                {
                    throw new Exception("Activity not found");
                }

                // Add or Edit Activity
                if (activity.ID > 0)
                {
                    // Determine Activity Changes
                    var dirty = false;
                    var changeSet = new TypedLogChangeSet<CalendarActivity>(activity.ID, activity.Name, activity.Code, activity, ImportExport.FileType.DOF, dofId, schoolId);
                    // LoggedChange sits on the left of || so it runs for every field even after an
                    // earlier field was found dirty. With the operands swapped, short-circuiting
                    // would skip comparing and logging the remaining fields.
                    dirty = changeSet.LoggedChange(dbAct, activity, "Code") || dirty;
                    dirty = changeSet.LoggedChange(dbAct, activity, "Name") || dirty;
                    dirty = changeSet.LoggedChange(dbAct, activity, "ActivityType") || dirty;
                    dirty = changeSet.LoggedChange(dbAct, activity, "LessonCancellationReasonID", "LessonCancellationReasonID") || dirty;
                    dirty = changeSet.LoggedChange(dbAct, activity, "TeacherAbsenceReasonID", "TeacherAbsenceReasonID") || dirty;
                    dirty = changeSet.LoggedChange(dbAct, activity, "TeachersAbsent") || dirty;
                    dirty = changeSet.LoggedChange(dbAct, activity, "RoomAvailabilityReasonID", "RoomAvailabilityReasonID") || dirty;
                    dirty = changeSet.LoggedChange(dbAct, activity, "RoomsUnavailable") || dirty;
                    dirty = changeSet.LoggedChange(dbAct, activity, "CancelLessons") || dirty;
                    dirty = changeSet.LoggedChange(dbAct, activity, "CancelMRCGs") || dirty;
                    dirty = changeSet.LoggedChange(dbAct, activity, "CancelComposites") || dirty;
                    dirty = changeSet.LoggedChange(dbAct, activity, "Available") || dirty;
                    dirty = changeSet.LoggedChange(dbAct, activity, "RoomsNeeded") || dirty;
                    dirty = changeSet.LoggedChange(dbAct, activity, "Note") || dirty;
                    dirty = changeSet.LoggedChange(dbAct, activity, "Order") || dirty;

                    // If dirty, update audit fields and save log
                    if (dirty)
                    {
                        // Audit fields and the edit log are written only when at least one
                        // compared field differed. An unchanged activity keeps its EditedOn and
                        // EditedBy.
                        dbAct.EditedOn = DatesAndTimes.Now;
                        dbAct.EditedBy = requestorId;
                        await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.CalendarActivity, changeSet, requestorId, db);
                    }
                }
                else
                {
                    // Add Activity
                    dbAct = activity.CalendarActivityData;
                    // The new entity is the data object carried by the incoming model, so fields
                    // not stamped here come straight from the caller.
                    dbAct.CreatedOn = DatesAndTimes.Now;
                    dbAct.CreatedBy = requestorId;
                    dbAct.EditedOn = DatesAndTimes.Now;
                    dbAct.EditedBy = requestorId;
                    // Added to the context only; its Id is generated by the database at the save
                    // further down.
                    db.DO_CalendarActivities.Add(dbAct);
                    // Logged with ID 0 because the new row has no key until the save.
                    await Log.AddLog(Log.Operation.Add, Log.DataType.CalendarActivity, ImportExport.FileType.DOF, dofId, 0, null, dbAct.Name, dbAct.Code, "Code", dbAct.Code, dbAct.Code, requestorId, db);

                }
                // Creates the list for this calendar up front, so the indexer lookups at 106, 144
                // and 332 always find the key.
                if (!calendarIds.ContainsKey(dbAct.CalendarID))
                {
                    calendarIds.Add(dbAct.CalendarID, new List<DateTime>());
                }
                #endregion

                #region Save Days
                // A null Days collection leaves stored days, their children and reminders
                // untouched and removes none. An empty list, by contrast, removes every stored day
                // at 328.
                if (activity.Days != null)
                {
                    foreach (var inDay in activity.Days)
                    {
                        // Strips the time of day from the incoming date. The Date comparison, the
                        // calendarIds entry and the stored value then use the date part only.
                        inDay.Date = inDay.Date.Date;

                        if (!calendarIds[dbAct.CalendarID].Contains(inDay.Date.Date))
                        {
                            calendarIds[dbAct.CalendarID].Add(inDay.Date.Date);
                        }

                        // Determine Day Changes
                        DO_CalendarActivityDay dbDay = inDay.ID > 0 ? existingDays.Where(a => a.Id == inDay.ID).FirstOrDefault() : null;
                        // An existing day is matched by ID among existingDays, which holds only
                        // days of this activity.
                        if (inDay.ID > 0)
                        {
                            var dirty = false;
                            // Days have no name or code, so the date text serves as both in the
                            // change set.
                            var changeSet = new TypedLogChangeSet<CalendarActivityDay>(inDay.ID, inDay.Date.ToString(), inDay.Date.ToString(), inDay, ImportExport.FileType.DOF, dofId, schoolId);
                            dirty = changeSet.LoggedChange(dbDay, inDay, "Date") || dirty;
                            dirty = changeSet.LoggedChange(dbDay, inDay, "TimetableDayCode") || dirty;
                            dirty = changeSet.LoggedChange(dbDay, inDay, "AddTeachers") || dirty;
                            dirty = changeSet.LoggedChange(dbDay, inDay, "AddRooms") || dirty;
                            dirty = changeSet.LoggedChange(dbDay, inDay, "StartTime") || dirty;
                            dirty = changeSet.LoggedChange(dbDay, inDay, "EndTime") || dirty;
                            dirty = changeSet.LoggedChange(dbDay, inDay, "Order") || dirty;
                            if (dirty)
                            {
                                dbDay.EditedOn = DatesAndTimes.Now;
                                dbDay.EditedBy = requestorId;
                                await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.CalendarActivityDay, changeSet, requestorId, db);
                            }
                        }
                        else
                        {
                            // Add Day
                            dbDay = inDay.CalendarActivityDayData;
                            dbDay.CreatedOn = DatesAndTimes.Now;
                            dbDay.CreatedBy = requestorId;
                            dbDay.EditedOn = DatesAndTimes.Now;
                            dbDay.EditedBy = requestorId;
                            // Linked through the navigation property rather than an ID. This lets
                            // the save fill in CalendarActivityID even when dbAct is itself new
                            // and has no key yet.
                            dbDay.CalendarActivity = dbAct;
                            db.DO_CalendarActivityDays.Add(dbDay);
                            // As with the activity, the add log is written before the day has a
                            // key.
                            await Log.AddLog(Log.Operation.Add, Log.DataType.CalendarActivityDay, ImportExport.FileType.DOF, dofId, 0, null, inDay.Date.ToString(), inDay.Date.ToString(), "Date", inDay.Date.ToString(), inDay.Date.ToString(), requestorId, db);

                        }
                        // For an edited day this also records dbDay's date. It covers the stored
                        // date when it differs from the incoming one, so both the old and new
                        // dates are tracked.
                        if (!calendarIds[dbAct.CalendarID].Contains(dbDay.Date.Date))
                        {
                            calendarIds[dbAct.CalendarID].Add(dbDay.Date.Date);
                        }

                        #region Save Timeframes
                        // Same null rule as Days: a null Timeframes collection leaves this day's
                        // stored timeframes alone and deletes none.
                        if (inDay.Timeframes != null)
                        {
                            foreach (var inTime in inDay.Timeframes)
                            {
                                // Determine Timeframe Changes
                                DO_CalendarActivityTimeframe dbTime = existingTime.Where(a => a.CalendarActivityDayID == inDay.ID && a.TimeframeOrderNo == inTime.TimeframeOrderNo).FirstOrDefault();
                                // Timeframes are matched on day ID plus TimeframeOrderNo, not on
                                // their own ID. A new day has ID 0, matches no stored row, and so
                                // has all its timeframes added.
                                if (dbTime != null)
                                {
                                    var dirty = false;
                                    // Unlike the other change sets, this one passes no school ID.
                                    var changeSet = new TypedLogChangeSet<CalendarActivityTimeframe>(inTime.ID, inTime.TimeframeOrderNo.ToString(), inTime.TimeframeOrderNo.ToString(), inTime, ImportExport.FileType.DOF, dofId, null);
                                    dirty = changeSet.LoggedChange(dbTime, inTime, "TimeframeOrderNo") || dirty;
                                    if (dirty)
                                    {
                                        dbTime.EditedOn = DatesAndTimes.Now;
                                        dbTime.EditedBy = requestorId;
                                        await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.CalendarActivityTimeframe, changeSet, requestorId, db);
                                    }
                                }
                                else
                                {
                                    // Add Period
                                    dbTime = inTime.CalendarActivityTimeframeData;
                                    dbTime.CreatedOn = DatesAndTimes.Now;
                                    dbTime.CreatedBy = requestorId;
                                    dbTime.EditedOn = DatesAndTimes.Now;
                                    dbTime.EditedBy = requestorId;
                                    // Linked to dbDay by navigation, so a timeframe under a new
                                    // day gets the day's generated key at save.
                                    dbTime.CalendarActivityDay = dbDay;
                                    db.DO_CalendarActivityTimeframes.Add(dbTime);
                                    await Log.AddLog(Log.Operation.Add, Log.DataType.CalendarActivityTimeframe, ImportExport.FileType.DOF, dofId, 0, null, inTime.TimeframeOrderNo.ToString(), inTime.TimeframeOrderNo.ToString(), "TimeframeOrderNo", inTime.TimeframeOrderNo.ToString(), inTime.TimeframeOrderNo.ToString(), requestorId, db);
                                }
                            }

                            // Remove deleted Periods
                            var removeTime = existingTime.Where(a => a.CalendarActivityDayID == inDay.ID && !inDay.Timeframes.Select(a => a.TimeframeOrderNo).ToArray().Contains(a.TimeframeOrderNo));
                            // Example: stored orders 1, 2 and 3 with incoming 2, 3 and 4 give
                            // edits for 2 and 3, an add for 4 and removal of 1. removeTime is a
                            // deferred query, but it filters the same in-memory array each time
                            // Any, the delete and ToArray evaluate it.
                            if (removeTime.Any())
                            {
                                // The helper receives this context, so the removal works on the
                                // same tracked entities that the later save writes.
                                await DeleteCalendarActivityTimeframesData(removeTime, calendar.Id, requestorId, db);
                                // The delete log is written after the delete call and describes
                                // each removed row by its TimeframeOrderNo.
                                await Log.MultiLog(Log.Operation.Delete, Log.DataType.CalendarActivityTimeframe, ImportExport.FileType.DOF, dofId, "Id", "{TimeframeOrderNo}", "TimeframeOrderNo", "TimeframeOrderNo", removeTime.ToArray(), requestorId, db);
                            }
                        }
                        #endregion

                        #region Save Teachers
                        if (inDay.Teachers != null)
                        {
                            foreach (var inTeach in inDay.Teachers)
                            {
                                // Determine Teacher Changes
                                DO_CalendarActivityTeacher dbTeach = existingTchr.Where(a => a.CalendarActivityDayID == inDay.ID && a.TeacherCode == inTeach.TeacherCode).FirstOrDefault();
                                // Teachers are matched by TeacherCode within the day. Example:
                                // stored A and B with incoming A and C give an edit check for A,
                                // an add for C and removal of B.
                                if (dbTeach != null)
                                {
                                    var dirty = false;
                                    var changeSet = new TypedLogChangeSet<CalendarActivityTeacher>(inTeach.ID, inTeach.TeacherName, inTeach.TeacherCode, inTeach, ImportExport.FileType.DOF, dofId, schoolId);
                                    dirty = changeSet.LoggedChange(dbTeach, inTeach, "TeacherName") || dirty;
                                    dirty = changeSet.LoggedChange(dbTeach, inTeach, "TeacherCode") || dirty;
                                    dirty = changeSet.LoggedChange(dbTeach, inTeach, "Order") || dirty;
                                    if (dirty)
                                    {
                                        dbTeach.EditedOn = DatesAndTimes.Now;
                                        dbTeach.EditedBy = requestorId;
                                        await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.CalendarActivityTeacher, changeSet, requestorId, db);
                                    }
                                }
                                else
                                {
                                    // Add Teacher
                                    dbTeach = inTeach.CalendarActivityTeacherData;
                                    dbTeach.CreatedOn = DatesAndTimes.Now;
                                    dbTeach.CreatedBy = requestorId;
                                    dbTeach.EditedOn = DatesAndTimes.Now;
                                    dbTeach.EditedBy = requestorId;
                                    // Linked to dbDay by navigation, the same way as timeframes.
                                    dbTeach.CalendarActivityDay = dbDay;
                                    db.DO_CalendarActivityTeachers.Add(dbTeach);
                                    await Log.AddLog(Log.Operation.Add, Log.DataType.CalendarActivityTeacher, ImportExport.FileType.DOF, dofId, 0, null, inTeach.TeacherName, inTeach.TeacherCode, "TeacherCode", inTeach.TeacherCode, inTeach.TeacherCode, requestorId, db);
                                }
                            }

                            // Remove deleted Teachers
                            var removeTchr = existingTchr.Where(a => a.CalendarActivityDayID == inDay.ID && !inDay.Teachers.Select(a => a.TeacherCode).ToArray().Contains(a.TeacherCode));
                            // Only runs when Teachers is non-null. An empty list removes every
                            // stored teacher of this day.
                            if (removeTchr.Any())
                            {
                                await DeleteCalendarActivityTeachersData(removeTchr, requestorId, db);
                                await Log.MultiLog(Log.Operation.Delete, Log.DataType.CalendarActivityTeacher, ImportExport.FileType.DOF, dofId, "Id", "{TeacherCode}", "TeacherCode", "TeacherCode", removeTchr.ToArray(), requestorId, db);
                            }
                        }
                        #endregion

                        #region Save Rooms
                        if (inDay.Rooms != null)
                        {
                            foreach (var inRoom in inDay.Rooms)
                            {
                                // Determine Room Changes
                                DO_CalendarActivityRoom dbRoom = existingRoom.Where(a => a.CalendarActivityDayID == inDay.ID && a.RoomCode == inRoom.RoomCode).FirstOrDefault();
                                // Rooms are matched by RoomCode within the day, following the same
                                // add, edit and remove pattern as teachers.
                                if (dbRoom != null)
                                {
                                    var dirty = false;
                                    var changeSet = new TypedLogChangeSet<CalendarActivityRoom>(inRoom.ID, inRoom.RoomName, inRoom.RoomCode, inRoom, ImportExport.FileType.DOF, dofId, schoolId);
                                    dirty = changeSet.LoggedChange(dbRoom, inRoom, "RoomName") || dirty;
                                    dirty = changeSet.LoggedChange(dbRoom, inRoom, "RoomCode") || dirty;
                                    dirty = changeSet.LoggedChange(dbRoom, inRoom, "Order") || dirty;
                                    if (dirty)
                                    {
                                        dbRoom.EditedOn = DatesAndTimes.Now;
                                        dbRoom.EditedBy = requestorId;
                                        await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.CalendarActivityRoom, changeSet, requestorId, db);
                                    }
                                }
                                else
                                {
                                    // Add Room
                                    dbRoom = inRoom.CalendarActivityRoomData;
                                    dbRoom.CreatedOn = DatesAndTimes.Now;
                                    dbRoom.CreatedBy = requestorId;
                                    dbRoom.EditedOn = DatesAndTimes.Now;
                                    dbRoom.EditedBy = requestorId;
                                    // Linked to dbDay by navigation, so new rooms on a new day get
                                    // its key at save.
                                    dbRoom.CalendarActivityDay = dbDay;
                                    db.DO_CalendarActivityRooms.Add(dbRoom);
                                    await Log.AddLog(Log.Operation.Add, Log.DataType.CalendarActivityRoom, ImportExport.FileType.DOF, dofId, 0, null, inRoom.RoomName, inRoom.RoomCode, "RoomCode", inRoom.RoomCode, inRoom.RoomCode, requestorId, db);
                                }
                            }

                            // Remove deleted Rooms
                            var removeRoom = existingRoom.Where(a => a.CalendarActivityDayID == inDay.ID && !inDay.Rooms.Select(a => a.RoomCode).ToArray().Contains(a.RoomCode));
                            // Stored rooms of this day whose RoomCode is absent from the incoming
                            // list are removed through the helper on this context.
                            if (removeRoom.Any())
                            {
                                await DeleteCalendarActivityRoomsData(removeRoom, calendar.Id, requestorId, db);
                                await Log.MultiLog(Log.Operation.Delete, Log.DataType.CalendarActivityDay, ImportExport.FileType.DOF, dofId, "Id", "{RoomName}", "RoomCode", "RoomCode", removeRoom.ToArray(), requestorId, db);
                            }
                        }
                        #endregion

                        #region Save ReminderNotes
                        // A null ReminderMessage leaves any stored reminder for this day
                        // unchanged.
                        if (inDay.ReminderMessage != null)
                        {
                            // Only finds reminders of a stored day of this activity, because of
                            // the dayIds check. A new day has ID 0, so dbReminder is null and only
                            // the add path can apply.
                            var dbReminder = db.DO_ReminderMessages.Where(a => inDay.ID == a.CalendarActivityDayID && a.CalendarActivityDayID.HasValue && dayIds.Contains(a.CalendarActivityDayID.Value)).FirstOrDefault();

                            // A stored reminder with empty content is deleted. The delete goes
                            // through ReminderNoteData and is not given this context.
                            if (dbReminder != null && inDay.ReminderMessage.Content != null && inDay.ReminderMessage.Content.Length == 0)
                            {
                                await ReminderNoteData.DeleteReminderMessage(dbReminder.Id, requestorId);
                            }
                            else if (dbReminder != null && inDay.ReminderMessage.Content != null && inDay.ReminderMessage.Content.Length > 0)
                            {
                                var dirty = false;
                                // Log context for this change set comes from the reminder's own
                                // calendar, not from the activity's calendar.
                                var changeSet = new TypedLogChangeSet<ReminderMessage>(dbReminder.Id, dbReminder.Id.ToString(), dbReminder.Id.ToString(), inDay.ReminderMessage, ImportExport.FileType.DOF, dbReminder.Calendar.DOFID, dbReminder.Calendar.SchoolID);
                                // Reassigns schoolId for the rest of the call. Change sets built
                                // afterwards for later days, teachers, rooms and roll classes use
                                // this reminder's SchoolID.
                                schoolId = dbReminder.SchoolID;
                                dirty = changeSet.LoggedChange(dbReminder, inDay.ReminderMessage, "Content") || dirty;
                                dirty = changeSet.LoggedChange(dbReminder, inDay.ReminderMessage, "Date") || dirty;
                                dirty = changeSet.LoggedChange(dbReminder, inDay.ReminderMessage, "Order") || dirty;
                                if (dirty)
                                {
                                    dbReminder.EditedOn = DatesAndTimes.Now;
                                    dbReminder.EditedBy = requestorId;
                                    await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.ReminderMessage, changeSet, requestorId, db);
                                }
                            }
                            else
                            {
                                // Add
                                if (inDay.ReminderMessage.Content != null && inDay.ReminderMessage.Content.Length > 0)
                                {
                                    // Reached when there is no stored reminder, or when content is
                                    // null. Nothing is added when content is null or empty, so a
                                    // null content with a stored reminder changes nothing.
                                    dbReminder = inDay.ReminderMessage.ReminderMessageData;
                                    dbReminder.CreatedOn = DatesAndTimes.Now;
                                    dbReminder.CreatedBy = requestorId;
                                    dbReminder.EditedOn = DatesAndTimes.Now;
                                    dbReminder.EditedBy = requestorId;
                                    // Stores the date part only, matching how day dates are
                                    // normalised at 104.
                                    dbReminder.Date = dbReminder.Date.Date;
                                    // Linked to dbDay by navigation, so a reminder on a new day
                                    // gets the day's key at save.
                                    dbReminder.CalendarActivityDay = dbDay;
                                    db.DO_ReminderMessages.Add(dbReminder);
                                    await Log.AddLog(Log.Operation.Add, Log.DataType.ReminderMessage, ImportExport.FileType.DOF, dofId, inDay.ReminderMessage.ID, inDay.ReminderMessage.Content, "", "Content", null, inDay.ReminderMessage.Content, requestorId);
                                }
                            }
                        }
                        #endregion
                    }

                    // Remove Days
                    var removeDays = existingDays.Where(a => a.CalendarActivityID == activity.ID && !activity.Days.Select(a => a.ID).ToArray().Contains(a.Id));
                    // Removes stored days whose ID is absent from the incoming Days. Incoming new
                    // days have ID 0, which never equals a stored day's ID.
                    if (removeDays.Any())
                    {
                        foreach (var item in removeDays)
                        {
                            // Dates of removed days are added before the delete runs, so the
                            // touched-date list also covers days that disappear.
                            if (!calendarIds[dbAct.CalendarID].Contains(item.Date.Date))
                            {
                                calendarIds[dbAct.CalendarID].Add(item.Date.Date);
                            }
                        }
                        // The delete helper works on this context and also receives the calendar's
                        // ID.
                        await DeleteCalendarActivityDaysData(removeDays, calendar.Id, requestorId, db);
                        await Log.MultiLog(Log.Operation.Delete, Log.DataType.CalendarActivityDay, ImportExport.FileType.DOF, dofId, "Id", "{Date}", "Date", "Date", removeDays.ToArray(), requestorId, db);
                    }
                }
                #endregion

                #region Save RollClasses
                // Roll classes belong to the activity rather than to a day and are handled after
                // all days. A null collection leaves the stored roll classes alone.
                if (activity.RollClasses != null)
                {
                    foreach (var inRoll in activity.RollClasses)
                    {
                        // Determine Roll Class Changes
                        DO_CalendarActivityRollClass dbRoll = existingRoll.Where(a => a.CalendarActivityID == activity.ID && a.RollClassCode == inRoll.RollClassCode).FirstOrDefault();
                        // Roll classes are matched by RollClassCode among the activity's stored
                        // roll classes. A new activity has none, so all are added.
                        if (dbRoll != null)
                        {
                            var dirty = false;
                            var changeSet = new TypedLogChangeSet<CalendarActivityRollClass>(inRoll.ID, inRoll.RollClassCode, inRoll.RollClassCode, inRoll, ImportExport.FileType.DOF, dofId, schoolId);
                            dirty = changeSet.LoggedChange(dbRoll, inRoll, "RollClassCode") || dirty;
                            dirty = changeSet.LoggedChange(dbRoll, inRoll, "Order") || dirty;
                            if (dirty)
                            {
                                dbRoll.EditedOn = DatesAndTimes.Now;
                                dbRoll.EditedBy = requestorId;
                                await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.CalendarActivityRoom, changeSet, requestorId, db);
                            }
                        }
                        else
                        {
                            // Add Roll Class
                            dbRoll = inRoll.CalendarActivityRollClassData;
                            dbRoll.CreatedOn = DatesAndTimes.Now;
                            dbRoll.CreatedBy = requestorId;
                            dbRoll.EditedOn = DatesAndTimes.Now;
                            dbRoll.EditedBy = requestorId;
                            // Linked to dbAct by navigation, so a new activity's generated key
                            // reaches the roll class at save.
                            dbRoll.CalendarActivity = dbAct;
                            db.DO_CalendarActivityRollClasses.Add(dbRoll);
                            await Log.AddLog(Log.Operation.Add, Log.DataType.CalendarActivityRoom, ImportExport.FileType.DOF, dofId, 0, null, inRoll.RollClassCode, inRoll.RollClassCode, "RollClassCode", inRoll.RollClassCode, inRoll.RollClassCode, requestorId, db);
                        }
                    }

                    // Remove deleted RollClasses
                    var removeRoll = existingRoll.Where(a => a.CalendarActivityID == activity.ID && !activity.RollClasses.Select(a => a.RollClassCode).ToArray().Contains(a.RollClassCode));
                    // Stored roll classes whose code is absent from a non-null incoming list are
                    // removed.
                    if (removeRoll.Any())
                    {
                        // Removed directly from this context with RemoveRange instead of through a
                        // delete helper as the day-level children are.
                        db.DO_CalendarActivityRollClasses.RemoveRange(removeRoll);
                        await Log.MultiLog(Log.Operation.Delete, Log.DataType.CalendarActivityRollClass, ImportExport.FileType.DOF, dofId, "Id", "{RollClassCode}", "RollClassCode", "RollClassCode", removeRoll.ToArray(), requestorId, db);
                    }
                }
                #endregion

                // Save Updates
                await db.SaveChangesAsync();
                // Read after the save, when a newly added activity has its database-generated key.
                activityId = dbAct.Id;
                // If the activity is new fix IDs in the activity
                if (activity.ID == 0)
                {
                    // Passed to the order cleanup at 441 to tell it the activity was added in this
                    // call.
                    isNew = true;
                    // RefreshIDs is called on the incoming activity only when it was new, and
                    // after the save, so generated keys exist by then.
                    activity.RefreshIDs();
                    // Picks one more than the highest Order among activities of the same calendar
                    // and type, or 1 if there are none. Example: stored orders 1, 2 and 5 give 6.
                    // The query runs after the save, so the new row is among those compared. The
                    // value is set only on the returned object, after the save.
                    activity.Order = (db.DO_CalendarActivities.Where(a => a.CalendarID == activity.CalendarID && a.ActivityType == activity.ActivityType).OrderByDescending(a => a.Order).Take(1).FirstOrDefault()?.Order ?? 0) + 1;
                }

                #region Fix ID's on Children & Parent
                // A null Days collection is tolerated here, but each day's Timeframes, Teachers
                // and Rooms are iterated directly.
                foreach (var day in activity.Days ?? Enumerable.Empty<CalendarActivityDay>())
                {
                    // Only items with ID 0 are refreshed. Every item, new or existing, then has
                    // its parent ID reassigned.
                    if (day.ID == 0) day.RefreshIDs();
                    // Uses activity.ID as it stands after 394, while roll classes at 435 use
                    // activityId read from the saved entity.
                    day.CalendarActivityID = activity.ID;
                    foreach (var timeframe in day.Timeframes)
                    {
                        if (timeframe.ID == 0) timeframe.RefreshIDs();
                        timeframe.CalendarActivityDayID = day.ID;
                    }

                    foreach (var teacher in day.Teachers)
                    {
                        if (teacher.ID == 0) teacher.RefreshIDs();
                        teacher.CalendarActivityDayID = day.ID;
                    }

                    foreach (var room in day.Rooms)
                    {
                        if (room.ID == 0) room.RefreshIDs();
                        room.CalendarActivityDayID = day.ID;
                    }

                    // A reminder with null or empty content gets no ID or parent fix-up. A new one
                    // with content is refreshed and linked, and an existing one is only relinked.
                    if (day.ReminderMessage != null && day.ReminderMessage.Content != null && day.ReminderMessage.Content.Length > 0 && day.ReminderMessage.ID == 0)
                    {
                        day.ReminderMessage.RefreshIDs();
                        day.ReminderMessage.CalendarActivityDayID = day.ID;
                    }
                    else if (day.ReminderMessage != null && day.ReminderMessage.Content != null && day.ReminderMessage.Content.Length > 0 && day.ReminderMessage.ID > 0)
                    {
                        day.ReminderMessage.CalendarActivityDayID = day.ID;
                    }
                }

                foreach (var rollClass in activity.RollClasses ?? Enumerable.Empty<CalendarActivityRollClass>())
                {
                    // As with the day children, only roll classes with ID 0 are refreshed.
                    if (rollClass.ID == 0) rollClass.RefreshIDs();
                    rollClass.CalendarActivityID = activityId;
                }
                #endregion
            }
            // The cleanup input maps the activity type to the single calendar of this activity. It
            // runs after the using block, so the context above is already disposed by then.
            var calIds = new Dictionary<int, int[]>();
            calIds.Add(activity.ActivityType, new[] { activity.CalendarID });
            // isNew is true only when the activity came in with ID 0.
            await CleanupCalendarActivityOrders(calIds, requestorId, isNew);

            // Returns the caller's own object, now carrying the refreshed IDs, parent links and,
            // for a new activity, the computed Order.
            return activity;
        }
        #endregion
    }
}
