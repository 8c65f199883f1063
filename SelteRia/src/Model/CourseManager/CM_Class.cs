using System.Collections.Generic;
using System.Linq;
using SelteRia.DBData.Primary.Model;


namespace SelteRia.Model.CourseManager
{
    /// <summary>
    /// A CourseManager Class.
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public class CM_Class
    {

        /// <summary>
        /// A unique identifier in the system.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public long ID { get; set; }

        /// <summary>
        /// The ID of the Course Manager file in which the Course Manager class exists.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public int FileID { get; set; }

        /// <summary>
        /// The code of the class.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public string Code { get; set; }

        /// <summary>
        /// The name of the class.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public string Name { get; set; }

        /// <summary>
        /// The IDs of each student who is in the class.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public IEnumerable<long> Students { get; set; }

        /// <summary>
        /// The Course Manager timetable lessons that are related to the class.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public IEnumerable<CM_Lesson> Lessons { get; set; }

        /// <summary>
        /// The UTC date in which the Course Manager class was created.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public System.DateTime CreatedOn { get; set; }

        /// <summary>
        /// The ID of the user who created the Course Manager class.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public int CreatedBy { get; set; }

        /// <summary>
        /// The UTC date in which the Course Manager class was last modified.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public System.DateTime EditedOn { get; set; }

        /// <summary>
        /// The ID of the user who last modified the Course Manager class.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public int EditedBy { get; set; }

        /// <summary>
        /// The UTC date in which the Course Manager class was recycled, null if still active.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public System.DateTime? RecycledOn { get; set; }

        /// <summary>
        /// The ID of the user who recycled the Course Manager class, null if still active.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public int? RecycledBy { get; set; }



        /// <summary>
        /// Initializes a new instance of the <see cref="CM_Class" /> class.
        /// </summary>
        public CM_Class() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="CM_Class" /> class from the SelteRia layer.
        /// </summary>
        /// <param name="data">The Course Manager class data object.</param>
        /// <param name="students">The Course Manager class student data objects.</param>
        /// <param name="lessons">The Course Manager lesson data objects.</param>
        public CM_Class(DBData.Primary.Model.CM_Class data, IEnumerable<DBData.Primary.Model.CM_ClassStudent> students, IEnumerable<DBData.Primary.Model.CM_Lesson> lessons)
        {
            this.ID = data.ID;
            this.FileID = data.CM_FileID;
            this.Code = data.Code;
            this.Name = data.Name;

            // Student rows with no WP_StudentID are left out, so Students can be shorter than the
            // rows passed in. The query is deferred and runs again on each enumeration of
            // Students, against whatever the source sequence holds at that moment.
            this.Students = students.Where(a => a.WP_StudentID.HasValue).Select(a => a.WP_StudentID.Value);
            // Deferred as well: each enumeration of Lessons builds new CM_Lesson objects, so edits
            // made to one enumeration's objects are lost on the next.
            this.Lessons = lessons.Select(a => new CM_Lesson(a));

            // The audit dates are only relabelled as UTC, not converted.
            this.CreatedOn = System.DateTime.SpecifyKind(data.CreatedOn, System.DateTimeKind.Utc);
            this.CreatedBy = data.CreatedBy;
            this.EditedOn = System.DateTime.SpecifyKind(data.EditedOn, System.DateTimeKind.Utc);
            this.EditedBy = data.EditedBy;
            this.RecycledOn = data.RecycledOn == null ? null : System.DateTime.SpecifyKind(data.RecycledOn.Value, System.DateTimeKind.Utc);
            this.RecycledBy = data.RecycledBy;
        }
    }

