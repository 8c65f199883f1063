/*
 * Pairs a Code with an FCode and a GCode string.
 */
namespace SelteRia.DBData.Primary.Model.Model
{
    public class TeacherReplacementAvailableFaculty
    {
        public string Code { get; set; }
        public string FCode { get; set; }
        public string GCode { get; set; }
    }
}
