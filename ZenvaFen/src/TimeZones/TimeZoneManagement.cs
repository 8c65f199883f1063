/*
 * Time-zone lookups through TimeZoneConverter, which accepts both IANA and Windows zone names.
 * Also provides comparison and difference helpers that first convert both values to UTC. The
 * extension methods only forward to CompareDates and GetDateDifference.
 */
using TimeZoneConverter;

namespace ZenvaFen.TimeZones
{
    public static class TimeZoneManagement
    {
        public enum ComparisonResult
        {
            Dates_Equal = 0,
            Date1_LessThan_Date2 = 1,
            Date1_GreaterThan_Date2 = 2
        }

        public static TimeZoneInfo GetTimezoneInfo(string name)
        {
            return TZConvert.GetTimeZoneInfo(name);
        }
        public static DateTime ConvertTime(DateTime dateTime, string name)
        {
            // TimeZoneInfo.ConvertTime takes the source zone from dateTime.Kind, treating
            // Unspecified as local time.
            return TimeZoneInfo.ConvertTime(dateTime, GetTimezoneInfo(name));
        }


        public static ComparisonResult CompareDates(DateTime dateTime1, DateTime dateTime2)
        {
            int result = DateTime.Compare(ConvertTime(dateTime1, "UTC"), ConvertTime(dateTime2, "UTC"));
    
            // The enum numbers do not match DateTime.Compare's values (less-than is 1, not -1), so
            // each result is mapped case by case. Any result other than -1, 0 or 1 throws.
            switch (result)
            {
                case 1:
                    return ComparisonResult.Date1_GreaterThan_Date2;

                case 0:
                    return ComparisonResult.Dates_Equal;

                case -1:
                    return ComparisonResult.Date1_LessThan_Date2;

                default: throw new System.Exception("Unexpected date comparison result");
            }
    
        }
    
        public static TimeSpan GetDateDifference(DateTime dateTime1, DateTime dateTime2)
        {
            // Positive when dateTime1 is later. For example, 10:00 UTC minus 08:00 UTC gives two
            // hours.
            return ConvertTime(dateTime1, "UTC") - ConvertTime(dateTime2, "UTC");
        }



        // Extension methods
    
        public static ComparisonResult CompareWith(this DateTime dateTime, DateTime comparisonDate) 
        {
            return CompareDates(dateTime, comparisonDate);
        }

        public static TimeSpan GetDifference(this DateTime dateTime, DateTime comparisonDate)
        {
            return GetDateDifference(dateTime, comparisonDate);
        }

    }
}