    /// <summary>
    /// A Course Manager file.
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public class CM_Composite
    {
        /// <summary>
        /// A unique identifier in the system.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public System.Guid CompositeId { get; set; }

        /// <summary>
        /// The ID of the school in which the Course Manager file exists.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public int SchoolID { get; set; }

        /// <summary>
        /// The Wisepath file name.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public string FileName { get; set; }

        /// <summary>
        /// Read through Load from the ClassCode column; no rule on its format is applied here.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public string ClassCode { get; set; }

        /// <summary>
        /// Copied from the Subgrid column by Load; its range is not checked in this class.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public int Subgrid { get; set; }

        /// <summary>
        /// Copied from the Capacity column by Load; zero and negative values pass through
        /// unchecked.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public int Capacity { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="CM_Composite" /> class.
        /// </summary>
        public CM_Composite() { }

        /// <summary>
        /// An expression tree rather than a compiled delegate, so Entity Framework Core can
        /// translate the projection into the query. Members added to it must map to columns, or the
        /// query cannot be translated.
        /// </summary>
        public static System.Linq.Expressions.Expression<System.Func<DBData.Primary.Model.CM_Composite, CM_Composite>> Load
        {
            get
            {
                // Only the listed columns are read; FileName is taken from WP_FileName, not from a
                // FileName column.
                return (a) => new CM_Composite()
                {
                    CompositeId = a.CompositeId,
                    SchoolID = a.SchoolID,
                    FileName = a.WP_FileName,
                    ClassCode = a.ClassCode,
                    Subgrid = a.Subgrid,
                    Capacity = a.Capacity
                };
            }
        }

        /// <summary>
        /// The preference file and class the composite is matched to, and that class's student counts.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public int FileId { get; set; }
        [System.Runtime.Serialization.DataMember]
        public long ClassId { get; set; }
        [System.Runtime.Serialization.DataMember]
        public int TotalStudentCount { get; set; }
        [System.Runtime.Serialization.DataMember]
        public int MaleStudentCount { get; set; }
        [System.Runtime.Serialization.DataMember]
        public int FemaleStudentCount { get; set; }
    }

    /// <summary>
    /// A Course Manager file.
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public class CM_CompositeDigest
    {
        /// <summary>
        /// A unique identifier in the system.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public System.Guid CompositeId { get; set; }

        /// <summary>
        /// The Wisepath class name.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public string FileName { get; set; }

        /// <summary>
        /// The Wisepath class subject name.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public string SubjectName { get; set; }

        /// <summary>
        /// No mapping is shown here; the caller that builds the digest fills this and the fields
        /// below.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public string Code { get; set; }

        /// <summary>
        /// Filled by the caller; no range is checked in this class.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public int Subgrid { get; set; }

        /// <summary>
        /// Filled by the caller; no link to Subgrid is enforced here.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public bool MultiSubgrid { get; set; }

        /// <summary>
        /// Filled by the caller and may be null.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public string TeacherCode { get; set; }

        /// <summary>
        /// Filled by the caller and may be null.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public string RoomCode { get; set; }

        /// <summary>
        /// Filled by the caller; it is not checked against Males plus Females here.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public int Actual { get; set; }

        /// <summary>
        /// Filled by the caller; no range is checked here.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public int Males { get; set; }

        /// <summary>
        /// Filled by the caller; no range is checked here.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public int Females { get; set; }

        /// <summary>
        /// Null when no value was supplied by the caller.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public int? TagLevel { get; set; }

        /// <summary>
        /// Null when no value was supplied by the caller.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public int? SameLevel { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="CM_CompositeDigest" /> class.
        /// </summary>
        public CM_CompositeDigest() { }

        /// <summary>
        /// The school, preference file and class the composite is matched to, and its capacity.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public int SchoolID { get; set; }
        [System.Runtime.Serialization.DataMember]
        public int FileId { get; set; }
        [System.Runtime.Serialization.DataMember]
        public long ClassId { get; set; }
        [System.Runtime.Serialization.DataMember]
        public int Capacity { get; set; }
    }

