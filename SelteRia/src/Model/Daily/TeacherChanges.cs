/*
 * Defines the data shapes for a teacher-change listing: a row type for a lesson, yard duty or
 * activity change, a per-teacher bucket of such rows, display settings with visibility flags, and
 * student and composite class details attached to a row. TeacherChangesInfoCollection ties them
 * together. It is seeded with one entry per teacher detail, rows are appended by teacher code
 * through AddTeacherPeriodCode, and Finalise then sorts each teacher's rows by Set and then
 * TimeframeOrderNo. Apart from that collection, the types carry data with no logic beyond defaults
 * and one field copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace SelteRia.Model.Daily
{
    /// <summary>
    /// Reduced teacher entry; the constructor sets Order to 0 and the strings to empty so none is
    /// null on a new instance, while ID stays null.
    /// </summary>
    public class TeacherChangeCodeDetail
    {
        public int? Order { get; set; }
        public string Code { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public int? ID { get; set; }
        
        public TeacherChangeCodeDetail()
        {
            Order = 0;
            Code = "";
            FirstName = "";
            LastName = "";
        }
    }

    public class TeacherChangeCodeDetails
    {
        /// <summary>
        /// Numbering starts at 1, so an unset int value of 0 matches no member.
        /// </summary>
        public enum CodeType
        {
            [EnumMember]
            LESSONCANCELLATION = 1,
            [EnumMember]
            YARDDUTYCANCELLATION = 2,
            [EnumMember]
            LESSONREPLACEMENT = 3,
            [EnumMember]
            YARDDUTYREPLACEMENT = 4,
            [EnumMember]
            ACTIVITYREPLACEMENT = 5
        }

        /// <summary>
        /// Copies the five identity fields into a TeacherChangeCodeDetail; the int ID widens to
        /// int?, so the result always has an ID, which is 0 when none was set.
        /// </summary>
        public TeacherChangeCodeDetail ToCodeDetails()
        {
            return new TeacherChangeCodeDetail { ID = ID, Code = Code, FirstName = FirstName, LastName = LastName, Order = Order };
        }

        /// <summary>
        /// Stored as a plain int, so a CodeType member needs an explicit cast to be assigned or
        /// compared here.
        /// </summary>
        public int Type { get; set; }

        /// <summary>
        /// First sort key used by TeacherChangesInfoCollection.Finalise; TimeframeOrderNo is the
        /// second.
        /// </summary>
        public int Set { get; set; }

        // PERIOD
        public string PeriodCode { get; set; }

        public string PeriodName { get; set; }
                
        // ROOM
        public string RoomCode { get; set; }
        public string RoomName { get; set; }

        //CLASS INFORMATION
        public string ClassCode { get; set; }
        public string ClassName { get; set; }
        public int ClassId { get; set; }

        // LESSON CANCELLATION REASON
        public string CancellationReasonCode { get; set; }
        public string CancellationReasonName { get; set; }

        // YARDAREA
        public string YardAreaCode { get; set; }
        public string YardAreaName { get; set; }

        // YARDDUTY TIME
        public string YardDutyTimeCode { get; set; }
        public string YardDutyTimeName { get; set; }

        // LOAD
        public string Load { get; set; }

        // ABSENT TEACHER INFORMATION
        public string AbsentTeacherFirstName { get; set; }
        public string AbsentTeacherMiddleName { get; set; }
        public string AbsentTeacherLastName { get; set; }
        public string AbsentTeacherCode { get; set; }
        
        // ROLL CLASS INFORMATION
        public string RollClassCode { get; set; }
        public string RollClassName { get; set; }

        //	TEACHER ABSENCE REASON
        public string AbsenceReasonCode { get; set; }
        public string AbsenceReasonName { get; set; }        

        // TEACHER LOAD
        public string TeacherLoad { get; set; }

        // COUNT
        public string Count { get; set; }

        // NOTE
        public string Note { get; set; }

        // STUDENTLIST
        public IEnumerable<TeacherChangeStudentDetails> StudentList { get; set; }

        /// <summary>
        /// Like StudentList, this is not initialised, so it is null until assigned.
        /// </summary>
        public IEnumerable<TeacherChangeCompositeDetails> CompositeClasses { get; set; }

        public bool IsComposite { get; set; }

        // ACTIVITY INFORMATION
        public string ActivityName { get; set; }
        public string ActivityCode { get; set; }

        public bool IsYardDuty { get; set; }

        /// <summary>
        /// Order, Code, FirstName, LastName and ID are the fields ToCodeDetails copies; Code is
        /// also the key the collection matches teachers on.
        /// </summary>
        public int Order { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string FirstName { get; set; }
        public string MiddleName { get; set; }
        public string LastName { get; set; }
        public bool? Available { get; set; }
        public string ItemCode { get; set; }
        public int ID { get; set; }
        public int ArchiveTeacherID { get; set; }
        public string FamilyName { get; set; }
        public bool IsEmergency { get; set; }
        public bool PrimaryLesson { get; set; }
        /// <summary>
        /// Second sort key in Finalise, ordering rows that share the same Set.
        /// </summary>
        public int TimeframeOrderNo { get; set; }
        
    }

    public class TeacherChangeCompositeDetails
    {
        public int ID { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// Serialized settings holding one string per column or section and one flag per optional
    /// column.
    /// </summary>
    [DataContract]
    public class TeacherChangesDisplaySettings
    {
        [DataMember]
        public string Period { get; set; }

        [DataMember]
        public string YardDutyTime { get; set; }

        [DataMember]
        public string Class { get; set; }

        [DataMember]
        public string Activity { get; set; }

        [DataMember]
        public string Room { get; set; }

        [DataMember]
        public string YardArea { get; set; }

        [DataMember]
        public string Teacher { get; set; }

        [DataMember]
        public string AbsenceReason { get; set; }

        [DataMember]
        public string CancellationReason { get; set; }

        [DataMember]
        public string Composites { get; set; }

        [DataMember]
        public string StudentList { get; set; }

        [DataMember]
        public string Cancellations { get; set; }

        [DataMember]
        public DateTime Date { get; set; }

        [DataMember]
        public bool IsLoadVisible { get; set; }

        [DataMember]
        public bool IsAbsenceReasonVisible { get; set; }

        [DataMember]
        public bool IsTeacherLoadVisible { get; set; }

        [DataMember]
        public bool IsCountVisible { get; set; }

        [DataMember]
        public bool IsNoteVisible { get; set; }

        [DataMember]
        public bool IsCancellationReasonVisible { get; set; }

        [DataMember]
        public bool IsRollClassVisible { get; set; }

    }

    /// <summary>
    /// One teacher's entry: TeacherDetails identifies the teacher, matched by its Code in the
    /// collection, and Changes holds that teacher's rows.
    /// </summary>
    public class TeacherChangesInfo
    {
        public TeacherChangeCodeDetails TeacherDetails { get; set; }

        public List<TeacherChangeCodeDetails> Changes { get; set; }

        public int ID { get; set; }

        public string EmailBody { get; set; }

        /// <summary>
        /// Leaves TeacherDetails and Changes null; an entry built this way needs both set before it
        /// is looked up, given rows or finalised.
        /// </summary>
        public TeacherChangesInfo()
        {
        }

        public TeacherChangesInfo(TeacherChangeCodeDetails teacherDetail)
        {
            TeacherDetails = teacherDetail; 
            // Starts with an empty list so rows can be appended straight away.
            Changes = new List<TeacherChangeCodeDetails>();
        }

    }

    public class TeacherChangesInfoCollection : List<TeacherChangesInfo>
    {
        public TeacherChangesInfoCollection()
        { }

        /// <summary>
        /// Adds one entry per element in input order, with no check for repeated codes.
        /// </summary>
        public TeacherChangesInfoCollection(IEnumerable<TeacherChangeCodeDetails> teachers)
        {
            foreach (var t in teachers)
                this.AddTeacher(t);
        }

        /// <summary>
        /// Keeps the given entries as they are and does not create Changes lists for them.
        /// </summary>
        public TeacherChangesInfoCollection(IEnumerable<TeacherChangesInfo> info) : base (info) { }

        /// <summary>
        /// Case-sensitive ordinal match on TeacherDetails.Code that returns the first match or
        /// null; an entry whose TeacherDetails or Code is null makes the scan throw when reached.
        /// </summary>
        public TeacherChangesInfo GetTeacher(string teacherCode)
        {
            return this.Where(p => p.TeacherDetails.Code.Equals(teacherCode)).FirstOrDefault();
        }

        /// <summary>
        /// Uses the same match rule as GetTeacher and stops at the first hit.
        /// </summary>
        public bool ContainsTeacher(string teacherCode)
        {
            return this.Where(p => p.TeacherDetails.Code.Equals(teacherCode)).Any();
        }

        /// <summary>
        /// Appends even when that code is already present; lookups then see only the first entry
        /// with it.
        /// </summary>
        public void AddTeacher(TeacherChangeCodeDetails teacherDetail)
        {
            TeacherChangesInfo t = new TeacherChangesInfo(teacherDetail);
            this.Add(t);
        }

        /// <summary>
        /// Appends the row to the first entry whose code matches; an unknown code leaves the
        /// collection unchanged and raises no error.
        /// </summary>
        public void AddTeacherPeriodCode(string teacherCode, TeacherChangeCodeDetails code)
        {
            if (this.ContainsTeacher(teacherCode))
            {
                var n = this.Where(p => p.TeacherDetails.Code.Equals(teacherCode)).FirstOrDefault();
                if (n != null)
                    n.Changes.Add(code);
            }                
        }
        
        /// <summary>
        /// Replaces each entry's Changes with a new list sorted by Set, then TimeframeOrderNo;
        /// OrderBy is stable, so exact ties keep insertion order. For rows (Set 2, order 1), (Set
        /// 1, order 3), (Set 1, order 2), the result is (1,2), (1,3), (2,1).
        /// </summary>
        public void Finalise()
        {
            foreach (var info in this)
                info.Changes = info.Changes.OrderBy(a => a.Set).ThenBy(a => a.TimeframeOrderNo).ToList();
        }
    }

    /// <summary>
    /// Student data attached to a change row through StudentList; the properties have no defaults,
    /// so the strings start as null.
    /// </summary>
    public class TeacherChangeStudentDetails
    {
        public int ID { get; set; }
        public string Code { get; set; }
        public string FirstName { get; set; }
        public string MiddleName { get; set; }
        public string FamilyName { get; set; }
        public string PreferredName { get; set; }
        public bool IsComposite { get; set; }
        public string BOSCode { get; set; }
        public string Gender { get; set; }
        public string RollClass { get; set; }
        public string YearLevel { get; set; }
        public string House { get; set; }
        public string HomeGroup { get; set; }
        public string WCSet { get; set; }
        public string Sparefield1 { get; set; }
        public string Sparefield2 { get; set; }
        public string Sparefield3 { get; set; }
    }
}
