/*
 * Turns a time-zone name into a system TimeZoneInfo. Linux and macOS first try TimeZoneConverter's
 * Windows-to-IANA mapping and fall back to the name as given, Windows looks the name up directly,
 * and any other platform gets UTC.
 */
using System;
using System.Runtime.InteropServices;

namespace ZenvaFen.Globalization;

public static class Globalization
{
    public static TimeZoneInfo GetSystemTimeZone(string timezone)
    {
        TimeZoneConverter.TZConvert.TryWindowsToIana(timezone, out string result);

        // Lookup timezone on linux systems
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux) || RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
        {
            if (result is null) 
                return TimeZoneInfo.FindSystemTimeZoneById(timezone);
            else
                return TimeZoneInfo.FindSystemTimeZoneById(result);
        }
        else if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            return TimeZoneInfo.FindSystemTimeZoneById(timezone);
        else
        {
            return TimeZoneInfo.Utc;
        }
            
    }
}