    /// <summary>
    /// A CourseManager Day.
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public class CM_Day
    {
        /// <summary>
        /// A unique identifier in the system.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public long ID { get; set; }

        /// <summary>
        /// The ID of the Course Manager file in which the Course Manager day exists.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public int FileID { get; set; }

        /// <summary>
        /// The name of the day.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public string Name { get; set; }

        /// <summary>
        /// The number of the day in the line order of the Course Manager file.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public int Number { get; set; }

        /// <summary>
        /// The periods associated to the Course Manager day.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public IEnumerable<CM_Period> Periods { get; set; }

        /// <summary>
        /// The UTC date in which the Course Manager day was created.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public System.DateTime CreatedOn { get; set; }

        /// <summary>
        /// The ID of the user who created the Course Manager day.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public int CreatedBy { get; set; }

        /// <summary>
        /// The UTC date in which the Course Manager day was last modified.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public System.DateTime EditedOn { get; set; }

        /// <summary>
        /// The ID of the user who last modified the Course Manager day.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public int EditedBy { get; set; }

        /// <summary>
        /// The UTC date in which the Course Manager day was recycled, null if still active.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public System.DateTime? RecycledOn { get; set; }

        /// <summary>
        /// The ID of the user who recycled the Course Manager day, null if still active.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public int? RecycledBy { get; set; }



        /// <summary>
        /// Initializes a new instance of the <see cref="CM_Day" /> class.
        /// </summary>
        public CM_Day() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="CM_Day" /> class from the SelteRia layer.
        /// </summary>
        /// <param name="data">The Course Manager day data object.</param>
        /// <param name="periods">The Course Manager day period data objects.</param>
        public CM_Day(DBData.Primary.Model.CM_Day data, IEnumerable<DBData.Primary.Model.CM_Period> periods)
        {
            // A null data object throws here; there is no guard.
            this.ID = data.ID;
            this.FileID = data.CM_FileID;
            this.Name = data.Name;
            this.Number = data.Number;

            // The periods are expected to be already filtered to this day; this is deferred and
            // re-creates the CM_Period objects on every enumeration.
            this.Periods = periods.Select(a => new CM_Period(a));

            // Marked as UTC without shifting the clock time.
            this.CreatedOn = System.DateTime.SpecifyKind(data.CreatedOn, System.DateTimeKind.Utc);
            this.CreatedBy = data.CreatedBy;
            this.EditedOn = System.DateTime.SpecifyKind(data.EditedOn, System.DateTimeKind.Utc);
            this.EditedBy = data.EditedBy;
            // The null case stays null, which means the day is still active.
            this.RecycledOn = data.RecycledOn == null ? null : System.DateTime.SpecifyKind(data.RecycledOn.Value, System.DateTimeKind.Utc);
            this.RecycledBy = data.RecycledBy;
        }
    }

