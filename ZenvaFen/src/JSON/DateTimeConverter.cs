/*
 * A Newtonsoft date converter that reads both ISO strings and the older /Date(ms±offset)/ form,
 * and puts every DateTime it reads or writes into UTC.
 */
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using System;
using Newtonsoft.Json.Converters;

namespace ZenvaFen.JSON
{
    public class DateTimeConverter : IsoDateTimeConverter
    {
        /// <summary>
        /// Group 1 is the millisecond count since the Unix epoch; the sign and offset groups are
        /// matched but not used. A value without an offset, such as /Date(1000)/, does not match
        /// and goes to the base parser.
        /// </summary>
        static Regex _legacyDates = new Regex(@"^\/Date\((\d+)([\+\-]+)(\d+)\)\/$");
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            //ensure we don't parse anorher way
            reader.DateParseHandling = DateParseHandling.None;

            DateTime? value;
            Match match;

            //match old date format; this is hack since the newton converter chokes on this
            if (reader.Value != null)
            {
                match = _legacyDates.Match(reader.Value?.ToString());
                if (match != null && match.Success)
                {
                    // For example, /Date(86400000+0000)/ gives 1970-01-02 00:00:00 UTC.
                    value = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                    value = value.Value.AddMilliseconds(long.Parse(match.Groups[1].Value));
                }
                else
                {
                    object result = base.ReadJson(reader, objectType, existingValue, serializer);
                    // DateTimeOffset results are returned here as UTC offsets and skip the Kind
                    // step below.
                    if (result is DateTimeOffset)
                        return ((DateTimeOffset)result).ToUniversalTime();
                    value = (DateTime?)result;
                }
            }
            else
            {
                //just try to read as parseable
                object result = base.ReadJson(reader, objectType, existingValue, serializer);
                if (result is DateTimeOffset)
                    return ((DateTimeOffset)result).ToUniversalTime();
                value = (DateTime?)result;
            }

            //make sure all dates are UTC so they are consistent to send across presentation layer
            if (value != null)
                value = DateTime.SpecifyKind(value.Value.ToUniversalTime(), DateTimeKind.Utc);

            return value;
        }
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // A Local value is shifted to UTC. An Unspecified value keeps its clock time and is
            // only relabelled as UTC.
            if (value is DateTime)
                base.WriteJson(writer, DateTime.SpecifyKind(((DateTime)value).Kind == DateTimeKind.Local ? ((DateTime)value).ToUniversalTime() : (DateTime)value, DateTimeKind.Utc), serializer);
            else if (value is DateTimeOffset)
                base.WriteJson(writer, ((DateTimeOffset)value).UtcDateTime, serializer);


        }
    }
}
