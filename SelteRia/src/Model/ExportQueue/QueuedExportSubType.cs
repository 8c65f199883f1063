/*
 * Export format subtypes serialized by name; Undefined is last, so an unset value defaults to CSV.
 */
using Newtonsoft.Json.Converters;
using Newtonsoft.Json;

namespace SelteRia.Model.ExportQueue
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum QueuedExportSubType
    {
        CSV,
        TD_CSV,
        XLSX,
        TD_Simon,
        EWorkspace,
        V8,
        V9,
        Undefined
    }
}
