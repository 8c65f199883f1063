/*
 * Builds the numbered list of one day's calendar activities of type 1, with one row for each
 * distinct combination of activity, period, teacher and room. A single LINQ query takes each
 * activity through its days, teachers and timeframes. It attaches rooms through teacher-room
 * links, maps timeframe order numbers to periods, and swaps in teacher and room replacements where
 * their keys match. The rows are deduplicated and then numbered by a counter that the query
 * captures.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SelteRia.Model.Daily;
using SelteRia.Model.TDArchive;

namespace SelteRia.Business
{
    public partial class SystemIO
    {
        /// <summary>
        /// Each row is an anonymous object with No, Activity, PeriodNo, TeacherCode and RoomCode.
        /// The query is deferred, so nothing runs until the caller enumerates the result.
        /// </summary>
        static IEnumerable GetV8NActivities(DateTime date, IEnumerable<TimeframeArchive> timeframes, BaseArchiveData baseData, CalendarActivityBundle calActData, BaseTeacherDOData teacherData,  BaseRoomDOData roomDOFData)
        {
            // The outer select captures this counter and increments it once per row during
            // enumeration. It is never reset, so a second enumeration continues the numbering
            // instead of starting again at 1.
            int index = 1;
            // Days, teachers and timeframes are inner joins, so an activity day with no teacher or
            // no timeframe produces no rows. The date and ActivityType filter runs only after all
            // the joins.
            return (from query
                        in
                    (from ac in calActData.CalendarActivities
                     join ad in calActData.CalendarActivityDays on ac.ID equals ad.CalendarActivityID
                     join at in calActData.CalendarActivityTeachers on ad.ID equals at.CalendarActivityDayID
                     join atf in calActData.CalendarActivityTimeframes on ad.ID equals atf.CalendarActivityDayID
                     join ate in calActData.CalendarActivityTeacherRoomLinks on at.TeacherCode equals ate.TeacherCode
                     into ate2
                     from ate22 in ate2.DefaultIfEmpty()
                     join atr in calActData.CalendarActivityRooms on
                     new
                     {
                         // Teacher-room links are matched on teacher code alone. When a teacher
                         // has no link, an empty code is used so the room key can still be built.
                         a = ate22 == null ? "" : ate22.RoomCode,
                         AcDayID = ad.ID
                     }
                     equals new
                     {
                         a = atr.RoomCode,
                         AcDayID = atr.CalendarActivityDayID
                     } into atr2
                     from atr22 in atr2.DefaultIfEmpty()
                     join tf3 in timeframes on atf.TimeframeOrderNo equals tf3.Order
                     join p3 in baseData.Periods on tf3.PeriodId equals p3.ID
                     join trep in
                     (from taba in teacherData.TeacherAbsences
                      join rep in teacherData.TeacherReplacements on taba.ID equals rep.TeacherAbsenceID
                      select new
                             {
                                 taba.CalendarActivityTeacherID,
                                 taba.CalendarActivityTimeframeID,
                                 rep.ReplacementTeacherCode
                             }
                     )
                     on new
                     {
                        // The right-hand key fixes Additional to true, so a replacement applies
                        // only to teacher rows whose Additional flag is true. The int? casts make
                        // both anonymous key types match.
                        CalendarActivityTeacherID = (int?)at.ID,
                        CalendarActivityTimeframeID = (int?)atf.ID,
                        at.Additional
                     } equals new
                     {
                        trep.CalendarActivityTeacherID,
                        trep.CalendarActivityTimeframeID,
                        Additional = true
                     } into trep2
                     from trep3 in trep2.DefaultIfEmpty()
                     join roomReps in 
                     (from rof in roomDOFData.RoomAvailabilities
                      join rofTrip in roomDOFData.RoomReplacements on rof.ID equals rofTrip.RoomAvailabilityID
                      where rof.Date.Date == date.Date
                      select new
                             {
                                 rof.CalendarActivityRoomID,
                                 rof.CalendarActivityTimeframeID,
                                 rofTrip.ReplacementRoomCode
                             } 
                     ) 
                     on new
                     {
                        // With no matched room, the room ID key becomes 0. Room replacements are
                        // limited to the requested date and, like teacher replacements, to rows
                        // whose Additional flag is true.
                        CalendarActivityRoomID = (int?)(atr22 == null ? 0 : atr22.ID),
                        CalendarActivityTimeframeID = (int?)atf.ID,
                        at.Additional
                     } equals new
                     {
                        roomReps.CalendarActivityRoomID,
                        roomReps.CalendarActivityTimeframeID,
                        Additional = true
                     } into roomReps2
                     from roomReps3 in roomReps2.DefaultIfEmpty()
                     where ad.Date.Date == date.Date &&
                           ac.ActivityType == 1
                     select new
                            {
                                // Replacement codes override the scheduled ones, and a missing
                                // room gives an empty string. For example, teacher T1 in a
                                // timeframe whose period has Order 2, with replacement T9, gives
                                // PeriodNo "2" and TeacherCode T9.
                                Activity = ac.Code, 
                                PeriodNo = p3.Order.ToString(),
                                TeacherCode = trep3 == null ? at.TeacherCode : trep3.ReplacementTeacherCode,
                                RoomCode = roomReps3 == null ? (atr22 == null ? "" : atr22.RoomCode) : roomReps3.ReplacementRoomCode
                            })
                    .Distinct()
                    select new
                           {
                                // Distinct compares all four fields and collapses duplicates
                                // caused by several links or replacements before numbering, so the
                                // numbers run consecutively over unique rows.
                                No = index++,
                                query.Activity,
                                query.PeriodNo,
                                query.TeacherCode,
                                query.RoomCode
                           });
        }
    }
}
