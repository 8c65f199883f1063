/*
 * Describes one room offered as a replacement, with its code, name, order, seat count and a
 * per-timeframe breakdown. TimeframeDetails starts as null despite the null! initialiser, so it
 * must be assigned before anything enumerates it.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SelteRia.Model.Daily
{
    [DataContract]
    public class ReplacementRoomDetails
    {
        [DataMember]
        public int RoomID { get; set; }

        [DataMember]
        public string Code { get; set; } = null!;

        [DataMember]
        public string Name { get; set; } = null!;

        [DataMember]
        public int Order { get; set; }

        [DataMember]
        public int Seats { get; set; }

        [DataMember]
        public IEnumerable<RoomTimeframeDetailItem> TimeframeDetails { get; set; } = null!;
    }
}
