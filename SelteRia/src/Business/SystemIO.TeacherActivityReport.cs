/*
 * Produces report rows for calendar activities of type 0 on one date. Teacher names and room codes
 * are first grouped per activity day. The main query then left-joins each activity day with those
 * groups, its timeframe codes, roll classes, and absence and cancel reasons, and inner-joins the
 * activity's total day count. The result is a deferred query over the supplied collections,
 * ordered by activity Order, with one anonymous row per matching activity day.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SelteRia.Model.Daily;
using SelteRia.Model.TDArchive;

namespace SelteRia.Business;

public partial class SystemIO
{
    /// <summary>
    /// Nothing is read until the caller enumerates the result, so the collections passed in must
    /// stay unchanged until then.
    /// </summary>
    public static IEnumerable GetTodayTeacherActivitiesDetails(
  DateTime date,
  string dayCode,
  IEnumerable<TimeframeArchive> timeframes,
  BaseArchiveData baseData,
  CalendarActivityBundle calActData,
  BaseTeacherDOData teacherData,
  BaseRoomDOData roomDOFData,
  IEnumerable<TeacherDetail> teacherList,
  IEnumerable<EmergencyTeacher> emTeachList,
  BaseReasonData reasonData
  )
    {
        // Teachers whose code is not in the teacher list are filtered out, so the left join acts
        // as an inner join, and a day with no known teacher has no entry here.
        var CalendarActivityTeacherDetails = from a in calActData.CalendarActivityTeachers
                                             join b in teacherList on a.TeacherCode equals b.Code into groups
                                             from c in groups.DefaultIfEmpty()
                                             where c != null
                                             group new { Teacher = c != null ? c.LastName + " " + c.FirstName : "" } by a.CalendarActivityDayID into d
                                             select new
                                             {
                                                 // Each name is LastName, a space, then FirstName,
                                                 // and repeats within one day are removed.
                                                 CalendarActivityDayID = d.Key,
                                                 Teachers = d.Select(x => x.Teacher).Distinct()
                                             };
        // Rooms whose code is not in the base rooms are dropped; each day keeps the codes of its
        // matched rooms.
        var CalendarActivityRoomDetails = from a in calActData.CalendarActivityRooms
                                          join b in baseData.Rooms on a.RoomCode equals b.Code into groups
                                          from c in groups.DefaultIfEmpty()
                                          where c != null
                                          group new { Room = c.Code } by a.CalendarActivityDayID into d
                                          select new
                                          {
                                              CalendarActivityDayID = d.Key,
                                              Room = d.Select(x => x.Room)
                                          };

        int row = 1;
        // The query is deferred: row numbers are assigned as rows are enumerated after filtering
        // and ordering, so each enumeration continues counting from where the last one stopped
        // instead of restarting at 1.
        return from a in calActData.CalendarActivities
               join b in calActData.CalendarActivityDays on a.ID equals b.CalendarActivityID
               join c in CalendarActivityTeacherDetails on b.ID equals c.CalendarActivityDayID into teacherGroup
               from c in teacherGroup.DefaultIfEmpty()
               join d in CalendarActivityRoomDetails on b.ID equals d.CalendarActivityDayID into roomGroup
               from d in roomGroup.DefaultIfEmpty()
               join e in (from t in calActData.CalendarActivityTimeframes
                          join tf in timeframes on t.TimeframeOrderNo equals tf.Order
                          orderby tf.Order
                          group tf.Code() by t.CalendarActivityDayID into tg
                          select new
                          {
                              // Timeframe codes are collected in Order and replaced by the single
                              // entry All when their count equals the number of timeframes whose
                              // day has dayCode. For example, with six such timeframes, an
                              // activity day covering six gives All, while one covering Order 2
                              // and 3 gives those two codes in that order. Only the counts are
                              // compared.
                              CalendarActivityDayID = tg.Key,
                              Timeframes = timeframes.Where(x => x.Day.Code == dayCode).Count() == tg.ToArray().Count() ? new[] { "All" } : tg.ToArray()
                          }) on b.ID equals e.CalendarActivityDayID into timeframeGroup
               from e in timeframeGroup.DefaultIfEmpty()
               join f in calActData.CalendarActivityRollClasses.GroupBy(x => x.CalendarActivityID, x => x.RollClassCode).Select(x => new { CalendarActivityID = x.Key, RollClass = x.ToArray() }) on a.ID equals f.CalendarActivityID into rollClassGroup
               from f in rollClassGroup.DefaultIfEmpty()
               join g in reasonData.AbsenceReasons on a.TeacherAbsenceReasonID equals g.ID into absenceGroup
               from g in absenceGroup.DefaultIfEmpty()
               join h in reasonData.CancelReasons on a.LessonCancellationReasonID equals h.ID into cancelGroup
               from h in cancelGroup.DefaultIfEmpty()
               join i in calActData.CalendarActivityDays.GroupBy(x => x.CalendarActivityID).Select(x => new { CalendarActivityID = x.Key, DayCount = x.Count() }) on a.ID equals i.CalendarActivityID
               where a.ActivityType == 0 && b.Date.Date == date.Date
               orderby a.Order
               select new
               {
                   // CancelCode takes the code of the teacher absence reason and is empty when
                   // none matches. CancelReason reads Multiple Days when the activity has more
                   // than one day in total, across all dates, and Single Day otherwise. Timeframes
                   // are joined with a comma and a space, teachers with a bare comma, and a
                   // missing CalendarActivityKey is sent as Guid.Empty.
                   Row = row++,
                   CalendarActivityName = a.Name,
                   CalendarActivityTypeCode = a.Code,
                   ClassDateCode = dayCode,
                   Timeframe = string.Join(", ", e?.Timeframes ?? []),
                   Teacher = string.Join(",", c?.Teachers ?? []),
                   CancelCode = g?.Code ?? "",
                   CancelReason = i.DayCount > 1 ? "Multiple Days" : "Single Day",
                   CalendarActivityKey = AddCurlyBraces(a.CalendarActivityData.CalendarActivityKey ?? Guid.Empty)
               };
    }
}