    /// <summary>
    /// A Course Manager file.
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public class CM_File
    {
        /// <summary>
        /// The data of the DataObject (wrapped).
        /// </summary>
        private DBData.Primary.Model.CM_File file;

        /// <summary>
        /// Gets the raw data object from the SelteRia layer.
        /// Can be used for general use but should only be updated by TDS_Functions.
        /// </summary>
        internal DBData.Primary.Model.CM_File FileData
        {
            // Only the file's own columns are copied back; Days, Teachers, Rooms, Classes, Lessons
            // and Links are never written through this getter.
            get
            {
                // Creating the data object here turns HasData true from then on.
                if (this.file == null) { this.file = new DBData.Primary.Model.CM_File(); }

                // An unsaved file hands out Id zero here, which RefreshIDs later replaces with the
                // stored value.
                this.file.ID = this.ID;
                this.file.SchoolID = this.SchoolID;
                this.file.Code = this.Code;
                this.file.Name = this.Name;
                this.file.CreatedOn = this.CreatedOn;
                this.file.CreatedBy = this.CreatedBy;
                this.file.EditedOn = this.EditedOn;
                this.file.EditedBy = this.EditedBy;
                // Null recycle values are copied, so a restored file clears its recycle marks on
                // the entity.
                this.file.RecycledOn = this.RecycledOn;
                this.file.RecycledBy = this.RecycledBy;

                // The same cached instance is returned on every read.
                return this.file;
            }
        }

        /// <summary>
        /// Checks if the DataObject is assigned.
        /// </summary>
        internal bool HasData
        {
            // False only until FileData is first read or a loading constructor has run.
            get { return this.file != null; }
        }

        /// <summary>
        /// A unique identifier in the system.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public int ID { get; protected internal set; }

        /// <summary>
        /// The ID of the school in which the Course Manager file exists.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public int SchoolID { get; set; }

        /// <summary>
        /// The code of the file.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public string Code { get; set; }

        /// <summary>
        /// The name of the file.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public string Name { get; set; }

        /// <summary>
        /// The Course Manager days that are related to the file.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public IEnumerable<CM_Day> Days { get; set; }

        /// <summary>
        /// The Course Manager teachers that are related to the file.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public IEnumerable<CM_Teacher> Teachers { get; set; }

        /// <summary>
        /// The Course Manager rooms that are related to the file.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public IEnumerable<CM_Room> Rooms { get; set; }

        /// <summary>
        /// The Course Manager classes that are related to the file.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public IEnumerable<CM_Class> Classes { get; set; }

        /// <summary>
        /// The Course Manager timetable lessons that are related to the file.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public IEnumerable<CM_Lesson> Lessons { get; set; }

        /// <summary>
        /// The Course Manager to Wisepath Class links that are related to the file.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public IEnumerable<CM_Link> Links { get; set; }

        /// <summary>
        /// The UTC date in which the Course Manager file was created.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public System.DateTime CreatedOn { get; protected internal set; }

        /// <summary>
        /// The ID of the user who created the Course Manager file.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public int CreatedBy { get; protected internal set; }

        /// <summary>
        /// The UTC date in which the Course Manager file was last modified.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public System.DateTime EditedOn { get; protected internal set; }

        /// <summary>
        /// The ID of the user who last modified the Course Manager file.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public int EditedBy { get; protected internal set; }

        /// <summary>
        /// The UTC date in which the Course Manager file was recycled, null if still active.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public System.DateTime? RecycledOn { get; protected internal set; }

        /// <summary>
        /// The ID of the user who recycled the Course Manager file, null if still active.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public int? RecycledBy { get; protected internal set; }



        /// <summary>
        /// Initializes a new instance of the <see cref="CM_File" /> class.
        /// </summary>
        public CM_File() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="CM_File" /> class from the SelteRia layer.
        /// </summary>
        /// <param name="file">The Course Manager file data object.</param>
        public CM_File(DBData.Primary.Model.CM_File file)
        {
            // This constructor leaves every child collection null, so callers must check before
            // enumerating them.
            this.ID = file.ID;
            this.SchoolID = file.SchoolID;
            this.Code = file.Code;
            this.Name = file.Name;
            // Only relabelled as UTC, not converted.
            this.CreatedOn = System.DateTime.SpecifyKind(file.CreatedOn, System.DateTimeKind.Utc);
            this.CreatedBy = file.CreatedBy;
            this.EditedOn = System.DateTime.SpecifyKind(file.EditedOn, System.DateTimeKind.Utc);
            this.EditedBy = file.EditedBy;
            // The null case stays null, which means the file is still active.
            this.RecycledOn = file.RecycledOn == null ? null : System.DateTime.SpecifyKind(file.RecycledOn.Value, System.DateTimeKind.Utc);
            this.RecycledBy = file.RecycledBy;

            // Keeping the loaded entity lets a later save through FileData update the same object.
            this.file = file;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CM_File" /> class from the SelteRia layer.
        /// </summary>
        /// <param name="file">The Course Manager file data object.</param>
        /// <param name="links">The Course Manager file link data objects.</param>
        public CM_File(DBData.Primary.Model.CM_File file, IEnumerable<DBData.Primary.Model.CM_FileWPFile> links)
        {
            // Only Links is filled here; Days, Teachers, Rooms, Classes and Lessons stay null.
            this.ID = file.ID;
            this.SchoolID = file.SchoolID;
            this.Code = file.Code;
            this.Name = file.Name;
            // Only relabelled as UTC, not converted.
            this.CreatedOn = System.DateTime.SpecifyKind(file.CreatedOn, System.DateTimeKind.Utc);
            this.CreatedBy = file.CreatedBy;
            this.EditedOn = System.DateTime.SpecifyKind(file.EditedOn, System.DateTimeKind.Utc);
            this.EditedBy = file.EditedBy;
            // The null case stays null, which means the file is still active.
            this.RecycledOn = file.RecycledOn == null ? null : System.DateTime.SpecifyKind(file.RecycledOn.Value, System.DateTimeKind.Utc);
            this.RecycledBy = file.RecycledBy;

            // Deferred, so each enumeration builds new CM_Link objects.
            this.Links = links.Select(a => new CM_Link(a));

            // Keeping the loaded entity lets a later save through FileData update the same object.
            this.file = file;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CM_File" /> class from the SelteRia layer.
        /// </summary>
        /// <param name="file">The Course Manager file data object.</param>
        /// <param name="days">The Course Manager day data objects.</param>
        /// <param name="periods">The Course Manager day period data objects.</param>
        /// <param name="teachers">The Course Manager teacher data objects.</param>
        /// <param name="rooms">The Course Manager room data objects.</param>
        /// <param name="classes">The Course Manager class data objects.</param>
        /// <param name="lessons">The Course Manager lesson data objects.</param>
        /// <param name="classStudents">The Course Manager class student data objects.</param>
        /// <param name="links">The Course Manager file link data objects.</param>
        public CM_File(DBData.Primary.Model.CM_File file, IEnumerable<DBData.Primary.Model.CM_Day> days, IEnumerable<DBData.Primary.Model.CM_Period> periods, IEnumerable<DBData.Primary.Model.CM_Teacher> teachers, IEnumerable<DBData.Primary.Model.CM_Room> rooms, IEnumerable<DBData.Primary.Model.CM_Class> classes, IEnumerable<DBData.Primary.Model.CM_Lesson> lessons, IEnumerable<DBData.Primary.Model.CM_ClassStudent> classStudents, IEnumerable<DBData.Primary.Model.CM_FileWPFile> links)
        {
            // This is the only constructor that fills Days, Teachers, Rooms and Classes. Lessons
            // is never set, so file-level lessons are reached only through each class.
            this.ID = file.ID;
            this.SchoolID = file.SchoolID;
            this.Code = file.Code;
            this.Name = file.Name;
            // Only relabelled as UTC, not converted.
            this.CreatedOn = System.DateTime.SpecifyKind(file.CreatedOn, System.DateTimeKind.Utc);
            this.CreatedBy = file.CreatedBy;
            this.EditedOn = System.DateTime.SpecifyKind(file.EditedOn, System.DateTimeKind.Utc);
            this.EditedBy = file.EditedBy;
            // The null case stays null, which means the file is still active.
            this.RecycledOn = file.RecycledOn == null ? null : System.DateTime.SpecifyKind(file.RecycledOn.Value, System.DateTimeKind.Utc);
            this.RecycledBy = file.RecycledBy;

            // Each day's periods are picked by CM_DayID and each class's students and lessons by
            // CM_ClassID. All of this is deferred and scans the full lists once per day or class
            // on every enumeration: with 10 days and 400 periods that is 4,000 comparisons each
            // time Days is read.
            this.Days = days.Select(a => new CM_Day(a, periods.Where(b => b.CM_DayID == a.ID)));
            this.Teachers = teachers.Select(a => new CM_Teacher(a));
            this.Rooms = rooms.Select(a => new CM_Room(a));
            // A lesson whose CM_ClassID matches no class in the list is never reached.
            this.Classes = classes.Select(a => new CM_Class(a, classStudents.Where(b => b.CM_ClassID == a.ID), lessons.Where(b => b.CM_ClassID == a.ID)));
            // Deferred, so each enumeration builds new CM_Link objects.
            this.Links = links.Select(a => new CM_Link(a));

            // Keeping the loaded entity lets a later save through FileData update the same object.
            this.file = file;
        }

        /// <summary>
        /// Refreshes the Course Manager file's IDs after a save.
        /// </summary>
        internal void RefreshIDs()
        {
            // Throws if neither FileData nor a loading constructor has set the data object before
            // the save.
            this.ID = this.file.ID;
        }
    }

    /// <summary>
    /// A CourseManager Lesson.
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public class CM_Lesson
    {

        /// <summary>
        /// A unique identifier in the system.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public long ID { get; set; }

        /// <summary>
        /// The ID of the Course Manager file in which the Course Manager lesson exists.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public int FileID { get; set; }

        /// <summary>
        /// The related class ID of the Course Manager lesson from a Course Manager file.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public long CMClassID { get; set; }

        /// <summary>
        /// The related class ID of the Course Manager lesson from Wisepath.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public long? WPClassID { get; set; }

        /// <summary>
        /// The related period ID of the Course Manager lesson.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public long? PeriodID { get; set; }

        /// <summary>
        /// The related teacher ID of the Course Manager lesson.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public long? TeacherID { get; set; }

        /// <summary>
        /// The related room ID for the Course Manager timetable lesson.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public long? RoomID { get; set; }

        /// <summary>
        /// The order number of the Course Manager lesson.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public int Order { get; set; }

        /// <summary>
        /// The UTC date in which the Course Manager lesson was created.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public System.DateTime CreatedOn { get; set; }

        /// <summary>
        /// The ID of the user who created the Course Manager lesson.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public int CreatedBy { get; set; }

        /// <summary>
        /// The UTC date in which the Course Manager lesson was last modified.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public System.DateTime EditedOn { get; set; }

        /// <summary>
        /// The ID of the user who last modified the Course Manager lesson.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public int EditedBy { get; set; }

        /// <summary>
        /// The UTC date in which the Course Manager lesson was recycled, null if still active.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public System.DateTime? RecycledOn { get; set; }

        /// <summary>
        /// The ID of the user who recycled the Course Manager lesson, null if still active.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public int? RecycledBy { get; set; }



        /// <summary>
        /// Initializes a new instance of the <see cref="CM_Lesson" /> class.
        /// </summary>
        public CM_Lesson() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="CM_Lesson" /> class from the SelteRia layer.
        /// </summary>
        /// <param name="data">The Course Manager lesson data object.</param>
        public CM_Lesson(DBData.Primary.Model.CM_Lesson data)
        {
            // A null data object throws here; there is no guard.
            this.ID = data.ID;
            this.FileID = data.CM_FileID;
            this.CMClassID = data.CM_ClassID;
            // WPClassID, PeriodID, TeacherID and RoomID may each be null, so a lesson can lack any
            // of these links.
            this.WPClassID = data.WP_ClassID;
            this.PeriodID = data.CM_PeriodID;
            this.Order = data.Order;
            this.TeacherID = data.CM_TeacherID;
            this.RoomID = data.CM_RoomID;
            // Only relabelled as UTC, not converted.
            this.CreatedOn = System.DateTime.SpecifyKind(data.CreatedOn, System.DateTimeKind.Utc);
            this.CreatedBy = data.CreatedBy;
            this.EditedOn = System.DateTime.SpecifyKind(data.EditedOn, System.DateTimeKind.Utc);
            this.EditedBy = data.EditedBy;
            // The null case stays null, which means the lesson is still active.
            this.RecycledOn = data.RecycledOn == null ? null : System.DateTime.SpecifyKind(data.RecycledOn.Value, System.DateTimeKind.Utc);
            this.RecycledBy = data.RecycledBy;
        }
    }

    /// <summary>
    /// A CourseManager File to a Wisepath File Link.
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public class CM_Link
    {

        /// <summary>
        /// The ID of the Course Manager file.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public int CMFileID { get; set; }

        /// <summary>
        /// The ID of the Wisepath file.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public int? WPFileID { get; set; }

        /// <summary>
        /// The serlialized line details of the Course Manager file.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public string Lines { get; set; }



        /// <summary>
        /// Initializes a new instance of the <see cref="CM_Link" /> class.
        /// </summary>
        public CM_Link() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="CM_Link" /> class from the SelteRia layer.
        /// </summary>
        /// <param name="data">The Course Manager link data object.</param>
        public CM_Link(DBData.Primary.Model.CM_FileWPFile data)
        {
            // A null data object throws here; there is no guard.
            this.CMFileID = data.CM_FileID;
            // A null value means the file has no linked Wisepath file.
            this.WPFileID = data.WP_FileID;
            // Lines is kept as the stored string and is not parsed in this class.
            this.Lines = data.Lines;
        }
    }
}
