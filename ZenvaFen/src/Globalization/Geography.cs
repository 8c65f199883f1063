/*
 * Maps a Windows-style time-zone name to a language-region culture tag such as "ja-JP" through one
 * large switch. The TimeZoneInfo overload only takes the StandardName and hands it to the string
 * overload, which does all the matching. Many zone names share one tag by falling through stacked
 * case labels. Any name not listed, including null, lands on the default and yields "en-US".
 */
using System;

namespace ZenvaFen.Globalization;

public class Geography
{
    /// <summary>
    /// Matches on StandardName rather than Id, so a zone is recognised only when its standard-name
    /// text equals one of the case labels below. A null info throws NullReferenceException on the
    /// property access.
    /// </summary>
    public static string CountryCodeForTimeZone(TimeZoneInfo info)
    {
        return CountryCodeForTimeZone(info.StandardName);
    }


    /// <summary>
    /// Return a country code for the supplied timezone. 
    /// </summary>
    /// <param name="timezoneStandardName"></param>
    /// <returns>Returns en-US if the timezone is not recognised</returns>
    public static string CountryCodeForTimeZone(string timezoneStandardName)
    {
        // A C# string switch uses exact, case-sensitive ordinal equality, and nothing is trimmed
        // or normalised first, so every character, space and bracket must line up. For example
        // "Tokyo Standard Time" returns "ja-JP", while "tokyo standard time" or "Tokyo Standard
        // Time " falls to the default "en-US".
        switch (timezoneStandardName)
        {
            // en-US
            case "Dateline Standard Time":
            case "UTC - 11":
            case "Aleutian Standard Time":
            case "Hawaiian Standard Time":
            case "Marquesas Standard Time":
            case "Alaskan Standard Time":
            case "UTC - 09":
            case "UTC - 08":
            case "Pacific Standard Time":
            case "US Mountain Standard Time":
            case "Mountain Standard Time":
            case "Central Standard Time":
            case "Eastern Standard Time":
            case "US Eastern Standard Time":
            case "Atlantic Standard Time":
            case "SA Western Standard Time":
            case "Newfoundland Standard Time":
            case "SA Eastern Standard Time":
            case "Coordinated Universal Time":
            case "Myanmar Standard Time":
            case "West Pacific Standard Time":
            case "Lord Howe Standard Time":
            case "Bougainville Standard Time":
            case "Tonga Standard Time":
            case "Samoa Standard Time":
            case "Central Pacific Standard Time":
            case "Fiji Standard Time":
            case " UTC+13":
            case "Line Islands Standard Time":
                // Every label from the top of the switch down to here shares this one return, so
                // adding a zone to this group needs only another case line above it.
                return "en-US";
            // es-MX
            case "Pacific Standard Time(Mexico)":
            case "Mountain Standard Time(Mexico)":
            case "Central Standard Time(Mexico)":
            case "Eastern Standard Time(Mexico)":
                // Only these four Mexico-suffixed names give "es-MX". The suffix follows the name
                // with no space before the bracket, so input spelled with a space there matches
                // none of them and reaches the default.
                return "es-MX";
            case "Central America Standard Time":
            case "Easter Island Standard Time":
            case "SA Pacific Standard Time":
            case "Montevideo Standard Time":
            case "Magallanes Standard Time":
            case "Mid - Atlantic Standard Time":
                // Each group of labels ending in one return behaves like a lookup set. Moving a
                // label to another group changes only that name's result, since C# rejects the
                // same constant label appearing twice in one switch.
                return "es-CL";
            case "Canada Central Standard Time":
                return "en-CA";
            case "Haiti Standard Time":
                return "fr-HT";
            case "Cuba Standard Time":
                return "es-CU";
            case "Turks and Caicos Standard Time":
                return "en-TC";
            case "Paraguay Standard Time":
                return "es-PY";
            case "Venezuela Standard Time":
                return "es-VE";
            case "Central Brazilian Standard Time":
            case "Tocantins Standard Time":
            case "E.South America Standard Time":
            case "Bahia Standard Time":
            case "UTC-02":
            case "Azores Standard Time":
            case "Cabo Verde Standard Time":
                return "pt-BR";
            case "Pacific SA Standard Time":
                return "es-CO";
            case "Argentina Standard Time":
                return "es-AR";
            case "Greenland Standard Time":
                return "kl-GL";
            case "Saint Pierre Standard Time":
                return "fr-CA";
            case "Morocco Standard Time":
                return "ar-MA";
            // The order of the groups has no effect on results, because each label is unique and
            // matching is by whole-string equality rather than by first prefix.
            case "GMT Standard Time":
            case "Greenwich Standard Time":
            case "W.Europe Standard Time":
            case "Central Europe Standard Time":
            case "Romance Standard Time":
            case "Sao Tome Standard Time":
            case "Central European Standard Time":
            case "Norfolk Standard Time":
                return "en-GB";
            case "W. Central Africa Standard Time":
                return "ha-Latn-NG";
            case "Jordan Standard Time":
                return "ar-JO";
            case "GTB Standard Time":
            case "Egypt Standard Time":
                return "ar-EG";
            case "Middle East Standard Time":
            case "E.Europe Standard Time":
            case "Turkey Standard Time":
                return "tr-TR";
            case "Syria Standard Time":
                return "ar-SY";
            case "West Bank Gaza Standard Time":
                return "ar-LB";
            case "South Africa Standard Time":
            case "Namibia Standard Time":
            case "Mauritius Standard Time":
                return "en-ZA";

            case "FLE Standard Time":
                return "fi-FI";
            case "Jerusalem Standard Time":
                return "he-IL";

            case "Russia TZ 1 Standard Time":
            case "Russia TZ 2 Standard Time":
            case "Astrakhan Standard Time":
            case "Russia TZ 3 Standard Time":
            case "Saratov Standard Time":
            case "Russia TZ 4 Standard Time":
            case "Omsk Standard Time":
            case "Russia TZ 6 Standard Time":
            case "Novosibirsk Standard Time":
            case "Tomsk Standard Time":
            case "Russia TZ 7 Standard Time":
            case "Transbaikal Standard Time":
            case "Russia TZ 8 Standard Time":
            case "Russia TZ 9 Standard Time":
            case "Russia TZ 10 Standard Time":
            case "Magadan Standard Time":
            case "Kamchatka Standard Time":
            case "Russia TZ 11 Standard Time":
                // All eighteen Russia-related labels above, the numbered TZ names and the named
                // regions alike, give "ru-RU".
                return "ru-RU";
            case "Sudan Standard Time":
                return "ar-SD";
            case "Libya Standard Time":
                return "ar-LY";
            case "Arabic Standard Time":
            case "Arab Standard Time":
            case "Arabian Standard Time":
                return "ar-SA";
            case "Belarus Standard Time":
                return "be-BY";
            case "E. Africa Standard Time":
                return "sw-KE";
            case "Iran Standard Time":
                return "fa-IR";
            case "Azerbaijan Standard Time":
                return "az-Cyrl-AZ";
            case "Georgian Standard Time":
            case "Caucasus Standard Time":
                return "ka-GE";
            case "Afghanistan Standard Time":
                return "ps-AF";
            case "West Asia Standard Time":
            case "Pakistan Standard Time":
                return "ur-PK";
            case "India Standard Time":
                return "hi-IN";
            case "Sri Lanka Standard Time":
                return "si-LK";
            case "Nepal Standard Time":
                return "ne-NP";
            case "Central Asia Standard Time":
                return "kk-KZ";
            case "Bangladesh Standard Time":
                return "bn-BD";
            case "SE Asia Standard Time":
                return "";
            case "Altai Standard Time":
            case "W.Mongolia Standard Time":
            case "China Standard Time":
                return "zh-CN";
            case "Malay Peninsula Standard Time":
                return "ms-BN";
            case "W.Australia Standard Time":
            case "Aus Central W.Standard Time":
            case "Cen. Australia Standard Time":
            case "AUS Central Standard Time":
            case "E. Australia Standard Time":
            case "AUS Eastern Standard Time":
            case "Tasmania Standard Time":
                // The seven Australian labels collapse to "en-AU".
                return "en-AU";

            case "Taipei Standard Time":
                return "zh-TW";

            case "Ulaanbaatar Standard Time":
                return "mn-MN";

            case "Tokyo Standard Time":
            case "Sakhalin Standard Time":
                return "ja-JP";

            case "North Korea Standard Time":
            case "Korea Standard Time":
                return "ko-KR";

            case "New Zealand Standard Time":
            case "Chatham Islands Standard Time":
            case "UTC + 12":
                return "en-NZ";
            // Reached for any unlisted name and for null, because a switch on a null string
            // matches no constant label. Every return is a literal, so callers never get null
            // back, and an unknown zone cannot be told apart from a listed en-US zone.
            default:
                return "en-US";

        }

    }
}
