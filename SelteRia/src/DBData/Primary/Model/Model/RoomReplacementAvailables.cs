/*
 * One room's availability at a given TimeframeOrderNo. It holds the lesson occupying the room and
 * the integer availability and cancellation states with their reason codes and names.
 */
namespace SelteRia.DBData.Primary.Model.Model
{
    public class RoomReplacementAvailables
    {
        public int ID { get; set; }
        public int TimeframeOrderNo { get; set; }
        public string RoomCode { get; set; }
        public string RoomName { get; set; }
        public int Order { get; set; }
        public string LessonType { get; set; }
        public string LessonCode { get; set; }
        public string LessonName { get; set; }
        /// <summary>
        /// Availability and Cancelled are integers, each followed by a reason code and name.
        /// Available is a separate boolean.
        /// </summary>
        public int Availability { get; set; }
        public string AvailableReasonCode { get; set; }
        public string AvailableReasonName { get; set; }
        public int Cancelled { get; set; }
        public string CancelledReasonCode { get; set; }
        public string CancelledReasonName { get; set; }
        public bool Available { get; set; }
        public int Seats { get; set; }
    }
}
