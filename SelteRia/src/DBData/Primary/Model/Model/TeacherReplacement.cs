/*
 * A flat row describing a teacher replacement at the position given by TimeframeOrderNo. It has A
 * and R teacher groups with split name parts, a C group, a roll class and a room. It also carries
 * decimal Load, InLieu and Count figures and flags.
 */
namespace SelteRia.DBData.Primary.Model.Model
{
    public class TeacherReplacement
    {
        public int Id { get; set; }

        public int TimeframeOrderNo { get; set; }

        /// <summary>
        /// The A and R groups share the same shape: an ID, a code, first, middle and last names,
        /// and an order. The C group uses a single Name instead.
        /// </summary>
        public int AID { get; set; }
        public string ACode { get; set; }
        public string AFirstName { get; set; }
        public string AMiddleName { get; set; }
        public string ALastName { get; set; }
        public int AOrder { get; set; }
        public int RID { get; set; }
        public string RCode { get; set; }
        public string RFirstName { get; set; }
        public string RMiddleName { get; set; }
        public string RLastName { get; set; }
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
        public string RoomCode { get; set; }
        public string RoomName { get; set; }
        public int RoomOrder { get; set; }
        public bool RoomReplaced { get; set; }
        public string Notes { get; set; }
        public bool NotRequired { get; set; }

        /// <summary>
        /// Load, InLieu and Count are decimal, so fractional amounts are kept exactly.
        /// </summary>
        public decimal Load { get; set; }

        public decimal InLieu { get; set; }

        public decimal Count { get; set; }

        public bool Editted { get; set; }

        public int Students { get; set; }
        
        public int SourceType { get; set; }

        /// <summary>
        /// Nullable, so a row without a related duplicate keeps null rather than 0.
        /// </summary>
        public int? DuplicateID { get; set; }

        public int SiteNo { get; set; }


        public TeacherReplacement()
        {
        }
    }
}
