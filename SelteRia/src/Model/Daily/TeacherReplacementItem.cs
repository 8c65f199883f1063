/*
 * Flat serializable row for one replacement. It covers the class, roll class, faculty, room and
 * activity involved, the replacing teacher's code, names and ID, and the load, count, uncount and
 * in-lieu values that go with it. It only holds data, and every member is a DataMember, so all of
 * them cross the contract.
 */
using System.Runtime.Serialization;
using AutoMapper;

namespace SelteRia.Model.Daily
{
    [DataContract]
    public class TeacherReplacementItem
    {
        [DataMember]
        public int ReplacementId { get; set; }

        /// <summary>
        /// Nullable so that a row can carry no class ID; check HasValue before using it, since null
        /// is distinct from zero.
        /// </summary>
        [DataMember]
        public int? ClassID { get; set; }

        [DataMember]
        public string ClassName { get; set; }

        [DataMember]
        public string ClassCode { get; set; }
        [DataMember]
        public int ClassOrder { get; set; }
        [DataMember]
        public string RollClassName { get; set; }

        [DataMember]
        public string RollClassCode { get; set; }

        [DataMember]
        public int RollClassOrder { get; set; }

        [DataMember]
        public string FacultyCode { get; set; }

        [DataMember]
        public string FacultyGroupCode { get; set; }

        [DataMember]
        public string RoomName { get; set; }

        [DataMember]
        public string RoomCode { get; set; }

        [DataMember]
        public int RoomOrder { get; set; }

        [DataMember]
        public bool RoomReplaced { get; set; }
        /// <summary>
        /// Nullable like ClassID, so an absent link is null rather than 0.
        /// </summary>
        [DataMember]
        public int? TeacherRoomLinkID { get; set; }
        [DataMember]
        public string ActivityName { get; set; }

        [DataMember]
        public string ActivityCode { get; set; }

        [DataMember]
        public string ReplacementFirstName { get; set; }

        [DataMember]
        public string ReplacementMiddleName { get; set; }

        [DataMember]
        public string ReplacementLastName { get; set; }
        [DataMember]
        public string ReplacementCode { get; set; }
        /// <summary>
        /// Null leaves the row without a replacing teacher ID even if the code and name fields hold
        /// text.
        /// </summary>
        [DataMember]
        public int? ReplacementTeacherID { get; set; }
        [DataMember]
        public string Notes { get; set; }
        [DataMember]
        public bool NotRequired { get; set;}

        [DataMember]

        public decimal Load { get; set; }

        [DataMember]
        public decimal Count { get; set; }

        /// <summary>
        /// Spelled Edited here but Editted on TeacherReplacement, so name-based mapping between the
        /// two types will not pair them without an explicit rule.
        /// </summary>
        [DataMember]
        public bool Edited { get; set; }

        [DataMember]
        public decimal Uncount { get; set; }

        [DataMember]
        public decimal InLieu { get; set; }

        [DataMember]
        public int Students { get; set; }

        [DataMember]
        public int SourceType { get; set; }

        /// <summary>
        /// Nullable int, the same type as DuplicateTeacherReplacementID on TeacherReplacement.
        /// </summary>
        [DataMember]
        public int? DuplicateID { get; set; }

        [DataMember]
        public int SiteNo { get; set; }
    }
}
