/*
 * Extends the Subject database model with the per-file columns of a WP_Subject record. It supplies
 * a query projection that fills both sets of fields in one step. For subgrid count, unit value and
 * subject value, the projection takes the WP_Subject value and falls back to the base subject's
 * value when it is null. Every other subject field comes straight from the linked subject, and the
 * gender is trimmed. FileID, Subgrid, CapPreferences and HasPreferences are left at their defaults
 * by the projection, so they are set elsewhere or stay empty.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using SelteRia.DBData.Primary.Model;
using WP_Subject_Data = SelteRia.DBData.Primary.Model.WP_Subject;
using Subject_Data = SelteRia.DBData.Primary.Model.Subject;

namespace SelteRia.Model.WebPreferences
{
    public class WP_Subject : Subject_Data
    {
        public long ID { get; set; }
        public int FileID { get; set; }
        public int SubjectID { get; set; }
        public bool AppendCap { get; set; }
        public bool GroupCap { get; set; }
        public int CapCount { get; set; }
        public int CapType { get; set; }
        public int Subgrid { get; set; }
        public bool Status { get; set; }
        public IEnumerable<WP_SubjectPreferences> CapPreferences { get; set; }

        /// <summary>
        /// Returned as an expression tree so that a LINQ provider can translate it into the query.
        /// Each access builds a new expression. A null gender stays null instead of being trimmed,
        /// and the record's long ID passes through an int cast before it is stored in the long ID.
        /// </summary>
        public static Expression<Func<WP_Subject_Data, WP_Subject>> Projection
        {
            get
            {
                return subject => new WP_Subject
                {
                    ID = (int)subject.ID,
                    SubjectID = subject.SubjectID,
                    Code = subject.Subject.Code,
                    Key = subject.Subject.Key,
                    BOSCode = subject.Subject.BOSCode,
                    Name = subject.Subject.Name,
                    Description = subject.Subject.Description,
                    NoOfSubgrids = subject.NoOfSubgrids ?? subject.Subject.NoOfSubgrids,
                    UnitValue = subject.UnitValue ?? subject.Subject.UnitValue,
                    SubjectValue = subject.SubjectValue ?? subject.Subject.SubjectValue,
                    Load = subject.Subject.Load,
                    MaxClassSize = subject.Subject.MaxClassSize,
                    Gender = subject.Subject.Gender == null ? null : subject.Subject.Gender
                        .Trim(),
                    AllowGenderBreaches = subject.Subject.AllowGenderBreaches,
                    AllowPrerequisiteBreaches = subject.Subject.AllowPrerequisiteBreaches,
                    AppendCap = subject.AppendCap,
                    CapCount = subject.CapCount,
                    CapType = subject.CapType,
                    GroupCap = subject.GroupCap,
                    OrderNo = subject.Subject.OrderNo,
                    Status = subject.Status,
                    YearLevel = subject.Subject.YearLevel
                };
            }
        }

        /// <summary>
        /// Needed by the projection's object initializer; it leaves every property at its default.
        /// </summary>
        public WP_Subject() { }

        /// <summary>
        /// True when a student's preference names this subject; set by the subject list.
        /// </summary>
        public bool HasPreferences { get; set; }
    }
}
