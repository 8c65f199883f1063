/*
 * Property-only type keyed by an int StudentID. From, To and At are strings, not DateTime values.
 */
namespace SelteRia.DBData.Primary.SPModels;

public partial class StudentsForClassResult
{
    public int StudentID { get; set; }

    public string From { get; set; }

    public string To { get; set; }

    public string ActivityTeacherCode { get; set; }

    public string ActivityRoomCode { get; set; }

    public string At { get; set; }
}
