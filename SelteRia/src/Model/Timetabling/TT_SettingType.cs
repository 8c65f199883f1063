/*
 * Timetabling setting keys, serialized by name both through DataContract and through Newtonsoft
 * JSON, so member names form the wire format.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json;

namespace SelteRia.Model.Timetabling
{
    [DataContract]
    [JsonConverter(typeof(StringEnumConverter))]
    public enum TT_SettingType
    {
        /// <summary>
        /// No explicit values: numbering follows declaration order, so inserting a member shifts
        /// the numbers of every member after it.
        /// </summary>
        [EnumMember]
        OptimiseSpreadHalves,
        [EnumMember]
        OptimiseSpreadDays,
        [EnumMember]
        TwoPeriodGroupsNoConsecDays,
        [EnumMember]
        ThreePeriodGroupsNoConsecDays,
        [EnumMember]
        MinDailyFreePeriods,
        [EnumMember]
        MaxDailyConsecPeriods,
        [EnumMember]
        Year,
        [EnumMember]
        DefaultTeacherLoad,
        [EnumMember]
        PeriodLoad,
        [EnumMember]
        DefaultCodeScheme,
        [EnumMember]
        NoOfSites
    }
}
