/*
 * Flattens a calendar and a DO_DOSetting record into one Settings object, with dates held as OLE
 * Automation doubles. The calendar supplies the day-use flags, the continuity flag, the date range
 * and the start day. The settings record supplies the emergency teacher field names and title.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelteRia.DBData.Primary.Model;
using SelteRia.Model.Daily;
using SelteRia.Model.TDArchive;

namespace SelteRia.Model.IOMapping
{
    public class Settings
    {
        public Guid? MyGuid { get; set; }
        public bool? UseMonday { get; set; }
        public bool? UseTuesday { get; set; }
        public bool? UseWednesday { get; set; }
        public bool? UseThursday { get; set; }
        public bool? UseFriday { get; set; }
        public bool? UseSaturday { get; set; }
        public bool? UseSunday { get; set; }
        public bool? Continuous { get; set; }
        public double? StartDate { get; set; }
        public double? FinishDate { get; set; }
        public double? ArchiveDate { get; set; }
        public string StartDay { get; set; }
        public string EmergencyTeacherSpareFieldName1 { get; set; }
        public string EmergencyTeacherSpareFieldName2 { get; set; }
        public string EmergencyTeacherSpareFieldName3 { get; set; }
        public string EmergencyTeacherName { get; set; }
        public string ArchivePath { get; set; }
        public string GAArchivePath { get; set; }
        public double? ActiveDate { get; set; }

        /// <summary>
        /// calendar may be null, which leaves its fields null and StartDay empty, but settings is
        /// dereferenced directly. StartDate and ArchiveDate both come from the calendar's
        /// StartDate. ActiveDate is 0 when no currentDate is given. MyGuid is new on every call.
        /// ArchivePath and GAArchivePath are not set here.
        /// </summary>
        public static Settings Map(DO_DOSetting settings, Calendar calendar, IEnumerable<TDS_DaysArchive> days, DateTime? currentDate = null)
        {
            // StartDay is the Code of the first day whose Order equals FirstTimetableDayOrderNo,
            // or empty when none matches.
            return new Settings()
            {
                MyGuid = Guid.NewGuid(),
                UseMonday = calendar?.UseMonday,
                UseTuesday = calendar?.UseTuesday,
                UseWednesday = calendar?.UseWednesday,
                UseThursday = calendar?.UseThursday,
                UseFriday = calendar?.UseFriday,
                UseSaturday = calendar?.UseSaturday,
                UseSunday = calendar?.UseSunday,
                Continuous = calendar?.Continuous,
                StartDate = calendar?.StartDate.ToOADate(),
                FinishDate = calendar?.EndDate.ToOADate(),
                ArchiveDate = calendar?.StartDate.ToOADate(),
                StartDay = days.Where(a => a.Order == calendar?.FirstTimetableDayOrderNo).Select(a => a.Code).FirstOrDefault() ?? "",
                EmergencyTeacherSpareFieldName1 = settings.EmergencyTeacherSpareField1,
                EmergencyTeacherSpareFieldName2 = settings.EmergencyTeacherSpareField2,
                EmergencyTeacherSpareFieldName3 = settings.EmergencyTeacherSpareField3,
                EmergencyTeacherName = settings.EmergencyTeacherTitle,
                ActiveDate = currentDate.HasValue ? Convert.ToDateTime(currentDate).ToOADate() : 0
            };
        }
    }
}
