/*
 * Serializable summary of an import, with upsert counts, merge totals for splits and groups,
 * subjects whose code text changed, and counts of skipped records by data type and reason.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SelteRia.Model.Staffing
{
    [DataContract]
    public class ST_ImportLog
    {
        /// <summary>
        /// The lists start empty and the counts start at zero, so a new log serializes without null
        /// members.
        /// </summary>
        [DataMember]
        public List<UpsertCount> UpsertCounts { get; set; } = new();

        [DataMember]
        public int MergeSplitCount { get; set; } = 0;

        [DataMember]
        public int MergeGroupCount { get; set; } = 0;

        [DataMember]
        public List<TextChange> RecodedSubjects { get; set; } = new();

        [DataMember]
        public List<SkippedRecordCount> SkippedItems { get; set; } = new();
    }

    [DataContract]
    public struct SkippedRecordCount
    {
        [DataMember]
        public string DataTypeName { get; set; }

        [DataMember]
        public int Count { get; set; }

        [DataMember]
        public string Reason { get; set; }
    }

    /// <summary>
    /// A before and after text pair, the element type of RecodedSubjects.
    /// </summary>
    [DataContract]
    public struct TextChange
    {
        [DataMember]
        public string Original { get; set; }

        [DataMember]
        public string New { get; set; }
    }
}
