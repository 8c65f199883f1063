/*
 * One column filter: a comparison kind plus an untyped value, which the School and Student
 * subclasses pair with the column it applies to.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace SelteRia.SortingAndFiltering
{
    [DataContract]
    public class ColumnFilter
    {
        /// <summary>
        /// Newtonsoft writes and reads these members by name, such as "Contains", instead of by
        /// number.
        /// </summary>
        [JsonConverter(converterType: typeof(StringEnumConverter))]
        public enum FilterTypes
        {
            BeginsWith,
            EndsWith,
            Contains,
            DoesntContain,
            Equals,
            DoesntEqual,
            GreaterThan,
            GreaterThanOrEqual,
            LessThan,
            LessThanOrEqual,
        }

        [DataMember]
        public FilterTypes FilterType { get; set; }

        [DataMember]
        public object FilterValue { get; set; }
    }

}
