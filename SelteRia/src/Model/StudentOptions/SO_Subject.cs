/*
 * Student options view of a subject that extends the shared Subject model with per-file fields.
 * Its Projection expression fills it from an SO_Subject row and that row's linked Subject.
 */
using System;
using SelteRia.DBData;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Model.StudentOptions
{
    public class SO_Subject : SelteRia.DBData.Primary.Model.Subject
    {
        public int FileID { get; set; }

        public int SubjectID { get; set; }

        public bool CorrespondingLines { get; set; }

        public bool SameStudents { get; set; }

        /// <summary>
        /// Left out of Newtonsoft JSON output, but Projection still copies it from the subject.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public Guid Key { get; set; }

        /// <summary>
        /// The file's own MaxClassSize and OrderNo are used unless they are 0: a file value of 0
        /// with a subject value of 25 gives 25. Gender is trimmed of surrounding spaces and stays
        /// null when the subject has none.
        /// </summary>
        public static System.Linq.Expressions.Expression<Func<SelteRia.DBData.Primary.Model.SO_Subject, SO_Subject>> Projection { get { return subject => new SO_Subject
        {
            ID = (int)subject.ID,
            FileID = subject.SO_FileID,
            SubjectID = subject.SubjectID,
            Code = subject.Subject.Code,
            Key = subject.Subject.Key,
            BOSCode = subject.Subject.BOSCode,
            Name = subject.Subject.Name,
            Description = subject.Subject.Description,
            CodeGenScheme = subject.Subject.CodeGenScheme,
            NoOfSubgrids = subject.NoOfSubgrids,
            UnitValue = subject.Subject.UnitValue,
            Load = subject.Subject.Load,
            MaxClassSize = subject.MaxClassSize == 0 ? subject.Subject.MaxClassSize : subject.MaxClassSize,
            Gender = subject.Subject.Gender == null ? null : subject.Subject.Gender.Trim(),
            CorrespondingLines = subject.CorrespondingLines,
            SameStudents = subject.SameStudents,
            YearLevel = subject.Subject.YearLevel,
            SpareField1 = subject.Subject.SpareField1,
            SpareField2 = subject.Subject.SpareField2,
            OrderNo = subject.OrderNo == 0 ? subject.Subject.OrderNo : subject.OrderNo
        }; } }
    }
}
