/*
 * A flat row describing a room replacement at the position given by TimeframeOrderNo. It has three
 * parallel groups of ID, Code, Name and Order, prefixed A, R and C, plus roll class, teacher,
 * notes and flag fields. It is plain data with no behaviour.
 */
namespace SelteRia.DBData.Primary.Model.Model
{
    public class RoomReplacement
    {
        public int Id { get; set; }

        public int TimeframeOrderNo { get; set; }

        /// <summary>
        /// The A, R and C groups share the same shape: an int ID, Code and Name strings, and an int
        /// Order.
        /// </summary>
        public int AID { get; set; }
        public string ACode { get; set; }
        public string AName { get; set; }
        public int AOrder { get; set; }
        public int RID { get; set; }
        public string RCode { get; set; }
        public string RName { get; set; }
        public int ROrder { get; set; }
        public int CID { get; set; }
        public string CCode { get; set; }
        public string CName { get; set; }
        public int COrder { get; set; }
        public string FCode { get; set; }
        public string GCode { get; set; }
        public string RollClassCode { get; set; }
        public string RollClassName { get; set; }
        public int RollClassOrder { get; set; }
        public string TeacherCode { get; set; }
        public string TeacherFirstName { get; set; }
        public string TeacherMiddleName { get; set; }
        public string TeacherLastName { get; set; }
        public string TeacherOtherNames { get; set; }
        public int TeacherOrder { get; set; }
        public bool TeacherReplaced { get; set; }
        public string Notes { get; set; }
        public bool NotRequired { get; set; }
        public int Students { get; set; }
        public int SourceType { get; set; }
        /// <summary>
        /// Nullable, so a row without a related duplicate keeps null rather than 0.
        /// </summary>
        public int? DuplicateID { get; set; }


        public RoomReplacement()
        {
        }
    }
}
