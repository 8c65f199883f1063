/*
 * Defines plain data holders with no logic of their own, nested in TeacherData. TeachResult
 * gathers per-activity counts, a total and class and non-class time. PeriodTimes pairs a period
 * code with start and end times.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.Model;

namespace SelteRia.Business
{
    public partial class TeacherData
    {
		/// <summary>
		/// Each time figure is kept twice, as a value and as a preformatted string, so whoever
		/// fills this must set both to keep them consistent.
		/// </summary>
		public class TeachResult
		{
			public int Total { get; set; }
			public int Teaching { get; set; }
			public int Rostered { get; set; }
			public int Professional { get; set; }
			public int Librarian { get; set; }
			public int Office { get; set; }
			public int Leave { get; set; }
			public int YardDuty { get; set; }
			public int Other { get; set; }
			public TimeSpan RealTime { get; set; }
			public string RealTimeString { get; set; }

			public int ClassTime { get; set; }
			public string ClassTimeString { get; set; }
			public int NonClassTime { get; set; }
			public string NonClassTimeString { get; set; }
		}


		/// <summary>
		/// Start and end times are strings, not TimeSpan values, so sorting or arithmetic needs
		/// parsing first.
		/// </summary>
		public class PeriodTimes
        {
            public string PeriodCode { get; set; }
            public string TimeStart { get; set; }
            public string TimeEnd { get; set; }

        }

    }


   
    /// <summary>
    /// One cover record: which teacher replaces which, for a period and a yard duty, room, class or
    /// roll class.
    /// </summary>
    public class TeacherReplacements
    {
        public string ReplacementTeacherCode { get; set; }
        public string OldTeacherCode { get; set; }
        public string PeriodCode { get; set; }
        public string YardDutySessionCode { get; set; }
        public string RoomCode { get; set; }
        public string ClassCode { get; set; }
        public string RollClassCode { get; set; }
    }


}
