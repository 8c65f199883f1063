/*
 * Holds grid, display, suffix-numbering and spare-field-name values as a data contract, with no
 * logic of its own. Every property carries [DataMember], which DataContractSerializer needs in
 * order to include it. A property without it is left out of the serialized form.
 */
using System;
using System.Runtime.Serialization;

namespace SelteRia.Model.IOMapping
{
    /// <summary>
    /// DataMember names default to the property names, so renaming a property changes its
    /// serialized name, and data written earlier no longer maps to it.
    /// </summary>
    [DataContract]
    public class StudentGroup
    {
        [DataMember]
        public int GridLines { get; set; }
        [DataMember]
        public bool ShowRollClass { get; set; }
        [DataMember]
        public bool ShowHomeGroup { get; set; }
        [DataMember]
        public bool ShowYearLevel { get; set; }
        [DataMember]
        public bool ShowStudentCode { get; set; }
        [DataMember]
        public bool ShowWebChoices { get; set; }
        [DataMember]
        public bool ShowGender { get; set; }
        [DataMember]
        public bool ShowHouse { get; set; }
        [DataMember]
        public int DefaultPeriods { get; set; }
        [DataMember]
        public int DefaultCodeLength { get; set; }
        [DataMember]
        public int DefaultUnits { get; set; }
        [DataMember]
        public int AddSuffix { get; set; }
        [DataMember]
        public int SuffixType { get; set; }
        [DataMember]
        public bool RestartSuffixOnEachLine { get; set; }
        [DataMember]
        public int RestartSuffixOnLineorSubgrid { get; set; }
        [DataMember]
        public bool AddSubgridNo { get; set; }
        [DataMember]
        public bool AddLineChar { get; set; }
        /// <summary>
        /// DateModified is a non-nullable DateTime, so an unset value serializes as
        /// DateTime.MinValue.
        /// </summary>
        [DataMember]
        public DateTime DateModified { get; set; }
        [DataMember]
        public string TimetableNotice { get; set; }
        [DataMember]
        public string TimetableClassesSaved { get; set; }
        [DataMember]
        public int SubgridTotal { get; set; }
        [DataMember]
        public string StudentSpareField1Name { get; set; }
        [DataMember]
        public string StudentSpareField2Name { get; set; }
        [DataMember]
        public string StudentSpareField3Name { get; set; }
        [DataMember]
        public string OptionSpareField1 { get; set; }
        [DataMember]
        public string OptionSpareField2 { get; set; }
    }
}
