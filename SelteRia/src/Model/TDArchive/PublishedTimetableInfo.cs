/*
 * A data-contract record for a published timetable: its start date, a comment, a DataPackage
 * payload and a nullable file version that may be left unset.
 */
using System;
using System.Runtime.Serialization;
using static SelteRia.Model.TDS_SystemFileDetails;

namespace SelteRia.Model.TDArchive
{
    [DataContract]
    public class PublishedTimetableInfo
    {
        [DataMember]
        public DateTime StartDate { get; set; }

        [DataMember]
        public string Comment { get; set; }

        [DataMember]
        public DataPackage Data { get; set; }

        [DataMember]
        public TDS_SystemFileDetails.FileVersion? Version { get; set; }
    }
}
