/*
 * Serializable import results: per record name, counts of inserted, updated and archived rows, and
 * counts of skipped records with a reason and details.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Runtime.Serialization;

namespace SelteRia.Model
{
    [DataContract]
    public class NORLAVEX_ImportLog
    {
        public NORLAVEX_ImportLog(){ }

        /// <summary>
        /// Both lists start empty, so callers can add at once; items are structs, so an entry must
        /// be read, changed and stored back, since list[i].Count = n does not compile.
        /// </summary>
        [DataMember]
        public List<NORLAVEX_UpsertCount> UpsertCounts { get; set; } = new List<NORLAVEX_UpsertCount>();

        [DataMember]
        public List<NORLAVEX_SkippedRecordCount> SkippedItems { get; set; } = new List<NORLAVEX_SkippedRecordCount>();
    }


    [DataContract]
    public struct NORLAVEX_SkippedRecordCount
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public int Count { get; set; }

        [DataMember]
        public string Reason { get; set; }

        [DataMember]
        public string ReasonDetails { get; set; }
    }

    [DataContract]
    public struct NORLAVEX_UpsertCount
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public int ArchiveCount { get; set; }

        [DataMember]
        public int UpdateCount { get; set; }

        [DataMember]
        public int InsertCount { get; set; }
    }
}
