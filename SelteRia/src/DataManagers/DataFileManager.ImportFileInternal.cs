/*
 * Turns one calendar's activity data into scheduling rows inside a single database context. It
 * first rebuilds the calendar days and stops if none exist. It then loads each activity day with
 * its timeframes and links, along with the rooms, teachers, archive timeframes, lesson digests,
 * existing cancellations, absence reasons and emergency availabilities for the activity dates. One
 * pass over the activity days adds placeholder rooms and teachers, collects cancellations to add
 * and delete, updates or inserts emergency availabilities, and gathers teacher absences and room
 * availabilities. Those lists are then written in four stages, each with a status update before it
 * and a save after it.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using SelteRia.Business.DailyOrganiser;
using SelteRia.DataManagers;
using SelteRia.DBData;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.FileIO.ReaderWriters;
using ZenvaFen;
namespace SelteRia.DataManagers
{
    public abstract partial class DataFileManager<T, U> : TypedFileManager<T>
        where T : Model.DataFile
        where U : DataFileReaderWriter
    {
        /// <summary>
        /// Expects calendarId to name an existing calendar, since FirstAsync throws if no calendar
        /// row has that Id. SetFileStatusInternal reports progress once per activity day and once
        /// before each of the four write stages.
        /// </summary>
        protected async Task ImportFileInternal(int calendarId)
        {
            // Awaited before the context opens. The check just below then needs at least one
            // DO_CalendarDays row for this calendar, because the archive timeframe and lesson
            // digest queries join through those day rows.
            await SelteRia.Business.DailyOrganiser.CalendarDaysData.SetDOCalendarDays(calendarId);
            // The context has tracking turned off, so queries return detached entities unless they
            // call AsTracking. Only rows loaded with AsTracking, or passed to Add, are written by
            // SaveChangesAsync.
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary, loggedIn: false, withTracking: false))
            {
                // Gives each command up to 1200 seconds, which covers the loads and the writes for
                // a whole calendar.
                db.Database.SetCommandTimeout(1200);
                // Any() runs as an existence query on the server, so no day rows are fetched here.
                if (!db.DO_CalendarDays.Any(a => a.CalendarID == calendarId))
                    throw new Exception("Calendar days not built correctly for import");

                // This holds the whole calendar row; its Id and DOFID are passed
                // to the cancellation calls after the loop.
                var calendar = await db.DO_Calendars.FirstAsync(a => a.Id == calendarId);

                // This is an inner join, so an activity with no activity-day rows is dropped. Each
                // element is one activity day, and an activity that spans three days appears three
                // times with the same Activity. The navigation collections are turned into arrays
                // inside the same query.
                var activityData = await (from a in db.DO_CalendarActivities
                                          join b in db.DO_CalendarActivityDays on a.Id equals b.CalendarActivityID
                                          where a.CalendarID == calendarId
                                          select new
                                          {
                                              Activity = a,
                                              ActivityDay = b,
                                              Timeframes = b.DO_CalendarActivityTimeframes.ToArray(),
                                              RollClasses = a.DO_CalendarActivityRollClasses.Select(a => a.RollClassCode).ToArray(),
                                              Links = b.DO_CalendarActivityTeacherRoomLinks.ToArray()
                                          }).ToArrayAsync();
                    // The list lets IndexOf number the days in the progress message. IndexOf scans
                    // from the start on every call, so the search is linear for each day.
                    var calDays = activityData.ToList();

                // An activity id repeats once for each day of a multi-day activity. Contains in
                // the roll-class query still matches each row only once.
                var activityIds = calDays.Select(a => a.Activity.Id).ToArray();
                // Activity-day ids, used to narrow the timeframe, teacher and room queries to the
                // loaded days.
                var activityDayIds = calDays.Select(a => a.ActivityDay.Id).ToArray();

                var rolls = await db.DO_CalendarActivityRollClasses.Where(a => activityIds.Contains(a.CalendarActivityID)).ToListAsync();

                // Every timeframe of the loaded activity days. Later filters pick one day by
                // CalendarActivityDayID and match periods by TimeframeOrderNo.
                var existingTime = await db.DO_CalendarActivityTimeframes.Where(a => activityDayIds.Contains(a.CalendarActivityDayID)).ToListAsync();

                // Teachers and rooms are kept as lists because the loop appends new placeholder
                // rows to them. Later lookups by Additional and Order can then find placeholders
                // that are not yet saved.
                var teachers = await db.DO_CalendarActivityTeachers.Where(a => activityDayIds.Contains(a.CalendarActivityDayID)).ToListAsync();

                // Loaded without tracking. The existing rows are only read, while new placeholders
                // are tracked through Add.
                var rooms = await db.DO_CalendarActivityRooms.Where(a => activityDayIds.Contains(a.CalendarActivityDayID)).ToListAsync();

                // Each pair holds an emergency teacher row and its navigated Teacher. The loop
                // skips a pair whose Value is null.
                var emergencyTeachers = await (from a in db.DO_EmergencyTeachers
                                     where a.CalendarID == calendarId
                                     select new KeyValuePair<DO_EmergencyTeacher, DBData.Primary.Model.Teacher>(a, a.Teacher)).ToArrayAsync();

                // Date.Date drops the time, so activity days on the same calendar date collapse to
                // one entry.
                var allActivityDates = calDays.Select(a => a.ActivityDay.Date.Date).Distinct().ToArray();

                // One row per archive timeframe on each calendar day that has activities. The loop
                // uses Order to list a day's periods, and all five fields to match one timeframe.
                var parentIds = await (from a in db.DO_CalendarDays
                                       join b in db.Archive_Timeframes on a.Archive_TDID equals b.Archive_TDID
                                       where a.CalendarID == calendarId && allActivityDates.Contains(a.Date.Date)
                                       select new
                                       {
                                           Date = (DateTime)a.Date.Date,
                                           b.PeriodId,
                                           b.YardDutySessionId,
                                           b.Order,
                                           b.Load
                                       }).ToArrayAsync();

                // The composite join matches both Archive_TDID and DayCode. Archive_TDID is cast
                // to int? so the two anonymous types have the same member types. Only digests with
                // a group row or a yard duty code are kept, sorted by ClassOrder so cancellations
                // are built in that order.
                var lessonDigests = await (from a in db.DO_CalendarDays
                                       join b in db.Archive_LessonDigests on new { Archive_TDID = (int?)a.Archive_TDID, a.DayCode } equals new { b.Archive_TDID, b.DayCode }
                                       where a.CalendarID == calendarId && allActivityDates.Contains(a.Date.Date)
                                            && (b.GroupRowID != null || b.YardDutyCode != null)
                                       orderby b.ClassOrder
                                       select new
                                       {
                                           // Date keeps its time part here, unlike the parentIds
                                           // rows. Loop comparisons apply .Date, and the
                                           // composites join pairs digests that share this same
                                           // value.
                                           Date = a.Date,
                                           Digest = b
                                       }).ToArrayAsync();

                // Tracked because the loop rewrites CalendarActivityTimeframeID on these rows, and
                // the next SaveChangesAsync must write that change. The deletion list is also
                // taken from these rows.
                var cancellations1 = await db.DO_LessonCancellations.AsTracking().Where(a =>
                                        a.CalendarID == calendarId
                                        && allActivityDates.Contains(a.Date.Date)

                ).ToArrayAsync();

                var cancellations2 = await db.DO_YardDutyCancellations.Where(a =>
                        a.CalendarID == calendarId
                        && allActivityDates.Contains(a.Date.Date)
                ).ToArrayAsync();

                // Distinct keeps one id per reason across all activity days, so the query below
                // fetches each reason once.
                var absenceReasonIds = calDays.Select(a => a.Activity.TeacherAbsenceReasonID).Distinct().ToArray();

                var absenceReasons = await db.DO_TeacherAbsenceReasons.Where(a => absenceReasonIds.Contains(a.Id)).ToArrayAsync();

                // Tracked so that changes made in the loop to an existing row's teacher, timeframe
                // and IsAvailable are saved.
                var availabilities = await db.DO_EmergencyTeacherAvailabilities.AsTracking().Where(a => a.CalendarID == calendarId && allActivityDates.Contains(a.Date.Date)).ToArrayAsync();

                // Accumulators filled across all activity days and written in stages after the
                // loop. The deletions are tracked rows from cancellations1; the other lists hold
                // new rows.
                List<DO_LessonCancellation> cancellations = new List<DO_LessonCancellation>();
                List<DO_LessonCancellation> cancellationDeletions = new List<DO_LessonCancellation>();
                List<DO_TeacherAbsence> teacherAbsences = new List<DO_TeacherAbsence>();
                List<DO_RoomAvailability> roomAvailability = new List<DO_RoomAvailability>();

                // Placeholders are added at the top of each iteration so that the link step for
                // student activities, later in the same iteration, can find them by Order.
                foreach (var calDay in calDays)
                {
                    // For example, the third of ten elements reports day 3 of 10.
                    await SetFileStatusInternal(Model.Stateful.CurrentStatus.Processing, $"Processing activity data for day - {calDays.IndexOf(calDay) + 1} of {calDays.Count}");
                    // An AddRooms value of 3 creates codes Add Rm 1 to Add Rm 3 with Order 1 to 3.
                    // A value of zero or less skips the loop.
                    for (int x = 1; x <= calDay.ActivityDay.AddRooms; x++)
                    {
                        var newRoom = new DO_CalendarActivityRoom
                        {
                            CalendarActivityDayID = calDay.ActivityDay.Id,
                            Additional = true,
                            RoomCode = $"Add Rm {x}",
                            RoomName = $"Additional Room {x}",
                            Order = x,
                            CreatedBy = UserContext,
                            CreatedOn = DateTime.UtcNow,
                            EditedBy = UserContext,
                            EditedOn = DateTime.UtcNow
                        };
                        // Added to the local list for lookups later in this pass, and to the
                        // context so it is inserted on the next save.
                        rooms.Add(newRoom);
                        db.DO_CalendarActivityRooms.Add(newRoom);
                    }
                    // Follows the same pattern as rooms: an AddTeachers value of 2 gives Add Tchr
                    // 1 and Add Tchr 2 with Order 1 and 2, kept both locally and in the context.
                    for (int x = 1; x <= calDay.ActivityDay.AddTeachers; x++)
                    {
                        var newTeacher = new DO_CalendarActivityTeacher
                        {
                            CalendarActivityDayID = calDay.ActivityDay.Id,
                            TeacherCode = $"Add Tchr {x}",
                            TeacherName = $"Additional Teacher {x}",
                            Additional = true,
                            Order = x,
                            CreatedBy = UserContext,
                            CreatedOn = DateTime.UtcNow,
                            EditedBy = UserContext,
                            EditedOn = DateTime.UtcNow
                        };
                        teachers.Add(newTeacher);
                        db.DO_CalendarActivityTeachers.Add(newTeacher);
                    }

                    // Only student activities produce cancellations and placeholder links. Every
                    // type still goes on to the timeframe pass below.
                    if (calDay.Activity.ActivityType == (int)Base.Utils.CalendarActvityType.StudentActivity)
                    {
                        // The archive timeframe orders on this activity day's date, for example
                        // [1, 2, 3] for a day with three periods.
                        var periods = parentIds.Where(a => a.Date == calDay.ActivityDay.Date.Date).Select(a => a.Order).ToArray();

                        // Ids of this day's timeframes whose order is one of those periods. They
                        // are cast to int? to match the nullable CalendarActivityTimeframeID they
                        // are compared with.
                        var timeframeIds = existingTime.Where(a => a.CalendarActivityDayID == calDay.ActivityDay.Id && periods.Contains(a.TimeframeOrderNo)).Select(a => (int?)a.Id).ToArray();

                        // Stays empty when CancelLessons is not true or no branch below matches,
                        // and then no cancellations are added for this day.
                        Archive_LessonDigest[] cancelLessons = new Archive_LessonDigest[0];

                        // The branches are tested in order. The first keeps type 2 digests on the
                        // date, but only when the composite and MRCG flags are both false. The
                        // second pairs type 2 digests with type 6 digests at the same date and
                        // order, keeps the type 6 ones, and yields a type 6 digest once per type 2
                        // match. The third keeps type 6 digests on the date. If the composite and
                        // MRCG flags are both true, the second branch wins. If CancelLessons is
                        // true and both other flags are null, no branch matches.
                        if (calDay.Activity.CancelLessons == true && calDay.Activity.CancelComposites == false && calDay.Activity.CancelMRCGs == false)
                            cancelLessons = lessonDigests.Where(a => a.Date.Date == calDay.ActivityDay.Date.Date && a.Digest.TimeframeType == 2).Select(a => a.Digest).ToArray();
                        else if (calDay.Activity.CancelLessons == true && calDay.Activity.CancelComposites == true)
                            cancelLessons = (from a in lessonDigests.Where(a => a.Date.Date == calDay.ActivityDay.Date.Date && a.Digest.TimeframeType == 2)
                                             join b in lessonDigests on new { a.Date, a.Digest.TimeframeOrderNo } equals new { b.Date, b.Digest.TimeframeOrderNo }
                                             where b.Digest.TimeframeType == 6
                                             select b.Digest).ToArray();
                        else if (calDay.Activity.CancelLessons == true && calDay.Activity.CancelMRCGs == true)
                            cancelLessons = lessonDigests.Where(a => a.Date.Date == calDay.ActivityDay.Date.Date && a.Digest.TimeframeType == 6).Select(a => a.Digest).ToArray();

                        // Queues every existing cancellation that points at one of this day's
                        // matched timeframes. A cancellation with a null timeframe id never
                        // matches, because timeframeIds holds only real ids.
                        cancellationDeletions.AddRange(cancellations1.Where(a => timeframeIds.Contains(a.CalendarActivityTimeframeID)));

                        // Relinks each existing cancellation on this date to this day's timeframe
                        // with the same order. When several student activity days share a date,
                        // the last one processed that has a matching timeframe decides the link.
                        foreach (var existing in cancellations1.Where(a => a.Date.Date == calDay.ActivityDay.Date.Date))
                        {
                            // If this activity day has no timeframe with the cancellation's
                            // order, the cancellation keeps its current timeframe.
                            existing.CalendarActivityTimeframeID = existingTime.FirstOrDefault(a => a.CalendarActivityDayID == calDay.ActivityDay.Id && a.TimeframeOrderNo == existing.TimeframeOrderNo)?.Id ?? existing.CalendarActivityTimeframeID;
                        }

                        // The Where repeats the type test, so only type 2 and type 6 digests
                        // become cancellations. The key joins Date, DayCode, ClassCode and
                        // TimetableYear with bars, and string interpolation formats Date in the
                        // current culture. CalendarActivityTimeframeID is null when this day has
                        // no timeframe with the digest's order.
                        cancellations.AddRange(cancelLessons.Where(a => a.TimeframeType == 2 || a.TimeframeType == 6)
                            .Select(a => new DO_LessonCancellation
                            {
                                LessonCancellationKey = $"{a.Date}|{a.DayCode}|{a.ClassCode}|{a.TimetableYear}",
                                CalendarActivityTimeframeID = existingTime.FirstOrDefault(b => b.CalendarActivityDayID == calDay.ActivityDay.Id && b.TimeframeOrderNo == a.TimeframeOrderNo)?.Id,
                                CalendarID = calendarId,
                                ClassOrder = a.ClassOrder,
                                Date = a.Date,
                                DayCode = a.DayCode,
                                ClassCode = a.ClassCode,
                                ClassName = a.ClassName,
                                GroupRowID = "",
                                RoomCode = a.RoomCode,
                                RoomName = a.RoomName,
                                TeacherCode = a.TeacherCode,
                                TeacherName = a.TeacherName,
                                TimeframeOrderNo = a.TimeframeOrderNo,
                                TimetableYear = a.TimetableYear,
                                SchoolID = DataContainer.SchoolID,
                                YardDuty = false,
                                YardDutySessionID = "",
                                YardDutyCode = "",
                                YardDutyName = "",
                                Archive_TDID = calDay.ActivityDay.Archive_TDID
                            }));

                        // Pairs placeholder room n with placeholder teacher n, up to the smaller
                        // count. With 3 extra rooms and 2 extra teachers, pairs 1 and 2 are linked
                        // and room 3 stays unlinked.
                        var maxLoop = Math.Min(calDay.ActivityDay.AddRooms, calDay.ActivityDay.AddTeachers);
                        for (int index = 1; index <= maxLoop; index++)
                        {
                            // The lists cover every activity day loaded, so the match is limited
                            // to this day's placeholders.
                            var addRoom = rooms.FirstOrDefault(a => a.CalendarActivityDayID == calDay.ActivityDay.Id && a.Additional == true && a.Order == index);

                            var addTeacher = teachers.FirstOrDefault(a => a.CalendarActivityDayID == calDay.ActivityDay.Id && a.Additional == true && a.Order == index);
                            // calDay.Links holds only the links loaded from the database, so a
                            // pair is skipped when a link with the same codes was saved earlier.
                            if (addRoom != null && addTeacher != null
                            && !calDay.Links.Any(a => a.RoomCode == addRoom.RoomCode && a.TeacherCode == addTeacher.TeacherCode)
                            )
                            {
                                // The link refers to the room and teacher by code, so the new
                                // placeholders do not need a saved Id for this insert.
                                db.DO_CalendarActivityTeacherRoomLinks.Add(new DO_CalendarActivityTeacherRoomLink
                                {
                                    CalendarActivityDayID = calDay.ActivityDay.Id,
                                    RoomCode = addRoom.RoomCode,
                                    TeacherCode = addTeacher.TeacherCode,
                                    Order = index,
                                    CreatedBy = UserContext,
                                    CreatedOn = DateTime.UtcNow,
                                    EditedBy = UserContext,
                                    EditedOn = DateTime.UtcNow
                                });
                            }
                        }
                    }
                    // Looked up for every activity type but used only for absences. It is null
                    // when the activity has no reason or its id matched no row, which gives the
                    // absence a null TeacherAbsenceReasonID.
                    var absenseReason = absenceReasons.FirstOrDefault(a => a.Id == calDay.Activity.TeacherAbsenceReasonID);

                    // Only timeframes of types 1, 2 and 6 are processed. The list is limited to
                    // the current activity day, so each calDay visits only its own timeframes.
                    foreach (var timeframe in existingTime.Where(a => a.CalendarActivityDayID == calDay.ActivityDay.Id && (a.TimeframeType == 1 || a.TimeframeType == 2 || a.TimeframeType == 6)))
                    {
                        // Emergency teacher activities set availability for each timeframe. Every
                        // other type, student activities included, builds absences and room
                        // availabilities.
                        if (calDay.Activity.ActivityType == (int)Base.Utils.CalendarActvityType.EmergencyTeacherActivity)
                        {
                            // Only the activity-day teachers whose code equals ForTeacherCode.
                            foreach (var teacher in teachers.Where(a => a.CalendarActivityDayID == calDay.ActivityDay.Id && a.TeacherCode == calDay.Activity.ForTeacherCode))
                            {
                                // When no emergency teacher has this code, FirstOrDefault on an
                                // array of KeyValuePair returns a default pair whose Key and Value
                                // are null. Testing Value therefore covers that case as well.
                                var emTeach = emergencyTeachers.FirstOrDefault(a => a.Key.EmergencyTeacherCode == teacher.TeacherCode);
                                if (emTeach.Value != null)
                                {
                                    // Matches on emergency teacher, order, date and activity
                                    // teacher. Date is compared exactly against the day with its
                                    // time removed, so a stored value with a time part does not
                                    // match.
                                    var emAv = availabilities.FirstOrDefault(a => a.EmergencyTeacherID == emTeach.Key.Id && a.TimeframeOrderNo == timeframe.TimeframeOrderNo && a.Date == calDay.ActivityDay.Date.Date && a.CalendarActivityTeacherID == teacher.Id);

                                    if (emAv != null)
                                    {
                                        // Edits a tracked row, so the first SaveChangesAsync after
                                        // the loop writes the change.
                                        emAv.CalendarActivityTeacher = teacher;
                                        emAv.CalendarActivityTimeframe = timeframe;
                                        // A null Available becomes false, the same result
                                        // GetValueOrDefault gives for the new row below.
                                        emAv.IsAvailable = calDay.Activity.Available!=null? calDay.Activity.Available.Value:false;
                                    }
                                    else
                                        db.DO_EmergencyTeacherAvailabilities.Add(new DO_EmergencyTeacherAvailability()
                                        {
                                            IsAvailable = calDay.Activity.Available.GetValueOrDefault(),
                                            CalendarActivityTeacher = teacher,
                                            CalendarActivityTimeframe = timeframe,
                                            CalendarID = calendarId,
                                            Date = calDay.ActivityDay.Date.Date,
                                            TimeframeOrderNo = timeframe.TimeframeOrderNo,
                                            EmergencyTeacherID = emTeach.Key.Id,
                                            CreatedOn = ZenvaFen.DatesAndTimes.Now,
                                            CreatedBy = UserContext,
                                            EditedOn = ZenvaFen.DatesAndTimes.Now,
                                            EditedBy = UserContext
                                        });
                                }
                            }
                        }
                        else
                        {
                            // tfDetailsRecord is only null when no archive timeframe on this date
                            // matches all four fields; if it is null, no absence rows are built.
                            var tfDetailsRecord= parentIds.FirstOrDefault(a => a.Date == calDay.ActivityDay.Date.Date && a.PeriodId == timeframe.TimeframeID && a.YardDutySessionId == timeframe.YardDutySessionID && a.Order == timeframe.TimeframeOrderNo && a.Load == timeframe.TimeframeLoad);

                            // The real teachers on this day other than ForTeacherCode; a null
                            // Additional counts as a real teacher. This is a deferred query, so
                            // Any and Select each evaluate it again.
                            var absentTeachers = teachers.Where(a => a.CalendarActivityDayID == calDay.ActivityDay.Id && (a.Additional == null ||a.Additional==false) && a.TeacherCode != calDay.Activity.ForTeacherCode);
                            // Adds one absence per such teacher per timeframe, so two teachers
                            // over three matching timeframes give six rows. The key joins teacher
                            // Id, date, PeriodId and order with bars.
                            if (tfDetailsRecord != null && absentTeachers.Any())
                                teacherAbsences.AddRange(absentTeachers.Select(teacher => new DO_TeacherAbsence
                                {
                                    TeacherAbsenceKey = string.Concat(teacher.Id, "|", tfDetailsRecord.Date, "|", timeframe.PeriodId, "|", timeframe.TimeframeOrderNo),
                                    CalendarID = calendarId,
                                    Date = tfDetailsRecord.Date,
                                    TimeframeOrderNo = timeframe.TimeframeOrderNo,
                                    CalendarActivityTeacherID = teacher.Id,
                                    CalendarActivityTimeframeID = timeframe.Id,
                                    TeacherCode = teacher.TeacherCode,
                                    TeacherName = teacher.TeacherName,
                                    TeacherAbsenceReasonID = absenseReason?.Id
                                }));

                            // Every real room on this day, giving one row per room per type 1, 2
                            // or 6 timeframe. IsAvailable comes from Available, with null turned
                            // into false.
                            var unavailableRooms = rooms.Where(a => a.CalendarActivityDayID == calDay.ActivityDay.Id && (a.Additional==null || a.Additional==false));
                            if (unavailableRooms.Any())
                                roomAvailability.AddRange(unavailableRooms.Select(room => new DO_RoomAvailability
                                {
                                    RoomAvailabilityKey = string.Concat(room.Id, "|", calDay.ActivityDay.Date.Date, "|", timeframe.PeriodId, "|", timeframe.TimeframeOrderNo),
                                    CalendarActivityRoomID = room.Id,
                                    Date = calDay.ActivityDay.Date.Date,
                                    TimeframeOrderNo = timeframe.TimeframeOrderNo,
                                    CalendarActivityTimeframeID = timeframe.Id,
                                    RoomCode = room.RoomCode,
                                    RoomName = room.RoomName,
                                    IsAvailable = calDay.Activity.Available.GetValueOrDefault(),
                                    CalendarID = calendarId,
                                    CalendarDayID = calDay.ActivityDay.CalendarDayID
                                }));
                        }
                    }
                }

                // The stages run as deletions, additions, absences, then availabilities. Each ends
                // with SaveChangesAsync, which also writes any tracked edits and new rows still
                // waiting.
                await SetFileStatusInternal(Model.Stateful.CurrentStatus.Processing, $"Processing activity data - cancellation removals");
                // A null DOFID is passed as 0.
                if (cancellationDeletions.Any())
                    await LessonCancellationData.DeleteLessonCancellations(db, cancellationDeletions, calendar.Id, calendar.DOFID.GetValueOrDefault(), DataContainer.SchoolID, UserContext, loggedIn: true);
                // Runs even when there were no deletions. The placeholder rooms and teachers,
                // their links, the relinked cancellations and the emergency availability changes
                // are written here at the latest.
                await db.SaveChangesAsync();

                await SetFileStatusInternal(Model.Stateful.CurrentStatus.Processing, $"Processing activity data - cancellation additions");

                // These are the new rows built from the lesson digests, and some may have a null
                // CalendarActivityTimeframeID.
                if (cancellations.Any())
                    await LessonCancellationData.AddLessonCancellations(db, cancellations, calendar.Id, calendar.DOFID.GetValueOrDefault(), DataContainer.SchoolID, UserContext);
                await db.SaveChangesAsync();

                await SetFileStatusInternal(Model.Stateful.CurrentStatus.Processing, $"Processing activity data - absences");

                // One absence row per real teacher per matched timeframe, collected across all
                // non-emergency activity days.
                if (teacherAbsences.Any())
                    await TeacherAbsenceData.AddTeacherAbsences(db, teacherAbsences, UserContext, loggedIn: true);
                await db.SaveChangesAsync();

                await SetFileStatusInternal(Model.Stateful.CurrentStatus.Processing, $"Processing activity data - availabilities");

                // One availability row per real room per qualifying timeframe, collected across
                // all non-emergency activity days.
                if (roomAvailability.Any())
                    await RoomAvailabilityData.AddRoomAvailabilities(db, roomAvailability, UserContext, loggedIn: true);
                // The final save. The context is disposed when the using block ends.
                await db.SaveChangesAsync();
            }
        }
    }
}
