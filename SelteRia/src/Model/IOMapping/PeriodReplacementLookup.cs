/*
 * Flat input record for one period replacement, read by PeriodReplacement.Map. Key becomes the
 * output MyGuid, and Id and DuplicateId link records within one batch.
 */
using System;

namespace SelteRia.Model.IOMapping
{
    public class PeriodReplacementLookup
    {
        public Guid Key { get; set; }
        public int Id { get; set; }
        public DateTime Date { get; set; }
        /// <summary>
        /// Holds the Id of another record in the same batch. Map reads the link in both directions.
        /// </summary>
        public int? DuplicateId { get; set; }
        public string YardDutyAreaCode { get; set; }
        public string YardDutySessionCode { get; set; }
        public string ClassGroupRowID { get; set; }
        public int TimeframeOrderNo { get; set; }
        public string ReplacementTeacherCode { get; set; }
        public string ReferenceTeacherCode { get; set; }
        public string AbsenceCode { get; set; }
        public bool AbsenceCounted { get; set; }
        public int Load { get; set; }
        public int Count { get; set; }
        public int InLieu { get; set; }
        public string Notes { get; set; }
        public double Index { get; set; }
        public bool NotRequired { get; set; }
        public string ActivityCode { get; set; }
    }
}
