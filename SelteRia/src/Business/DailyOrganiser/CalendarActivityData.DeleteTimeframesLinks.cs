/*
 * Deletes calendar activity timeframes and teacher-room links, together with the records that
 * reference them, using a shared TDSContext. For timeframes, teacher absences and room
 * availabilities are removed through their own data classes. Lesson cancellations and emergency
 * teacher availabilities are marked for removal directly on the context, and the timeframes
 * themselves are removed last. For links, students pointing at a link are detached and saved
 * first, and then the links are marked for removal. These methods do not save the final removals
 * they mark.
 */
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection.Metadata.Ecma335;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Model.Daily;
using static System.Net.Mime.MediaTypeNames;

namespace SelteRia.Business.DailyOrganiser {
    public partial class CalendarActivityData {
        private static async Task DeleteCalendarActivityTimeframesData(
            IEnumerable<DO_CalendarActivityTimeframe> timeframes,
            int calendarId,
            int requestorId,
            TDSContext db) {

            // Empty input skips every query, so nothing is touched.
            if (timeframes.Any()) {
                // This projection is not materialised, so each query below enumerates it again.
                IEnumerable<int> timeframeIds = timeframes.Select(p => p.Id);

                //Teacher absences
                var teacherAbsencesIds = db.DO_TeacherAbsences
                    .Where(p => timeframeIds.Contains((int)p.CalendarActivityTimeframeID))
                    .Select(p => p.Id);
                // The id query runs twice, once for Any and once for ToArray. Deletion goes
                // through TeacherAbsenceData with the requestor rather than through db.
                if (teacherAbsencesIds.Any())
                    await TeacherAbsenceData.DeleteTeacherAbsences_V3(teacherAbsencesIds.ToArray(), requestorId);

                //Room availabilities
                var roomAvailabilities = db.DO_RoomAvailabilities
                    .Where(p => timeframeIds.Contains((int)p.CalendarActivityTimeframeID));

                // Unlike absences, this call has no emptiness check and receives the same db
                // context.
                await RoomAvailabilityData.DeleteRoomAvailabilities(roomAvailabilities.Select(a => a.Id), calendarId, requestorId, db);

                //Lesson cancellations
                DO_LessonCancellation[] lessonCancellations = await db.DO_LessonCancellations
                    .Where(p => timeframeIds.Contains((int)p.CalendarActivityTimeframeID))
                    .ToArrayAsync();
                // RemoveRange only marks the rows as deleted, and no save happens in this method.
                db.DO_LessonCancellations.RemoveRange(lessonCancellations);

                //Teacher emergency availabilities
                DO_EmergencyTeacherAvailability[] emergencyTeacherAvailabilities = await db.DO_EmergencyTeacherAvailabilities
                    .Where(p => timeframeIds.Contains((int)p.CalendarActivityTimeframeID))
                    .ToArrayAsync();
                db.DO_EmergencyTeacherAvailabilities.RemoveRange(emergencyTeacherAvailabilities);


                // Timeframes are removed after all the dependent rows have been marked.
                db.DO_CalendarActivityTimeframes.RemoveRange(timeframes);
            }
        }
        private static async Task DeleteCalendarActivityTeacherRoomLinksData(
            IEnumerable<DO_CalendarActivityTeacherRoomLink> teacherRoomLinks,
            TDSContext db
            ) {
            if (teacherRoomLinks.Any()) {
                IEnumerable<int> linkIds = teacherRoomLinks.Select(p => p.Id);

                DO_CalendarActivityStudent[] students = await db.DO_CalendarActivityStudents
                    .Where(p => linkIds.Contains((int)p.CalendarActivityTeacherRoomLinkID))
                    .ToArrayAsync();
                foreach (var student in students) {
                    student.CalendarActivityTeacherRoomLinkID = null;
                }
                // The nulled link ids are saved before the links are removed, so students no
                // longer reference them. This also commits any other changes pending on db.
                await db.SaveChangesAsync();

                // The links are only marked for deletion here, and the caller's save applies it.
                db.DO_CalendarActivityTeacherRoomLinks.RemoveRange(teacherRoomLinks);
            }
        }

        /// <summary>
        /// A field-only holder for values describing a lesson. The nullable ints allow any of these
        /// values to be absent.
        /// </summary>
        private class CancelLessonDigest {
            public string DayCode;
            public DateTime Date;
            public int? Archive_TDID;
            public int? TimeframeOrderNo;
            public string GroupRowID;
            public string TeacherCode;
            public string RoomCode;
            public string RollClassCode;
            public int? MeetingID;
            public int? MRCGID;
        }
    }
}
