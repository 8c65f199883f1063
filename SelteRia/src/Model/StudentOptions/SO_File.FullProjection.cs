/*
 * Holds the API-side shape of a student-options file and two expression trees that build it from
 * the database SO_File entity. They are expressions rather than compiled delegates, so a LINQ
 * provider can translate them inside a query's Select and read only the mapped columns. Projection
 * copies the file's own scalar columns, while FullProjection also builds the whole graph of links,
 * views, lines, subjects, options, constraints and students in one expression. Each static
 * property getter builds a new tree on every access.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Linq;
using Newtonsoft.Json;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Model.StudentOptions
{
    /// <summary>
    /// Only property initializers set the defaults. Until a projection fills an instance, its
    /// numbers are 0, its strings and nullable IDs are null, Key is Guid.Empty and both timestamps
    /// are DateTime.MinValue.
    /// </summary>
    public class SO_File
    {
        public int ID { get; set; } = 0;
        public int SchoolID { get; set; } = 0;
        /// <summary>
        /// CampusID and TermDatesID are assigned only by FullProjection. After Projection they
        /// remain null.
        /// </summary>
        public int? CampusID { get; set; } = null;
        public int? TermDatesID { get; set; } = null;
        public int? SOFID { get; set; } = null;
        /// <summary>
        /// Newtonsoft skips Key in both directions, so it is never written to or read from JSON.
        /// Only the projections fill it.
        /// </summary>
        [JsonIgnore]
        public Guid Key { get; set; } = Guid.Empty;
        public string Name { get; set; } = null;
        public int Year { get; set; } = 0;
        public int DefaultStudentUnits { get; set; } = 0;
        public int LinesProposed { get; set; } = 0;
        public int DefaultPeriods { get; set; } = 0;
        public int Subgrids { get; set; } = 0;
        public bool ShowHomeGroup { get; set; } = false;
        public string StudentSpareField1 { get; set; } = null;
        public string StudentSpareField2 { get; set; } = null;
        public string StudentSpareField3 { get; set; } = null;
        public string OptionSpareField1 { get; set; } = null;
        public string OptionSpareField2 { get; set; } = null;
        /// <summary>
        /// CreatedOn and EditedOn keep DateTime.MinValue until a projection copies the stored
        /// timestamps.
        /// </summary>
        public DateTime CreatedOn { get; set; } = DateTime.MinValue;
        public int CreatedBy { get; set; } = 0;
        public DateTime EditedOn { get; set; } = DateTime.MinValue;
        public int EditedBy { get; set; } = 0;
        /// <summary>
        /// The seven collections have no initializer. They are null unless FullProjection built the
        /// instance, so code that may receive a Projection result must check them before
        /// enumerating.
        /// </summary>
        public IEnumerable<SO_Link> Links { get; set; }
        /// <summary>
        /// Views built by FullProjection copy ID, FileID, View and Field but not OrderNo, which
        /// stays 0. SO_View.Projection does copy it.
        /// </summary>
        public IEnumerable<SO_View> Views { get; set; }
        public IEnumerable<SO_Line> Lines { get; set; }
        /// <summary>
        /// Subjects built by FullProjection do not assign Key, so it stays Guid.Empty.
        /// SO_Subject.Projection copies it from the linked Subject.
        /// </summary>
        public IEnumerable<SO_Subject> Subjects { get; set; }
        /// <summary>
        /// Options built by FullProjection flatten line joins and restrictions to line IDs and nest
        /// prerequisites, classes and subgrid constraints. SubjectID and BOSCode are not assigned
        /// there and stay 0 and null, whereas SO_Option.Projection copies both.
        /// </summary>
        public IEnumerable<SO_Option> Options { get; set; }
        /// <summary>
        /// Each constraint's Options collection is flattened to the IDs of its linked options,
        /// taken from SO_OptionID.
        /// </summary>
        public IEnumerable<SO_Constraint> Constraints { get; set; }
        /// <summary>
        /// Students built by FullProjection read YearLevel, RollClass, HomeGroup, House and Order
        /// from the linked Student record, while SO_Student.Projection reads them from the file's
        /// own student row. FileID, PreferredName, UnitsToAssign, LockLessons and the spare fields
        /// are not assigned here. Each preference and do-not-assign entry carries only option,
        /// class and, for preferences, preference number, so their ID and FileID stay 0.
        /// </summary>
        public IEnumerable<SO_Student> Students { get; set; }
        /// <summary>
        /// Lightweight mapping that copies the file's scalar columns only. CampusID and TermDatesID
        /// are not assigned and stay null, and every child collection stays null.
        /// </summary>
        public static Expression<Func<DBData.Primary.Model.SO_File, SO_File>> Projection =>
            file => new SO_File
            {
                ID = file.ID,
                SchoolID = file.SchoolID,
                SOFID = file.SOFID,
                Key = file.Key,
                Name = file.Name,
                Year = file.Year,
                DefaultStudentUnits = file.DefaultStudentUnits,
                DefaultPeriods = file.DefaultPeriods,
                LinesProposed = file.LinesProposed,
                Subgrids = file.Subgrids,
                ShowHomeGroup = file.ShowHomeGroup,
                StudentSpareField1 = file.StudentSpareField1,
                StudentSpareField2 = file.StudentSpareField2,
                StudentSpareField3 = file.StudentSpareField3,
                OptionSpareField1 = file.OptionSpareField1,
                OptionSpareField2 = file.OptionSpareField2,
                CreatedOn = file.CreatedOn,
                CreatedBy = file.CreatedBy,
                EditedOn = file.EditedOn,
                EditedBy = file.EditedBy
            };
        /// <summary>
        /// Describes the whole file graph in one expression; no child collection is ordered. For
        /// subjects, MaxClassSize and OrderNo use the file-level value unless it is 0, then fall
        /// back to the subject's own. For example, a file MaxClassSize of 0 with a subject value of
        /// 30 gives 30, while a file value of 25 gives 25. Gender strings are trimmed, and the null
        /// check keeps Trim from running on null. Student IsUser is true when any non-deleted user
        /// exists, and UserID is taken from the first such user with no ordering applied.
        /// </summary>
        public static Expression<Func<DBData.Primary.Model.SO_File, SO_File>> FullProjection =>
            file => new SO_File
            {
                ID = file.ID,
                SchoolID = file.SchoolID,
                CampusID = file.CampusID,
                TermDatesID = file.TermDatesID,
                SOFID = file.SOFID,
                Key = file.Key,
                Name = file.Name,
                Year = file.Year,
                DefaultStudentUnits = file.DefaultStudentUnits,
                LinesProposed = file.LinesProposed,
                DefaultPeriods = file.DefaultPeriods,
                Subgrids = file.Subgrids,
                ShowHomeGroup = file.ShowHomeGroup,
                StudentSpareField1 = file.StudentSpareField1,
                StudentSpareField2 = file.StudentSpareField2,
                StudentSpareField3 = file.StudentSpareField3,
                OptionSpareField1 = file.OptionSpareField1,
                OptionSpareField2 = file.OptionSpareField2,
                CreatedOn = file.CreatedOn,
                CreatedBy = file.CreatedBy,
                EditedOn = file.EditedOn,
                EditedBy = file.EditedBy,
                Links = file.Links.Select(link => new SO_Link
                {
                    ID = link.ID,
                    FileID = link.SO_FileID,
                    LinkID = link.SO_LinkID
                }),
                Views = file.Views.Select(view => new SO_View
                {
                    ID = view.ID,
                    FileID = view.SO_FileID,
                    View = view.View,
                    Field = view.Field
                }),
                Lines = file.Lines.Select(line => new SO_Line
                {
                    ID = line.ID,
                    FileID = line.SO_FileID,
                    Code = line.Code,
                    Name = line.Name,
                    Subgrid = line.Subgrid,
                    LineTagID = line.LineTagID,
                    OrderNo = line.OrderNo,
                    HasClasses = line.HasClasses
                }),
                Subjects = file.Subjects.Select(subject => new SO_Subject
                {
                    ID = (int)subject.ID,
                    FileID = subject.SO_FileID,
                    SubjectID = subject.SubjectID,
                    Code = subject.Subject.Code,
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
                }),
                Options = file.Options.Select(option => new SO_Option
                {
                    ID = option.ID,
                    FileID = option.SO_FileID,
                    Code = option.Code,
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
                }),
                Constraints = file.Constraints.Select(constraint => new SO_Constraint
                {
                    ID = constraint.ID,
                    FileID = constraint.SO_FileID,
                    Note = constraint.Note,
                    Type = constraint.Type,
                    Limit = constraint.Limit,
                    Options = constraint.Options.Select(a => a.SO_OptionID)
                }),
                Students = file.Students.Select(student => new SO_Student
                {
                    ID = (int)student.ID,
                    StudentID = student.StudentID,
                    PersonID = student.Student.PersonID,
                    Code = student.Student.Code,
                    BOSCode = student.Student.BOSCode,
                    FirstName = student.Student.Person.FirstName,
                    MiddleName = student.Student.Person.MiddleName,
                    LastName = student.Student.Person.LastName,
                    Gender = student.Student.Person.Gender == null ? null : student.Student.Person.Gender.Trim(),
                    YearLevel = student.Student.YearLevel,
                    RollClass = student.Student.RollClass,
                    HomeGroup = student.Student.HomeGroup,
                    House = student.Student.House,
                    Order = student.Student.Number,
                    IsUser = student.Student.Person.Users.Any(b => !b.IsDeleted),
                    UserID = student.Student.Person.Users.FirstOrDefault(b => !b.IsDeleted).UserID,
                    Emails = student.Student.Person.PersonEmailAddresses.Select(a => new EmailAddress
                    {
                        ID = a.EmailAddressID,
                        Primary = a.EmailAddress.Primary,
                        Address = a.EmailAddress.Address
                    }),
                    Addresses = student.Student.Person.PersonAddresses.Select(a => new StreetAddress
                    {
                        ID = a.AddressID,
                        Line1 = a.Address.Line1,
                        Line2 = a.Address.Line2,
                        City = a.Address.City,
                        State = a.Address.State,
                        Country = a.Address.Country,
                        Postcode = a.Address.Postcode
                    }),
                    Numbers = student.Student.Person.PersonNumbers.Select(a => new PhoneNumber
                    {
                        ID = a.NumberID,
                        Type = (NORLAVEX_Number.NumberType)a.Number.Type,
                        Number = a.Number.PhoneNumber
                    }),
                    Preferences = student.Preferences.Select(a => new SO_Preference
                    {
                        OptionID = a.SO_OptionID,
                        ClassID = a.SO_ClassID,
                        PreferenceNo = a.PreferenceNo
                    }),
                    DoNotAssigns = student.DoNotAssigns.Select(a => new SO_DoNotAssign
                    {
                        OptionID = a.SO_OptionID,
                        ClassID = a.SO_ClassID,
                    })
                })
            };
    }
}
