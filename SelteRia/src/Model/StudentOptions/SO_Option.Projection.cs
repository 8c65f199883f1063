/*
 * Model for one option within a student-options file, plus an expression that builds it from the
 * database SO_Option entity. Scalar columns are copied, with SO_FileID and SO_SubjectID renamed.
 * Line joins and restrictions become plain line ID sequences, and prerequisites, classes and
 * subgrid constraints become nested model objects in the same expression. Unlike the option
 * mapping inside SO_File.FullProjection, this one also fills SubjectID and BOSCode.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.Generic;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Model.StudentOptions
{
    public class SO_Option
    {
        public long ID { get; set; } = 0;
        public int FileID { get; set; } = 0;
        public long SubjectID { get; set; } = 0;
        public string Code { get; set; } = null;
        public string BOSCode { get; set; } = null;
        public string Name { get; set; } = null;
        public int Subgrid { get; set; } = 0;
        public int ClassCount { get; set; } = 0;
        public int LineCount { get; set; } = 0;
        public int TeacherCount { get; set; } = 0;
        public bool AutoCreate { get; set; } = false;
        /// <summary>
        /// Has no initializer, so a new instance holds the enum's zero value until a projection
        /// sets it.
        /// </summary>
        public SO_PrerequisiteMode PrerequisiteMode { get; set; }
        public string LineConstraintNote { get; set; } = null;
        public string SubgridConstraintsNote { get; set; } = null;
        /// <summary>
        /// These five collections are null unless Projection or SO_File.FullProjection filled them.
        /// LineJoins and LineRestrictions hold only SO_LineID values, not line objects.
        /// </summary>
        public virtual IEnumerable<long> LineJoins { get; set; } = null;
        public virtual IEnumerable<long> LineRestrictions { get; set; } = null;
        public virtual IEnumerable<SO_Prerequisite> Prerequisites { get; set; } = null;
        public virtual IEnumerable<SO_Class> Classes { get; set; } = null;
        public virtual IEnumerable<SO_SubgridConstraint> SubgridConstraints { get; set; } = null;
        /// <summary>
        /// Each nested Select stays inside the expression, so the provider can translate the
        /// related rows together with the option. No ordering is applied to any of them.
        /// </summary>
        public static Expression<Func<DBData.Primary.Model.SO_Option, SO_Option>> Projection =>
            option => new SO_Option
            {
                ID = option.ID,
                FileID = option.SO_FileID,
                SubjectID = option.SO_SubjectID,
                Code = option.Code,
                BOSCode = option.BOSCode,
                Name = option.Name,
                Subgrid = option.Subgrid,
                ClassCount = option.ClassCount,
                LineCount = option.LineCount,
                TeacherCount = option.TeacherCount,
                AutoCreate = option.AutoCreate,
                PrerequisiteMode = option.PrerequisiteMode,
                LineConstraintNote = option.LineConstraintNote,
                SubgridConstraintsNote = option.SubgridConstraintsNote,
                LineJoins = option.LineJoins.Select(a => a.SO_LineID),
                LineRestrictions = option.LineRestrictions.Select(a => a.SO_LineID),
                Prerequisites = option.Prerequisites.Select(prerequisite => new SO_Prerequisite
                {
                    ID = prerequisite.ID,
                    PrerequisiteID = prerequisite.SO_PrerequisiteOptionID,
                    FileID = prerequisite.SO_PrerequisiteFileID
                }),
                Classes = option.Classes.Select(@class => new SO_Class
                {
                    ID = @class.ID,
                    FileID = @class.SO_FileID,
                    LineID = @class.SO_LineID,
                    SameID = @class.SameID,
                    Code = @class.Code,
                    Name = @class.Name,
                    RollClassCode = @class.RollClassCode,
                    TeacherCode = @class.TeacherCode,
                    RoomCode = @class.RoomCode,
                    LessonNo = @class.LessonNo,
                    Periods = @class.Periods,
                    MaximumClassSize = @class.MaximumClassSize,
                    TagLevel = @class.TagLevel,
                    Lock = @class.Lock
                }),
                SubgridConstraints = option.SubgridConstraints.Select(constraint => new SO_SubgridConstraint
                {
                    ID = constraint.ID,
                    FileID = constraint.SO_FileID,
                    Subgrid = constraint.Subgrid,
                    Minimum = constraint.Minimum,
                    Maximum = constraint.Maximum
                })
            };
    }
}
