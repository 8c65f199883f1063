/*
 * Two plain holders without serialization attributes: CalendarTDArchive pairs a DO_Calendar entity
 * with an Archive_TD entity, and Lesson groups the IDs and cancellation reason ID of one lesson
 * entry.
 */
using Model = SelteRia.DBData.Primary.Model;

namespace SelteRia.Model.TDArchive
{
    public class CalendarTDArchive
    {
        public DBData.Primary.Model.DO_Calendar Calendar { get; set; }

        public DBData.Primary.Model.Archive_TD Archive { get; set; }
    }

    public class Lesson
    {
        public int ArchiveTDID { get; set; }
        public int TimetableID { get; set; }
        public string GroupRowID { get; set; }
        public int TimeframeOrderNo { get; set; }
        public int CancellationReasonID { get; set; }
    }
}
