/*
 * Holds one class event row for exchange. It carries a row number, day and period numbers, roll
 * class, class, room and teacher codes, two display rows, a block, a load, another code and a
 * Guid. It has no behaviour.
 */
namespace SelteRia.Model.IOMapping;

public class ClassEvent
{
    //int
    public int Row { get; set; }
    //int
    public int DayNo { get; set; }
    //int
    public int PeriodNo { get; set; }
    //string
    public string RollClassCode { get; set; }
    //string
    public string ClassCode { get; set; }
    //string
    public string RoomCode { get; set; }
    //string
    public string TeacherCode { get; set; }
    //string
    public string TopRow { get; set; }
    //string
    public string BottomRow { get; set; }
    //string
    public string Block { get; set; }
    //int
    public int Load { get; set; }
    //string
    public string MRCGRCCode { get; set; }
    //gui
    public Guid MyGuid { get; set; }
}
