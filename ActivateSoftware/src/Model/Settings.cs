/*
 * Plain holder of settings values as public fields with no logic or defaults, so until assigned
 * the numbers are zero, the strings null and the dates DateTime.MinValue.
 */
using System;

namespace ActivateSoftware.Model
{
    public class Settings
    {
        public int TeacherProposedLoad;
        public int ConsecutivePeriod;
        public int PeriodsTeacherOff;
        public int DefaultSuffixLength;
        public int LoadMinutes;
        public int Sites;
        public bool MaxDaySpread;
        public bool ConvertedFromV9;
        public string TimetableNotice;
        public string TeacherSpareField1;
        public string StudentSpareField1;
        public DateTime DateModified;
        public DateTime DOStartDate;
        public DateTime LastAllocation;
        public DateTime LastBlocking;
        public string SchoolName;
        public DateTime StartDate;
    
    }
}
