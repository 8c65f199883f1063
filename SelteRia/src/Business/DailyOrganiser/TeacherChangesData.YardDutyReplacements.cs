/*
 * Turns yard-duty replacements into per-teacher change codes. Each replacement is matched to its
 * absence, period, the absent teacher's yard duty in that period's session, the duty area and
 * session, the replacing teacher and the absence reason. The result is added to the shared change
 * collection under the replacing teacher's code.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelteRia.Model.Daily;
using SelteRia.Model.TDArchive;

namespace SelteRia.Business.DailyOrganiser
{
    public partial class TeacherChangesData
    {
        /// <summary>
        /// Only the collection passed by reference is changed. A row is dropped wherever any inner
        /// join finds no match, so nothing is added for it.
        /// </summary>
        private static void ProcessYardDutyReplacements(IEnumerable<TeacherReplacement> teacherReplacements, IEnumerable<TeacherAbsence> teacherAbsences, IEnumerable<TeacherAbsenceReason> absenceReasons, IEnumerable<TDS_YardDutySessionsArchive> yardSessions, IEnumerable<TDS_YardDutyAreasArchive> yardDutyAreas, IEnumerable<TDS_YardDutiesArchive> teacherYardDuties, IEnumerable<TimeframeArchive> periods, IEnumerable<TeacherChangeCodeDetails> allTeachers, IEnumerable<LessonDigest> digest, ref TeacherChangesInfoCollection teacherChangeDetails)
        {
            // Duplicate replacements take the absent teacher from the lesson digest row matching
            // the period and yard-duty area, where null area codes compare as empty. Other
            // replacements take the absence's own teacher code. That teacher's duty is then found
            // through the period's yard-duty session.
            var toInsertList =
                from p in teacherReplacements
                join q in teacherAbsences on p.TeacherAbsenceID equals q.ID
                join u in periods on q.TimeframeOrderNo equals u.Order
                join c in digest on new { TimeframeOrderNo = (int?)q.TimeframeOrderNo, YardDutyCode = p?.YardDutyAreaCode ?? "" } equals new { c.TimeframeOrderNo, YardDutyCode = c.YardDutyCode ?? "" } into c2
                from c in c2.DefaultIfEmpty()
                join t in allTeachers on (p.DuplicateTeacherReplacementID != null ? c.TeacherCode : q.TeacherCode) equals t.Code
                join ty in teacherYardDuties on new { DutySessionID = u.YardDutySessionId, TeacherID = (int?)t.ArchiveTeacherID } equals new { DutySessionID = (int?)ty.YardDutySessionID, TeacherID = ty.TeacherID }
                    join tya in yardDutyAreas on ty.YardDutyAreaID equals tya.ID
                join ys in yardSessions on ty.YardDutySessionID equals ys.ID
                    join s in allTeachers on p.ReplacementTeacherCode equals s.Code
                    join ar in absenceReasons on q.TeacherAbsenceReasonID equals ar.ID
                    select new
                    {
                        // Entries are keyed by the replacing teacher. Loads and count are
                        // formatted to two decimals, so 0.5 becomes "0.50".
                        TeacherCode = p.ReplacementTeacherCode,
                        Code = new TeacherChangeCodeDetails
                        {
                            Set = 2,
                            Type = (int)TeacherChangeCodeDetails.CodeType.YARDDUTYREPLACEMENT,
                            YardAreaCode = tya.Code,
                            YardAreaName = tya.Name,
                            YardDutyTimeCode = ys.Code,
                            YardDutyTimeName = ys.Name,
                            IsYardDuty = u.YardDutySession != null,
                            AbsentTeacherFirstName = t.FirstName,
                            AbsentTeacherLastName = t.LastName,
                            AbsentTeacherMiddleName = t.MiddleName,
                            AbsentTeacherCode = t.Code,
                            AbsenceReasonCode = ar.Code,
                            AbsenceReasonName = ar.Name,
                            TeacherLoad = string.Format("{0:0.00}", q.Load),
                            Count = string.Format("{0:0.00}", p.Count),
                            Load = string.Format("{0:0.00}", ys.Load),
                            Note = p.Notes,
                            TimeframeOrderNo = u.Order //period (order no.)
                        }
                    };

            // Distinct compares both properties, and Code is compared by TeacherChangeCodeDetails'
            // own equality.
            foreach (var item in toInsertList.Distinct())
            {
                // Each item is added under its replacing teacher.
                teacherChangeDetails.AddTeacherPeriodCode(item.TeacherCode, item.Code);
            }
        }
    }

}
