/*
 * Holds serializable model classes for calendar and calendar activity records. Most of them wrap a
 * DO_ entity from SelteRia.DBData.Primary.Model. Their entity constructor copies the entity's
 * fields in, labels the audit timestamps as UTC and keeps a reference to the entity. The internal
 * ...Data property later writes every mapped field back into that same entity, creating one if
 * none is held, and returns it. RefreshIDs then copies the entity's Id back into ID. The other
 * classes carry no entity and only group IDs, codes or collections of the entity-backed models.
 */
using Microsoft.Extensions.Logging.Abstractions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Model.Daily
{
    /// <summary>
    /// Carries no entity: it pairs one activity day ID with a room code, a teacher code and a list
    /// of student IDs.
    /// </summary>
    [DataContract]
    public class CalActLinkage
    {
        [DataMember] public int ID { get; set; }

        [DataMember] public int DayID { get; set; }

        [DataMember] public string RoomCode { get; set; }

        [DataMember] public string TeacherCode { get; set; }

        /// <summary>
        /// The property has no initializer, so the list is null until a caller or deserializer
        /// assigns it.
        /// </summary>
        [DataMember] public List<int> Students { get; set; }
    }

    /// <summary>
    /// Wraps a DO_Calendar. Values flow in through the entity constructor and back out through
    /// CalendarData.
    /// </summary>
    [DataContract]
    public class Calendar
    {
        /// <summary>
        /// The entity this model mirrors. It is null for a model built with the parameterless
        /// constructor until CalendarData is first read.
        /// </summary>
        private DO_Calendar calendar;

        /// <summary>
        /// Pushes every mapped property into the held entity and returns that same instance. Any
        /// other code holding the entity reference sees the new values. IsPublished is not written
        /// back, because it is computed from the publish rows rather than stored on the calendar.
        /// </summary>
        internal DO_Calendar CalendarData
        {
            get
            {
                // Creating the entity here gives a model built from scratch something to hand out.
                // From this point on, HasData reports true.
                if (calendar == null)
                    calendar = new DO_Calendar();

                // ID is copied even when it is 0, so a model that has no ID yet hands over an
                // entity with Id 0.
                calendar.Id = ID;
                calendar.SchoolID = SchoolID;
                // Reverses the constructor's null-to-0 mapping. A model DOFID of 0 becomes a null
                // entity DOFID, and 5 stays 5. A null model value also reaches the entity as null,
                // because null == 0 is false.
                calendar.DOFID = DOFID == 0 ? null : DOFID;
                calendar.CampusID = CampusID;
                calendar.TermDatesID = TermDatesID;
                calendar.ArchiveGroupID = ArchiveGroupID;
                calendar.Name = Name;
                calendar.StartDate = StartDate;
                calendar.EndDate = EndDate;
                calendar.UseMonday = UseMonday;
                calendar.UseTuesday = UseTuesday;
                calendar.UseWednesday = UseWednesday;
                calendar.UseThursday = UseThursday;
                calendar.UseFriday = UseFriday;
                calendar.UseSaturday = UseSaturday;
                calendar.UseSunday = UseSunday;
                calendar.FirstTimetableDayOrderNo = FirstTimetableDayOrderNo;
                calendar.Continuous = Continuous;
                calendar.Initialised = Initialised;
                // The audit fields are copied as the model holds them, so whatever the model
                // carries overwrites the entity's values.
                calendar.CreatedOn = CreatedOn;
                calendar.CreatedBy = CreatedBy;
                calendar.EditedOn = EditedOn;
                calendar.EditedBy = EditedBy;
                calendar.RecycledOn = RecycledOn;
                calendar.RecycledBy = RecycledBy;

                return calendar;
            }
        }

        /// <summary>
        /// True once an entity is held. That happens either through the entity constructor or as a
        /// side effect of the first CalendarData read.
        /// </summary>
        public bool HasData
        {
            get { return calendar != null; }
        }

        [DataMember]
        public int ID { get; set; }

        /// <summary>
        /// When the model is built from an entity, 0 stands for "no DOFID" rather than null.
        /// </summary>
        [DataMember]
        public int? DOFID { get; set; }

        [DataMember]
        public int? CampusID { get; set; }

        [DataMember]
        public int? TermDatesID { get; set; }

        [DataMember]
        public int SchoolID { get; set; }

        [DataMember]
        public int ArchiveGroupID { get; set; }

        [DataMember]
        public DateTime StartDate { get; set; }

        [DataMember]
        public DateTime EndDate { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public bool UseMonday { get; set; }

        [DataMember]
        public bool UseTuesday { get; set; }

        [DataMember]
        public bool UseWednesday { get; set; }

        [DataMember]
        public bool UseThursday { get; set; }

        [DataMember]
        public bool UseFriday { get; set; }

        [DataMember]
        public bool UseSaturday { get; set; }

        [DataMember]
        public bool UseSunday { get; set; }

        [DataMember]
        public int FirstTimetableDayOrderNo { get; set; }

        [DataMember]
        public bool Continuous { get; set; }

        [DataMember]
        public bool Initialised { get; set; }

        /// <summary>
        /// Derived on load from whether any DO_CalendarPublisheds rows exist. Setting it on the
        /// model has no effect on the entity.
        /// </summary>
        [DataMember]
        public bool IsPublished { get; set; }

        /// <summary>
        /// Code outside this assembly can set the audit fields only from a derived class.
        /// DataContractSerializer can still assign them during deserialization.
        /// </summary>
        [DataMember]
        public DateTime CreatedOn { get; protected internal set; }

        [DataMember]
        public int CreatedBy { get; protected internal set; }

        [DataMember]
        public DateTime EditedOn { get; protected internal set; }

        [DataMember]
        public int EditedBy { get; protected internal set; }

        [DataMember]
        public DateTime? RecycledOn { get; protected internal set; }

        [DataMember]
        public int? RecycledBy { get; protected internal set; }


        /// <summary>
        /// Leaves the entity field null. CalendarData creates one on demand.
        /// </summary>
        public Calendar() { }

        /// <summary>
        /// Copies every mapped field from the entity and then keeps the entity, so later
        /// CalendarData reads update this same object.
        /// </summary>
        public Calendar(DO_Calendar calendar)
            : this()
        {
            ID = calendar.Id;
            SchoolID = calendar.SchoolID;
            // A null DOFID is stored as 0. For example, a null entity value comes out as 0 here
            // and goes back as null through CalendarData.
            DOFID = calendar.DOFID ?? 0;
            CampusID = calendar.CampusID;
            TermDatesID = calendar.TermDatesID;
            ArchiveGroupID = calendar.ArchiveGroupID;
            Name = calendar.Name;
            // SpecifyKind only relabels the Kind and does not shift the clock. An entity value of
            // 09:00 with Kind Unspecified becomes 09:00 UTC, not a converted time.
            StartDate = DateTime.SpecifyKind(calendar.StartDate, DateTimeKind.Utc);
            EndDate = DateTime.SpecifyKind(calendar.EndDate, DateTimeKind.Utc);
            UseMonday = calendar.UseMonday;
            UseTuesday = calendar.UseTuesday;
            UseWednesday = calendar.UseWednesday;
            UseThursday = calendar.UseThursday;
            UseFriday = calendar.UseFriday;
            UseSaturday = calendar.UseSaturday;
            UseSunday = calendar.UseSunday;
            FirstTimetableDayOrderNo = calendar.FirstTimetableDayOrderNo;
            Continuous = calendar.Continuous;
            Initialised = calendar.Initialised;
            // Any() is true as soon as one publish row exists. The result is not re-evaluated
            // later, even if the publish rows change.
            IsPublished = calendar.DO_CalendarPublisheds.Any();
            CreatedOn = DateTime.SpecifyKind(calendar.CreatedOn, DateTimeKind.Utc);
            CreatedBy = calendar.CreatedBy;
            EditedOn = DateTime.SpecifyKind(calendar.EditedOn, DateTimeKind.Utc);
            EditedBy = calendar.EditedBy;
            // A null RecycledOn stays null. Only an actual value is relabelled as UTC.
            RecycledOn = calendar.RecycledOn == null ? null : DateTime.SpecifyKind(calendar.RecycledOn.Value, DateTimeKind.Utc);
            RecycledBy = calendar.RecycledBy;

            // Storing the reference last means HasData is true only after all the fields above
            // have been copied.
            this.calendar = calendar;
        }

        /// <summary>
        /// Reads the Id the held entity carries, for example after it has been saved. It needs an
        /// entity to be held, which means the entity constructor or CalendarData must have run
        /// first; otherwise calendar is null.
        /// </summary>
        internal void RefreshIDs()
        {
            ID = calendar.Id;
        }
    }

    /// <summary>
    /// Wraps a DO_CalendarActivity, using the same in/out mapping pattern as Calendar.
    /// </summary>
    [DataContract]
    public class CalendarActivity
    {
        private DO_CalendarActivity calendarActivity;

        /// <summary>
        /// Writes the model's fields into the held entity, creating one if needed, and returns that
        /// instance. Days and RollClasses are not written, so those collections travel separately.
        /// </summary>
        internal DO_CalendarActivity CalendarActivityData
        {
            get
            {
                if (calendarActivity == null)
                    calendarActivity = new DO_CalendarActivity();

                calendarActivity.Id = ID;
                calendarActivity.CalendarID = CalendarID;
                calendarActivity.Code = Code;
                calendarActivity.Name = Name;
                calendarActivity.ActivityType = ActivityType;
                // The nullable reason IDs and flags are copied unchanged. A null on the model
                // stays null on the entity, rather than becoming 0 or false.
                calendarActivity.LessonCancellationReasonID = LessonCancellationReasonID;
                calendarActivity.TeacherAbsenceReasonID = TeacherAbsenceReasonID;
                calendarActivity.TeachersAbsent = TeachersAbsent;
                calendarActivity.RoomAvailabilityReasonID = RoomAvailabilityReasonID;
                calendarActivity.RoomsUnavailable = RoomsUnavailable;
                calendarActivity.CancelLessons = CancelLessons;
                calendarActivity.CancelMRCGs = CancelMRCGs;
                calendarActivity.CancelComposites = CancelComposites;
                calendarActivity.Available = Available;
                calendarActivity.RoomsNeeded = RoomsNeeded;
                calendarActivity.Note = Note;
                calendarActivity.Order = Order;
                calendarActivity.CreatedOn = CreatedOn;
                calendarActivity.CreatedBy = CreatedBy;
                calendarActivity.EditedOn = EditedOn;
                calendarActivity.EditedBy = EditedBy;
                calendarActivity.RecycledOn = RecycledOn;
                calendarActivity.RecycledBy = RecycledBy;

                return calendarActivity;
            }
        }

        /// <summary>
        /// Set once the entity constructor has run or CalendarActivityData has been read. Unlike
        /// Calendar.HasData, this one is internal.
        /// </summary>
        internal bool HasData
        {
            get { return calendarActivity != null; }
        }

        /// <summary>
        /// Newtonsoft.Json reads and writes this property under the name "Id" instead of "ID".
        /// Calendar.ID has no such attribute.
        /// </summary>
        [DataMember]
        [Newtonsoft.Json.JsonProperty("Id")]
        public int ID { get; set; }

        [DataMember]
        public int DOFID { get; set; }

        [DataMember]
        public int CalendarID { get; set; }

        [DataMember]
        public string Code { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public int ActivityType { get; set; }

        [DataMember]
        public int? LessonCancellationReasonID { get; set; }
        [DataMember]
        public int? TeacherAbsenceReasonID { get; set; }
        [DataMember]
        public bool? TeachersAbsent { get; set; }
        [DataMember]
        public int? RoomAvailabilityReasonID { get; set; }
        [DataMember]
        public bool? RoomsUnavailable { get; set; }
        [DataMember]
        public bool? CancelLessons { get; set; }
        [DataMember]
        public bool? CancelMRCGs { get; set; }
        [DataMember]
        public bool? CancelComposites { get; set; }
        [DataMember]
        public bool? Available { get; set; }

        [DataMember]
        public bool? RoomsNeeded { get; set; }

        [DataMember]
        public string Note { get; set; }

        /// <summary>
        /// Copied straight through in both directions. Nothing in this class sorts by it.
        /// </summary>
        [DataMember]
        public int Order { get; set; }

        [DataMember]
        public DateTime CreatedOn { get; set; }

        [DataMember]
        public int CreatedBy { get; set; }

        [DataMember]
        public DateTime EditedOn { get; set; }

        [DataMember]
        public int EditedBy { get; set; }

        [DataMember]
        public DateTime? RecycledOn { get; set; }

        [DataMember]
        public int? RecycledBy { get; set; }

        /// <summary>
        /// Neither the entity constructor nor CalendarActivityData fills or reads Days or
        /// RollClasses. They stay null unless a caller or deserializer assigns them.
        /// </summary>
        [DataMember]
        public IEnumerable<CalendarActivityDay> Days { get; set; }

        [DataMember]
        public IEnumerable<CalendarActivityRollClass> RollClasses { get; set; }


        public CalendarActivity() { }

        /// <summary>
        /// Copies the scalar and audit fields from the entity and keeps the entity. The audit dates
        /// are labelled UTC without changing their clock values.
        /// </summary>
        public CalendarActivity(DO_CalendarActivity calendarActivity)
            : this()
        {
            ID = calendarActivity.Id;
            CalendarID = calendarActivity.CalendarID;
            Code = calendarActivity.Code;
            Name = calendarActivity.Name;
            ActivityType = calendarActivity.ActivityType;
            LessonCancellationReasonID = calendarActivity.LessonCancellationReasonID;
            TeacherAbsenceReasonID = calendarActivity.TeacherAbsenceReasonID;
            TeachersAbsent = calendarActivity.TeachersAbsent;
            RoomAvailabilityReasonID = calendarActivity.RoomAvailabilityReasonID;
            RoomsUnavailable = calendarActivity.RoomsUnavailable;
            CancelLessons = calendarActivity.CancelLessons;
            CancelMRCGs = calendarActivity.CancelMRCGs;
            CancelComposites = calendarActivity.CancelComposites;
            Available = calendarActivity.Available;
            RoomsNeeded = calendarActivity.RoomsNeeded;
            Note = calendarActivity.Note;
            Order = calendarActivity.Order;
            CreatedOn = DateTime.SpecifyKind(calendarActivity.CreatedOn, DateTimeKind.Utc);
            CreatedBy = calendarActivity.CreatedBy;
            EditedOn = DateTime.SpecifyKind(calendarActivity.EditedOn, DateTimeKind.Utc);
            EditedBy = calendarActivity.EditedBy;
            // A null RecycledOn stays null; only an actual value is relabelled as UTC.
            RecycledOn = calendarActivity.RecycledOn == null ? null : DateTime.SpecifyKind(calendarActivity.RecycledOn.Value, DateTimeKind.Utc);
            RecycledBy = calendarActivity.RecycledBy;

            this.calendarActivity = calendarActivity;
        }

        /// <summary>
        /// Same precondition as Calendar.RefreshIDs: an entity must already be held, or
        /// calendarActivity is null.
        /// </summary>
        internal void RefreshIDs()
        {
            ID = calendarActivity.Id;
        }
    }

    /// <summary>
    /// Groups the collections of activity-related models into one object. It has no DataContract,
    /// entity or mapping logic of its own.
    /// </summary>
    public class CalendarActivityBundle
    {
        public IEnumerable<CalendarActivity> CalendarActivities { get; set; }

        public IEnumerable<CalendarActivityDay> CalendarActivityDays { get; set; }

        public IEnumerable<CalendarActivityTeacher> CalendarActivityTeachers { get; set; }

        public IEnumerable<CalendarActivityStudent> CalendarActivityStudents { get; set; }

        public IEnumerable<CalendarActivityTimeframe> CalendarActivityTimeframes { get; set; }
        public IEnumerable<CalendarActivityRollClass> CalendarActivityRollClasses { get; set; }

        public IEnumerable<CalendarActivityRoom> CalendarActivityRooms { get; set; }

        public IEnumerable<CalendarActivityTeacherRoomLink> CalendarActivityTeacherRoomLinks { get; set; }
    }

    /// <summary>
    /// Wraps a DO_CalendarActivityDay. Its rooms, teachers and timeframes hang off the day, not off
    /// the activity.
    /// </summary>
    [DataContract]
    public class CalendarActivityDay
    {
        private DO_CalendarActivityDay calendarActivityDay;

        /// <summary>
        /// Writes the scalar and audit fields into the held entity, creating one if needed.
        /// ReminderMessage, Rooms, Teachers and Timeframes are not part of the entity mapping.
        /// </summary>
        internal DO_CalendarActivityDay CalendarActivityDayData
        {
            get
            {
                if (calendarActivityDay == null)
                    calendarActivityDay = new DO_CalendarActivityDay();

                calendarActivityDay.Id = ID;
                calendarActivityDay.CalendarActivityID = CalendarActivityID;
                // Date, StartTime and EndTime are copied unchanged in both directions. Unlike the
                // audit fields, their Kind is never relabelled.
                calendarActivityDay.Date = Date;
                calendarActivityDay.TimetableDayCode = TimetableDayCode;
                calendarActivityDay.AddTeachers = AddTeachers;
                calendarActivityDay.AddRooms = AddRooms;
                calendarActivityDay.StartTime = StartTime;
                calendarActivityDay.EndTime = EndTime;
                calendarActivityDay.Order = Order;
                calendarActivityDay.CreatedOn = CreatedOn;
                calendarActivityDay.CreatedBy = CreatedBy;
                calendarActivityDay.EditedOn = EditedOn;
                calendarActivityDay.EditedBy = EditedBy;
                calendarActivityDay.RecycledOn = RecycledOn;
                calendarActivityDay.RecycledBy = RecycledBy;

                return calendarActivityDay;
            }
        }

        /// <summary>
        /// Becomes true after the entity constructor or the first CalendarActivityDayData read.
        /// </summary>
        internal bool HasData
        {
            get { return calendarActivityDay != null; }
        }

        /// <summary>
        /// Serialized as "Id" by Newtonsoft.Json, matching CalendarActivity.
        /// </summary>
        [DataMember]
        [Newtonsoft.Json.JsonProperty("Id")]
        public int ID { get; set; }

        [DataMember]
        public int CalendarActivityID { get; set; }

        [DataMember]
        public DateTime Date { get; set; }

        [DataMember]
        public string TimetableDayCode { get; set; }

        [DataMember]
        public int AddTeachers { get; set; }

        [DataMember]
        public int AddRooms { get; set; }

        /// <summary>
        /// Null is allowed here and passes to the entity unchanged.
        /// </summary>
        [DataMember]
        public DateTime? StartTime { get; set; }

        [DataMember]
        public DateTime? EndTime { get; set; }

        [DataMember]
        public int Order { get; set; }

        /// <summary>
        /// Not set by the constructor and not written to the entity, so it holds only what a caller
        /// or deserializer supplies.
        /// </summary>
        [DataMember]
        public ReminderMessage ReminderMessage { get; set; }

        [DataMember]
        public DateTime CreatedOn { get; set; }

        [DataMember]
        public int CreatedBy { get; set; }

        [DataMember]
        public DateTime EditedOn { get; set; }

        [DataMember]
        public int EditedBy { get; set; }

        [DataMember]
        public DateTime? RecycledOn { get; set; }

        [DataMember]
        public int? RecycledBy { get; set; }

        /// <summary>
        /// These three collections are left unset by the constructor. The entity mapping does not
        /// read them either.
        /// </summary>
        [DataMember]
        public IEnumerable<CalendarActivityRoom> Rooms { get; set; }

        [DataMember]
        public IEnumerable<CalendarActivityTeacher> Teachers { get; set; }

        [DataMember]
        public IEnumerable<CalendarActivityTimeframe> Timeframes { get; set; }


        public CalendarActivityDay() { }

        /// <summary>
        /// Copies the entity's fields and keeps the entity. Only the audit timestamps are
        /// relabelled as UTC.
        /// </summary>
        public CalendarActivityDay(DO_CalendarActivityDay calendarActivityDay)
            : this()
        {
            ID = calendarActivityDay.Id;
            CalendarActivityID = calendarActivityDay.CalendarActivityID;
            // The Kind is kept as the entity supplies it. A value with Kind Unspecified stays
            // Unspecified, unlike CreatedOn just below.
            Date = calendarActivityDay.Date;
            TimetableDayCode = calendarActivityDay.TimetableDayCode;
            AddTeachers = calendarActivityDay.AddTeachers;
            AddRooms = calendarActivityDay.AddRooms;
            StartTime = calendarActivityDay.StartTime;
            EndTime = calendarActivityDay.EndTime;
            Order = calendarActivityDay.Order;
            CreatedOn = DateTime.SpecifyKind(calendarActivityDay.CreatedOn, DateTimeKind.Utc);
            CreatedBy = calendarActivityDay.CreatedBy;
            EditedOn = DateTime.SpecifyKind(calendarActivityDay.EditedOn, DateTimeKind.Utc);
            EditedBy = calendarActivityDay.EditedBy;
            // A null RecycledOn stays null; only an actual value is relabelled as UTC.
            RecycledOn = calendarActivityDay.RecycledOn == null ? null : DateTime.SpecifyKind(calendarActivityDay.RecycledOn.Value, DateTimeKind.Utc);
            RecycledBy = calendarActivityDay.RecycledBy;

            this.calendarActivityDay = calendarActivityDay;
        }

        /// <summary>
        /// Requires an entity to be held, either from the entity constructor or from an earlier
        /// CalendarActivityDayData read.
        /// </summary>
        internal void RefreshIDs()
        {
            ID = calendarActivityDay.Id;
        }
    }

    /// <summary>
    /// Carries one calendar ID, one activity ID and lists of related row IDs. It has no entity
    /// behind it.
    /// </summary>
    [DataContract]
    public class CalendarActivityLink
    {
        [DataMember]
        public int CalendarID { get; set; }

        [DataMember]
        public int ActivityId { get; set; }

        /// <summary>
        /// The ID lists have no initializer and stay null unless they are assigned.
        /// </summary>
        [DataMember]
        public IEnumerable<int> ActivityTimeframeIds { get; set; }

        [DataMember]
        public IEnumerable<int> ActivityDayIds { get; set; }

        [DataMember]
        public IEnumerable<int> ActivityStudentIds { get; set; }

        [DataMember]
        public IEnumerable<int> ActivityTeacherIds { get; set; }

        [DataMember]
        public IEnumerable<int> ActivityRoomIds { get; set; }

        [DataMember]
        public IEnumerable<int> TeacherRoomLinkIds { get; set; }
        
        [DataMember]
        public IEnumerable<int> ReminderNoteIds { get; set; }

        [DataMember]
        public IEnumerable<int> RollClassIds { get; set; }

        [DataMember]
        public bool RelatedDataOnly { get; set; }
    }

    /// <summary>
    /// Wraps a DO_CalendarActivityRollClass and links one roll class code to an activity through
    /// CalendarActivityID.
    /// </summary>
    [DataContract]
    public class CalendarActivityRollClass
    {
        private DO_CalendarActivityRollClass calendarActivityRollClass;

        /// <summary>
        /// Writes the fields into the held entity, creating one if needed, and returns the same
        /// instance on every read.
        /// </summary>
        internal DO_CalendarActivityRollClass CalendarActivityRollClassData
        {
            get
            {
                if (calendarActivityRollClass == null)
                    calendarActivityRollClass = new DO_CalendarActivityRollClass();

                calendarActivityRollClass.Id = ID;
                calendarActivityRollClass.CalendarActivityID = CalendarActivityID;
                calendarActivityRollClass.RollClassCode = RollClassCode;
                calendarActivityRollClass.Order = Order;
                calendarActivityRollClass.CreatedOn = CreatedOn;
                calendarActivityRollClass.CreatedBy = CreatedBy;
                calendarActivityRollClass.EditedOn = EditedOn;
                calendarActivityRollClass.EditedBy = EditedBy;
                calendarActivityRollClass.RecycledOn = RecycledOn;
                calendarActivityRollClass.RecycledBy = RecycledBy;

                return calendarActivityRollClass;
            }
        }

        /// <summary>
        /// True after the entity constructor or the first CalendarActivityRollClassData read.
        /// </summary>
        internal bool HasData
        {
            get { return calendarActivityRollClass != null; } 
        }

        [DataMember]
        [Newtonsoft.Json.JsonProperty("Id")]
        public int ID { get; set; }

        [DataMember]
        public int CalendarActivityID { get; set; }

        [DataMember]
        public string RollClassCode { get; set; }

        [DataMember]
        public int Order { get; set; }

        /// <summary>
        /// The audit setters are restricted in the same way as Calendar's: outside this assembly,
        /// only derived classes or a deserializer can assign them.
        /// </summary>
        [DataMember]
        public DateTime CreatedOn { get; protected internal set; }

        [DataMember]
        public int CreatedBy { get; protected internal set; }

        [DataMember]
        public DateTime EditedOn { get; protected internal set; }

        [DataMember]
        public int EditedBy { get; protected internal set; }

        [DataMember]
        public DateTime? RecycledOn { get; protected internal set; }

        [DataMember]
        public int? RecycledBy { get; protected internal set; }


        public CalendarActivityRollClass() { }

        /// <summary>
        /// Copies the entity's fields, labels the audit timestamps as UTC without shifting them,
        /// and keeps the entity for later write-back.
        /// </summary>
        public CalendarActivityRollClass(DO_CalendarActivityRollClass calendarActivityRollClass)
            : this()
        {
            ID = calendarActivityRollClass.Id;
            CalendarActivityID = calendarActivityRollClass.CalendarActivityID;
            RollClassCode = calendarActivityRollClass.RollClassCode;
            Order = calendarActivityRollClass.Order;
            CreatedOn = DateTime.SpecifyKind(calendarActivityRollClass.CreatedOn, DateTimeKind.Utc);
            CreatedBy = calendarActivityRollClass.CreatedBy;
            EditedOn = DateTime.SpecifyKind(calendarActivityRollClass.EditedOn, DateTimeKind.Utc);
            EditedBy = calendarActivityRollClass.EditedBy;
            RecycledOn = calendarActivityRollClass.RecycledOn == null ? null : DateTime.SpecifyKind(calendarActivityRollClass.RecycledOn.Value, DateTimeKind.Utc);
            RecycledBy = calendarActivityRollClass.RecycledBy;

            this.calendarActivityRollClass = calendarActivityRollClass;
        }

        /// <summary>
        /// Needs a held entity first, or calendarActivityRollClass is null.
        /// </summary>
        internal void RefreshIDs()
        {
            ID = calendarActivityRollClass.Id;
        }
    }

    /// <summary>
    /// Wraps a DO_CalendarActivityRoom. It is keyed to a single activity day through
    /// CalendarActivityDayID.
    /// </summary>
    [DataContract]
    public class CalendarActivityRoom
    {
        private DO_CalendarActivityRoom calendarActivityRoom;

        /// <summary>
        /// Writes the fields into the held entity, creating one if needed. Key is not part of the
        /// entity mapping.
        /// </summary>
        internal DO_CalendarActivityRoom CalendarActivityRoomData
        {
            get
            {
                if (calendarActivityRoom == null)
                    calendarActivityRoom = new DO_CalendarActivityRoom();

                calendarActivityRoom.Id = ID;
                calendarActivityRoom.CalendarActivityDayID = CalendarActivityDayID;
                calendarActivityRoom.RoomCode = RoomCode;
                calendarActivityRoom.RoomName = RoomName;
                calendarActivityRoom.Order = Order;
                calendarActivityRoom.Additional = Additional;
                calendarActivityRoom.CreatedOn = CreatedOn;
                calendarActivityRoom.CreatedBy = CreatedBy;
                calendarActivityRoom.EditedOn = EditedOn;
                calendarActivityRoom.EditedBy = EditedBy;
                calendarActivityRoom.RecycledOn = RecycledOn;
                calendarActivityRoom.RecycledBy = RecycledBy;

                return calendarActivityRoom;
            }
        }

        /// <summary>
        /// True after the entity constructor or the first CalendarActivityRoomData read.
        /// </summary>
        internal bool HasData
        {
            get { return calendarActivityRoom != null; }
        }

        [DataMember]
        [Newtonsoft.Json.JsonProperty("Id")]
        public int ID { get; set; }

        [DataMember]
        public int CalendarActivityDayID { get; set; }

        [DataMember]
        public string RoomCode { get; set; }

        [DataMember]
        public string RoomName { get; set; }

        [DataMember]
        public int Order { get; set; }

        /// <summary>
        /// Copied both ways without interpretation in this class.
        /// </summary>
        [DataMember]
        public bool Additional { get; set; }

        /// <summary>
        /// Has no DataMember on a DataContract type, so DataContractSerializer skips it.
        /// Newtonsoft.Json, which honours DataContract opt-in, skips it as well. It also never
        /// reaches the entity.
        /// </summary>
        public Guid? Key { get; set; }

        [DataMember]
        public DateTime CreatedOn { get; set; }

        [DataMember]
        public int CreatedBy { get; set; }

        [DataMember]
        public DateTime EditedOn { get; set; }

        [DataMember]
        public int EditedBy { get; set; }

        [DataMember]
        public DateTime? RecycledOn { get; set; }

        [DataMember]
        public int? RecycledBy { get; set; }


        public CalendarActivityRoom() { }

        /// <summary>
        /// Copies the entity's fields, labels the audit timestamps as UTC and keeps the entity. Key
        /// is left null.
        /// </summary>
        public CalendarActivityRoom(DO_CalendarActivityRoom calendarActivityRoom)
            : this()
        {
            ID = calendarActivityRoom.Id;
            CalendarActivityDayID = calendarActivityRoom.CalendarActivityDayID;
            RoomCode = calendarActivityRoom.RoomCode;
            RoomName = calendarActivityRoom.RoomName;
            Order = calendarActivityRoom.Order;
            Additional = calendarActivityRoom.Additional;
            CreatedOn = DateTime.SpecifyKind(calendarActivityRoom.CreatedOn, DateTimeKind.Utc);
            CreatedBy = calendarActivityRoom.CreatedBy;
            EditedOn = DateTime.SpecifyKind(calendarActivityRoom.EditedOn, DateTimeKind.Utc);
            EditedBy = calendarActivityRoom.EditedBy;
            // A null RecycledOn stays null; only an actual value is relabelled as UTC.
            RecycledOn = calendarActivityRoom.RecycledOn == null ? null : DateTime.SpecifyKind(calendarActivityRoom.RecycledOn.Value, DateTimeKind.Utc);
            RecycledBy = calendarActivityRoom.RecycledBy;

            this.calendarActivityRoom = calendarActivityRoom;
        }

        /// <summary>
        /// Requires a held entity first, or calendarActivityRoom is null.
        /// </summary>
        internal void RefreshIDs()
        {
            ID = calendarActivityRoom.Id;
        }
    }

    /// <summary>
    /// A flat read model that joins a room code on an activity day with that activity's code and
    /// name. It has no entity, no Data property and no RefreshIDs.
    /// </summary>
    [DataContract]
    public class CalendarActivityRoomActivityDetail 
    {

        /// <summary>
        /// Assignable outside this assembly only from a derived class, although
        /// DataContractSerializer can still set it during deserialization.
        /// </summary>
        [DataMember]
        public int ID { get; protected internal set; }

        [DataMember]
        public int CalendarActivityDayID { get; set;}

        [DataMember]
        public string RoomCode { get; set; }
        
        [DataMember]
        public int Order { get; set; }

        /// <summary>
        /// Unlike the entity-backed classes, no constructor here relabels this date's Kind.
        /// </summary>
        [DataMember]
        public DateTime Date { get; set; }

        [DataMember]
        public string ActivityCode { get; set; }
        
        [DataMember]
        public string ActivityName { get; set; }
                
    }
}
