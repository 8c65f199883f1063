/*
 * Represents a subject as used inside a student-options file by extending the database Subject
 * entity. The file-link row supplies IDs, subgrid count and overrides, while the linked Subject
 * supplies code, names and other defaults.
 */
using System;
using System.Linq.Expressions;
using Newtonsoft.Json;

namespace SelteRia.Model.StudentOptions
{
    /// <summary>
    /// FileID, SubjectID, Key and Projection are redeclared with new, so code holding this object
    /// through a Subject reference sees the base members, not these.
    /// </summary>
    public class SO_Subject : DBData.Primary.Model.Subject
    {
        public new int FileID { get; set; } = 0;
        public new int SubjectID { get; set; } = 0;
        public bool CorrespondingLines { get; set; } = false;
        public bool SameStudents { get; set; } = false;
        /// <summary>
        /// Hidden from Newtonsoft JSON in both directions.
        /// </summary>
        [JsonIgnore]
        public new Guid Key { get; set; } = Guid.Empty;
        /// <summary>
        /// ID is the link row's ID cast to int, and SubjectID is the linked subject's ID.
        /// MaxClassSize and OrderNo use the link row's value unless it is 0. For example, a link
        /// OrderNo of 0 with a subject OrderNo of 4 gives 4. Gender is trimmed when present.
        /// </summary>
        public static new Expression<Func<DBData.Primary.Model.SO_Subject, SO_Subject>> Projection =>
            subject => new SO_Subject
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
            };
    }
}
