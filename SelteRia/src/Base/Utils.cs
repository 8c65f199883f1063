/*
 * Holds shared constants, enums and string helpers, including null-tolerant Left and Right and a
 * splitter that breaks a class group row ID into its code, block and row.
 */
using System;
using ZenvaFen.Security;

namespace SelteRia.Base
{
    public class Utils
    {
        public static string VECTORSTRINGCONST = "roipkjikpvrudzfz";
        public enum ClientSystems
        {
            TimetableDatastore = 1,
            Scheduler = 2,
            DailyOrganiser = 3,
            GeneralAccess = 4,
        }

        public enum UserGroups
        {
            Administrators = 1,
            User = 2,
        }

        public enum PriorityInClash
        {
            E = 1,
            O = 2,
            S = 3,
            B = 4,
            C = 5,
        }

		/// <summary>
		/// Returns at most count leading characters, the whole string if it is shorter, or null for
		/// null; Left("abcdef", 3) gives "abc".
		/// </summary>
		public static string Left(string value, int count)
		{
			if (value == null)
				return null;
			if (value.Length <= count)
				return value;
			return value.Substring(0, count);
		}

		/// <summary>
		/// Mirror of Left taken from the end: Right("abcdef", 3) gives "def".
		/// </summary>
		public static string Right(string value, int count)
		{
			if (value == null)
				return null;
			if (value.Length <= count)
				return value;
			return value.Substring(value.Length - count, count);
		}

		public struct ClassGroupRowIDSplit
        {
			public string RollClassCode;
			public string RollClassBlock;
			public string Row;
		}
		
		public static Utils.ClassGroupRowIDSplit SplitGroupRowID(string classGroupRowID)
		{
			Utils.ClassGroupRowIDSplit res = new Utils.ClassGroupRowIDSplit();
			if (classGroupRowID != null)
			{
				// An empty separator array splits on whitespace, so "7A 2 (3)" yields code 7A,
				// block 2 and row 3 once the brackets are stripped.
				var parts = classGroupRowID.Split(new char[] { }, StringSplitOptions.RemoveEmptyEntries);
				// With fewer than three parts every field stays null, and parts after the third
				// are ignored.
				if (parts.Length >= 3)
				{
					parts[2] = parts[2].Replace("(", "");
                    parts[2] = parts[2].Replace(")", "");

					res.RollClassCode = parts[0];
					res.RollClassBlock = parts[1];
					res.Row = parts[2];
				}
			}

			return res;
		}

		public enum CalendarActvityType
		{
			TeacherActivity,
			StudentActivity,
			RoomActivity,
			EmergencyTeacherActivity
		}
    }
}
