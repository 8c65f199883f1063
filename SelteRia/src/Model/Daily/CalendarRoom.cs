/*
 * Defines serializable models for a calendar's room data: availability reasons, room edits, room
 * extensions, room replacements and student attendance changes, plus flat result and payload
 * types. Four of them (RoomAvailabilityReason, RoomExtension, RoomReplacement,
 * StudentAttendanceChange) wrap a DO_ data object. A constructor copies that object's fields into
 * public properties, relabels its audit timestamps as Utc, and keeps a reference to it. The
 * matching ...Data property writes the current values back into that same instance, or into a new
 * one if none is held, and returns it. HasData reports whether an instance is held, and RefreshIDs
 * reads values back from the held instance, so RefreshIDs needs either the DO_ constructor or a
 * ...Data read to have run first.
 */
using System;
using System.Collections.Generic;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Model.Daily
{
    /// <summary>
    /// Availability reason record that can be built from a DO_RoomAvailabilityReason and converted
    /// back into one. Its HasData is public, whereas the other wrappers here keep theirs internal.
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public class RoomAvailabilityReason
    {  
        /// <summary>
        /// Backing data object, set by the DO_ constructor or created by the first
        /// RoomAvailabilityReasonData read. After that, the same instance is reused and returned on
        /// every read.
        /// </summary>
        private DO_RoomAvailabilityReason roomAvailabilityReason;

        /// <summary>
        /// Json.NET writes this member as "Id" because of JsonProperty, while the DataContract
        /// serializer uses the member name ID.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        [Newtonsoft.Json.JsonPropertyAttribute("Id")]
        public int ID { get; set; }

        [System.Runtime.Serialization.DataMember]
        public int? SchoolID { get; set; }

        [System.Runtime.Serialization.DataMember]
        public int? CalendarID { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string Code { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string Name { get; set; }

        [System.Runtime.Serialization.DataMember]
        public int Order { get; set; }

        /// <summary>
        /// Audit setters are protected internal, so only code in this assembly or a derived type
        /// can assign them. Normally they come from the DO_ constructor or from deserialization.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public DateTime CreatedOn { get; protected internal set; }

        [System.Runtime.Serialization.DataMember]
        public int CreatedBy { get; protected internal set; }

        [System.Runtime.Serialization.DataMember]
        public DateTime EditedOn { get; protected internal set; }

        [System.Runtime.Serialization.DataMember]
        public int EditedBy { get; protected internal set; }

        /// <summary>
        /// A null RecycledOn or RecycledBy stays null in both directions of conversion.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public DateTime? RecycledOn { get; protected internal set; }

        [System.Runtime.Serialization.DataMember]
        public int? RecycledBy { get; protected internal set; }

        /// <summary>
        /// Copies every public property back into the held object, creating an empty one first when
        /// none is held, and returns that same instance. Each read therefore overwrites changes
        /// made directly on a previously returned object, and after the first read HasData is true.
        /// </summary>
        internal DO_RoomAvailabilityReason RoomAvailabilityReasonData
        {
            get
            {
                if (roomAvailabilityReason == null)
                {
                    roomAvailabilityReason = new DO_RoomAvailabilityReason();
                }

                roomAvailabilityReason.Id = this.ID;
                roomAvailabilityReason.SchoolID = this.SchoolID;
                roomAvailabilityReason.CalendarID = this.CalendarID;
                roomAvailabilityReason.Code = this.Code;
                roomAvailabilityReason.Name = this.Name;
                roomAvailabilityReason.Order = this.Order;
                // Timestamps go back with whatever DateTimeKind they currently carry; only the DO_
                // constructor forces Utc.
                roomAvailabilityReason.CreatedOn = this.CreatedOn;
                roomAvailabilityReason.CreatedBy = this.CreatedBy;
                roomAvailabilityReason.EditedOn = this.EditedOn;
                roomAvailabilityReason.EditedBy = this.EditedBy;
                roomAvailabilityReason.RecycledOn = this.RecycledOn;
                roomAvailabilityReason.RecycledBy = this.RecycledBy;
                return roomAvailabilityReason;
            }
        }

        /// <summary>
        /// True after the DO_ constructor or after any read of RoomAvailabilityReasonData, since
        /// that getter creates the object when missing.
        /// </summary>
        public bool HasData => roomAvailabilityReason != null;

        /// <summary>
        /// Leaves the backing object null, so HasData is false until RoomAvailabilityReasonData is
        /// read.
        /// </summary>
        public RoomAvailabilityReason() { }

        /// <summary>
        /// Copies each column and keeps the argument as the backing object, so a later
        /// RoomAvailabilityReasonData read updates this same instance. A null argument throws
        /// NullReferenceException on the first property access.
        /// </summary>
        public RoomAvailabilityReason(DO_RoomAvailabilityReason roomAvailabilityReason) : this()
        {    
            this.ID = roomAvailabilityReason.Id;
            this.SchoolID = roomAvailabilityReason.SchoolID;
            this.CalendarID = roomAvailabilityReason.CalendarID;
            this.Code = roomAvailabilityReason.Code;
            this.Name = roomAvailabilityReason.Name;
            this.Order = roomAvailabilityReason.Order;
            // SpecifyKind only relabels the value without shifting it. For example, 09:00 with
            // kind Unspecified becomes 09:00 Utc, not a converted time.
            this.CreatedOn = DateTime.SpecifyKind(roomAvailabilityReason.CreatedOn, DateTimeKind.Utc);
            this.CreatedBy = roomAvailabilityReason.CreatedBy;
            this.EditedOn = DateTime.SpecifyKind(roomAvailabilityReason.EditedOn, DateTimeKind.Utc);
            this.EditedBy = roomAvailabilityReason.EditedBy;
            // The relabel applies only when a value is present; a null RecycledOn stays null.
            this.RecycledOn = roomAvailabilityReason.RecycledOn.HasValue ? DateTime.SpecifyKind(roomAvailabilityReason.RecycledOn.Value, DateTimeKind.Utc) : null;
            this.RecycledBy = roomAvailabilityReason.RecycledBy;
            // The reference is stored last, after all fields are read from it.
            this.roomAvailabilityReason = roomAvailabilityReason;
        }

        /// <summary>
        /// Copies Id from the held object into ID. A held object is required: without the DO_
        /// constructor or a RoomAvailabilityReasonData read, the field is null and this throws.
        /// </summary>
        internal void RefreshIDs()
        {
            this.ID = this.roomAvailabilityReason.Id;
        }
    }

    /// <summary>
    /// Per-room totals of replacements, student moves and teacher changes. It has no DataContract
    /// attribute and no conversion logic.
    /// </summary>
    public class RoomChanges
    {
        public int RoomID { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public int TotalReplacements { get; set; }
        public int TotalStudentsMovedIn { get; set; }
        public int TotalStudentsMovedOut { get; set; }
        public int TotalTeacherReplacements { get; set; }
        public int TotalTeacherAbsences { get; set; }
    }

    /// <summary>
    /// Room edit record with no backing object and no conversion members. ID and the audit fields
    /// can be assigned only inside this assembly or from a derived type.
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public class RoomEdit
    {
        [System.Runtime.Serialization.DataMember]
        public int ID { get; protected internal set; }
    
        [System.Runtime.Serialization.DataMember]
        public int CalendarID { get; set; }
    
        [System.Runtime.Serialization.DataMember]
        public DateTime Date { get; set; }
    
        [System.Runtime.Serialization.DataMember]
        public int TimeframeOrderNo { get; set; }
    
        [System.Runtime.Serialization.DataMember]
        public string RoomCode { get; set; }
    
        [System.Runtime.Serialization.DataMember]
        public string RollClassCode { get; set; }
    
        [System.Runtime.Serialization.DataMember]
        public string Block { get; set; }
    
        [System.Runtime.Serialization.DataMember]
        public int Row { get; set; }
    
        [System.Runtime.Serialization.DataMember]
        public DateTime CreatedOn { get; protected internal set; }
    
        [System.Runtime.Serialization.DataMember]
        public int CreatedBy { get; protected internal set; }
    
        [System.Runtime.Serialization.DataMember]
        public DateTime EditedOn { get; protected internal set; }
    
        [System.Runtime.Serialization.DataMember]
        public int EditedBy { get; protected internal set; }
    
        [System.Runtime.Serialization.DataMember]
        public DateTime? RecycledOn { get; protected internal set; }
    
        [System.Runtime.Serialization.DataMember]
        public int? RecycledBy { get; protected internal set; }

    }

    /// <summary>
    /// Combines a room extension row with descriptive room fields (Code, Name, Notes, Site,
    /// Capacity, Order). Those fields are read from the extension's Room or from an Archive_Room.
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public class RoomExtension
    {
        /// <summary>
        /// Backing object, or null when built from an Archive_Room, from a null extension, or
        /// through the parameterless constructor.
        /// </summary>
        private DO_RoomExtension roomExtension;

        [System.Runtime.Serialization.DataMember]
        public int ID { get; protected internal set; }

        [System.Runtime.Serialization.DataMember]
        public int CalendarID { get; set; }

        [System.Runtime.Serialization.DataMember]
        public int RoomID { get; set; }

        [System.Runtime.Serialization.DataMember]
        public int ExamCapacity { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string Code { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string Name { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string Notes { get; set; }

        [System.Runtime.Serialization.DataMember]
        public int Site { get; set; }

        [System.Runtime.Serialization.DataMember]
        public int Number { get; set; }

        [System.Runtime.Serialization.DataMember]
        public int Capacity { get; set; }

        [System.Runtime.Serialization.DataMember]
        public int Order { get; set; }

        [System.Runtime.Serialization.DataMember]
        public DateTime CreatedOn { get; protected internal set; }

        [System.Runtime.Serialization.DataMember]
        public int CreatedBy { get; protected internal set; }

        [System.Runtime.Serialization.DataMember]
        public DateTime EditedOn { get; protected internal set; }

        [System.Runtime.Serialization.DataMember]
        public int EditedBy { get; protected internal set; }

        [System.Runtime.Serialization.DataMember]
        public DateTime? RecycledOn { get; protected internal set; }

        [System.Runtime.Serialization.DataMember]
        public int? RecycledBy { get; protected internal set; }

        /// <summary>
        /// Writes back only ID, CalendarID, RoomID, ExamCapacity and the audit fields. Code, Name,
        /// Notes, Site, Number, Capacity and Order live only on this wrapper and are not
        /// transferred.
        /// </summary>
        internal DO_RoomExtension RoomExtensionData
        {
            get
            {
                if (roomExtension == null)
                {
                    roomExtension = new DO_RoomExtension();
                }

                roomExtension.Id = this.ID;
                roomExtension.CalendarID = this.CalendarID;
                roomExtension.RoomID = this.RoomID;
                roomExtension.ExamCapacity = this.ExamCapacity;
                roomExtension.CreatedOn = this.CreatedOn;
                roomExtension.CreatedBy = this.CreatedBy;
                roomExtension.EditedOn = this.EditedOn;
                roomExtension.EditedBy = this.EditedBy;
                roomExtension.RecycledOn = this.RecycledOn;
                roomExtension.RecycledBy = this.RecycledBy;
                return roomExtension;
            }
        }

        /// <summary>
        /// Internal here, so only this assembly can check whether an extension row is held.
        /// </summary>
        internal bool HasData => roomExtension != null;

        public RoomExtension() { }

        /// <summary>
        /// Accepts null: ID then becomes 0, every other field keeps its default, and the stored
        /// backing object is null, so HasData is false.
        /// </summary>
        public RoomExtension(DO_RoomExtension roomExtension) : this()
        {
            if (roomExtension != null)
            {
                this.ID = roomExtension.Id;
                this.CalendarID = roomExtension.CalendarID;
                this.RoomID = roomExtension.RoomID;
                this.ExamCapacity = roomExtension.ExamCapacity;
                // Same Utc relabel as the other wrappers; the clock value is unchanged.
                this.CreatedOn = DateTime.SpecifyKind(roomExtension.CreatedOn, DateTimeKind.Utc);
                this.CreatedBy = roomExtension.CreatedBy;
                this.EditedOn = DateTime.SpecifyKind(roomExtension.EditedOn, DateTimeKind.Utc);
                this.EditedBy = roomExtension.EditedBy;
                this.RecycledOn = roomExtension.RecycledOn.HasValue ? DateTime.SpecifyKind(roomExtension.RecycledOn.Value, DateTimeKind.Utc) : null;
                this.RecycledBy = roomExtension.RecycledBy;
            }
            else
            {
                this.ID = 0;
            }

            // Room details are filled only when the linked Room is loaded; otherwise Code, Name
            // and the rest keep their defaults.
            if (roomExtension != null && roomExtension.Room != null)
            {
                this.Code = roomExtension.Room.Code;
                this.Name = roomExtension.Room.Name;
                this.Notes = roomExtension.Room.Notes;
                // Site comes from SiteNo and Capacity from Seats. Number is not set by any
                // constructor here.
                this.Site = roomExtension.Room.SiteNo;
                this.Capacity = roomExtension.Room.Seats;
                this.Order = roomExtension.Room.Order;
            }

            // Stores the argument even when it is null, which keeps HasData false in that case.
            this.roomExtension = roomExtension;
        }

        /// <summary>
        /// Builds an extension with no row behind it. ID is 0, RoomID and the descriptive fields
        /// come from the room, and CalendarID, ExamCapacity and the audit fields stay at their
        /// defaults. A null room leaves everything at default.
        /// </summary>
        public RoomExtension(Archive_Room room) : this()
        {
            this.ID = 0;
            if (room != null)
            {
                this.RoomID = room.ID;
                this.Code = room.Code;
                this.Name = room.Name;
                this.Notes = room.Notes;
                this.Site = room.SiteNo;
                this.Capacity = room.Seats;
                this.Order = room.Order;
            }
            // With no backing object, the first RoomExtensionData read creates a new
            // DO_RoomExtension from these values, with Id 0.
            this.roomExtension = null;
        }

        /// <summary>
        /// Reloads every extension field and every room detail from the held object, which
        /// overwrites any in-memory edits. It requires a held object, because the first statement
        /// reads its Id.
        /// </summary>
        internal void RefreshIDs()
        {
            this.ID = this.roomExtension.Id;
            if (roomExtension != null)
            {
                this.ID = roomExtension.Id;
                this.CalendarID = roomExtension.CalendarID;
                this.RoomID = roomExtension.RoomID;
                this.ExamCapacity = roomExtension.ExamCapacity;
                this.CreatedOn = DateTime.SpecifyKind(roomExtension.CreatedOn, DateTimeKind.Utc);
                this.CreatedBy = roomExtension.CreatedBy;
                this.EditedOn = DateTime.SpecifyKind(roomExtension.EditedOn, DateTimeKind.Utc);
                this.EditedBy = roomExtension.EditedBy;
                this.RecycledOn = roomExtension.RecycledOn.HasValue ? DateTime.SpecifyKind(roomExtension.RecycledOn.Value, DateTimeKind.Utc) : null;
                this.RecycledBy = roomExtension.RecycledBy;
            }
            // Room details are refreshed only when Room is loaded on the held object; otherwise
            // the earlier values remain.
            if (roomExtension.Room != null)
            {
                this.Code = roomExtension.Room.Code;
                this.Name = roomExtension.Room.Name;
                this.Notes = roomExtension.Room.Notes;
                this.Site = roomExtension.Room.SiteNo;
                this.Capacity = roomExtension.Room.Seats;
                this.Order = roomExtension.Room.Order;
            }
        }
    }

    /// <summary>
    /// Room replacement record wrapping a DO_RoomReplacement. Unlike the other wrappers, its audit
    /// setters are public.
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public class RoomReplacement
    {

        /// <summary>
        /// Backing object, set by the DO_ constructor or created by the first RoomReplacementData
        /// read.
        /// </summary>
        private DO_RoomReplacement roomReplacement;

        [System.Runtime.Serialization.DataMember]
        [Newtonsoft.Json.JsonPropertyAttribute("Id")]
        public int ID { get; set; }

        [System.Runtime.Serialization.DataMember]
        public int CalendarID { get; set; }

        [System.Runtime.Serialization.DataMember]
        public DateTime Date { get; set; }

        [System.Runtime.Serialization.DataMember]
        public int TimeframeOrderNo { get; set; }

        [System.Runtime.Serialization.DataMember]
        public int RoomAvailabilityID { get; set; }

        [System.Runtime.Serialization.DataMember]
        public int CalendarActivityRoomID { get; set; }

        [System.Runtime.Serialization.DataMember]
        public int? DuplicateRoomReplacementID { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string GroupRowID { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string ReplacementRoomCode { get; set; }

        [System.Runtime.Serialization.DataMember]
        public bool NotRequired { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string Notes { get; set; }

        [System.Runtime.Serialization.DataMember]
        public bool Obsolete { get; set; }

        [System.Runtime.Serialization.DataMember]
        public DateTime CreatedOn { get; set; }

        [System.Runtime.Serialization.DataMember]
        public int CreatedBy { get; set; }

        [System.Runtime.Serialization.DataMember]
        public DateTime EditedOn { get; set; }

        [System.Runtime.Serialization.DataMember]
        public int EditedBy { get; set; }

        [System.Runtime.Serialization.DataMember]
        public DateTime? RecycledOn { get; set; }

        [System.Runtime.Serialization.DataMember]
        public int? RecycledBy { get; set; }

        /// <summary>
        /// Not filled by the constructor and not written to the data object, so it stays null
        /// unless a caller assigns it.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public List<RoomReplacement> Duplicates { get; set; }


        /// <summary>
        /// Writes back only the fields listed below. CalendarID, Date, TimeframeOrderNo,
        /// CalendarActivityRoomID and Duplicates stay on the wrapper and are not transferred.
        /// </summary>
        internal DO_RoomReplacement RoomReplacementData
        {
            get
            {
                if (roomReplacement == null)
                {
                    roomReplacement = new DO_RoomReplacement();
                }

                roomReplacement.Id = this.ID;
                roomReplacement.RoomAvailabilityID = this.RoomAvailabilityID;
                roomReplacement.DuplicateRoomReplacementID = this.DuplicateRoomReplacementID;
                roomReplacement.GroupRowID = this.GroupRowID;
                roomReplacement.ReplacementRoomCode = this.ReplacementRoomCode;
                roomReplacement.NotRequired = this.NotRequired;
                // A null Notes value is stored as an empty string, so this path never hands the
                // data object a null Notes.
                roomReplacement.Notes = this.Notes ?? "";
                roomReplacement.Obsolete = this.Obsolete;
                roomReplacement.CreatedOn = this.CreatedOn;
                roomReplacement.CreatedBy = this.CreatedBy;
                roomReplacement.EditedOn = this.EditedOn;
                roomReplacement.EditedBy = this.EditedBy;
                roomReplacement.RecycledOn = this.RecycledOn;
                roomReplacement.RecycledBy = this.RecycledBy;
                return roomReplacement;
            }
        }

        internal bool HasData => roomReplacement != null;

        public RoomReplacement() { }

        /// <summary>
        /// CalendarID, Date, TimeframeOrderNo and CalendarActivityRoomID are not read from the data
        /// object. They keep their defaults (0 and DateTime.MinValue) until a caller sets them.
        /// </summary>
        public RoomReplacement(DO_RoomReplacement roomReplacement) : this()
        {    
            this.ID = roomReplacement.Id;
            this.RoomAvailabilityID = roomReplacement.RoomAvailabilityID;
            this.DuplicateRoomReplacementID = roomReplacement.DuplicateRoomReplacementID;
            this.GroupRowID = roomReplacement.GroupRowID;
            // Both null and "" become "", so readers of ReplacementRoomCode get a string rather
            // than null after this constructor.
            this.ReplacementRoomCode = string.IsNullOrEmpty(roomReplacement.ReplacementRoomCode) ? "" : roomReplacement.ReplacementRoomCode;
            this.NotRequired = roomReplacement.NotRequired;
            // Notes is normalised in the same way, so both conversion directions replace null with
            // an empty string.
            this.Notes = roomReplacement.Notes ?? "";
            this.Obsolete = roomReplacement.Obsolete;
            this.CreatedOn = DateTime.SpecifyKind(roomReplacement.CreatedOn, DateTimeKind.Utc);
            this.CreatedBy = roomReplacement.CreatedBy;
            this.EditedOn = DateTime.SpecifyKind(roomReplacement.EditedOn, DateTimeKind.Utc);
            this.EditedBy = roomReplacement.EditedBy;
            this.RecycledOn = roomReplacement.RecycledOn.HasValue ? DateTime.SpecifyKind(roomReplacement.RecycledOn.Value, DateTimeKind.Utc) : null;
            this.RecycledBy = roomReplacement.RecycledBy;
            this.roomReplacement = roomReplacement;
        }

        /// <summary>
        /// Copies back Id and RoomAvailabilityID from the held object, so both may change after the
        /// object is updated. A held object is required.
        /// </summary>
        internal void RefreshIDs()
        {
            this.ID = this.roomReplacement.Id;
            this.RoomAvailabilityID = roomReplacement.RoomAvailabilityID;
        }
    }

    /// <summary>
    /// One room in one timeframe, together with the replacement items for it. Replacements is typed
    /// IEnumerable, so any assigned sequence is enumerated when serialized.
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public class RoomReplacementDetails
    {
        [System.Runtime.Serialization.DataMember]
        public int RoomID { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string Code { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string Name { get; set; }

        [System.Runtime.Serialization.DataMember]
        public int Order { get; set; }

        [System.Runtime.Serialization.DataMember]
        public int TimeframeOrderNo { get; set; }

        [System.Runtime.Serialization.DataMember]
        public IEnumerable<RoomReplacementItem> Replacements { get; set; }
    }

    /// <summary>
    /// One flat row describing a replaced lesson: class, roll class, faculty, teacher, activity and
    /// the chosen replacement room. The nullable IDs (ClassID, TeacherRoomLinkID,
    /// ReplacementRoomID, DuplicateID) may be absent, and no logic here fills or checks any field.
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public class RoomReplacementItem
    {
        [System.Runtime.Serialization.DataMember]
        public int ReplacementId { get; set; }

        [System.Runtime.Serialization.DataMember]
        public int? ClassID { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string ClassName { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string ClassCode { get; set; }

        [System.Runtime.Serialization.DataMember]
        public int ClassOrder { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string RollClassName { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string RollClassCode { get; set; }

        [System.Runtime.Serialization.DataMember]
        public int RollClassOrder { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string FacultyCode { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string FacultyGroupCode { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string TeacherCode { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string TeacherFirstName { get; set; }
        [System.Runtime.Serialization.DataMember]
        public string TeacherMiddleName { get; set; }
        [System.Runtime.Serialization.DataMember]
        public string TeacherLastName { get; set; }

        [System.Runtime.Serialization.DataMember]
        public int TeacherOrder { get; set; }

        [System.Runtime.Serialization.DataMember]
        public bool TeacherReplaced { get; set; }

        [System.Runtime.Serialization.DataMember]
        public int? TeacherRoomLinkID { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string ActivityName { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string ActivityCode { get; set; }

        [System.Runtime.Serialization.DataMember]
        public int? ReplacementRoomID { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string ReplacementCode { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string ReplacementName { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string Notes { get; set; }

        [System.Runtime.Serialization.DataMember]
        public bool NotRequired { get; set; }

        [System.Runtime.Serialization.DataMember]
        public int Students { get; set; }

        [System.Runtime.Serialization.DataMember]
        public int SourceType { get; set; }

        [System.Runtime.Serialization.DataMember]
        public int? DuplicateID { get; set; }
    }

    /// <summary>
    /// Bundles the replacement details and the Availables sequence into one serializable payload.
    /// Both are IEnumerable and are enumerated during serialization.
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public class RoomReplacementsPackage
    {
        [System.Runtime.Serialization.DataMember]
        public IEnumerable<RoomReplacementDetails> Replacements { get; set; }

        [System.Runtime.Serialization.DataMember]
        public IEnumerable<ReplacementRoomDetails> Availables { get; set; }
    }

    /// <summary>
    /// Per-timeframe lesson and availability row. Availability and Cancelled are ints sitting
    /// beside the Available bool, and nothing in this type derives one from another.
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public class RoomTimeframeDetailItem
    {
        [System.Runtime.Serialization.DataMember]
        public int TimeframeOrderNo { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string LessonType { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string LessonCode { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string LessonName { get; set; }

        [System.Runtime.Serialization.DataMember]
        public int Availability { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string AvailableReasonCode { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string AvailableReasonName { get; set; }

        [System.Runtime.Serialization.DataMember]
        public int Cancelled { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string CancelledReasonCode { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string CancelledReasonName { get; set; }

        [System.Runtime.Serialization.DataMember]
        public bool Available { get; set; }
    }

    /// <summary>
    /// Groups collections for one teacher and has no DataContract attribute. TeacherReplacement
    /// appears twice, and the two uses are told apart only by which property holds the collection.
    /// </summary>
    public class SingleTeacherDOData
    {
        public IEnumerable<TeacherAbsence> TeacherAbsences { get; set; }
        public IEnumerable<TeacherReplacement> TeacherAbsenceReplacements { get; set; }
        public IEnumerable<LessonCancellation> LessonCancellations { get; set; }
        public IEnumerable<YardDutyCancellation> YardDutyCancellations { get; set; }
        public IEnumerable<TeacherReplacement> TeacherReplacements { get; set; }
    }

    /// <summary>
    /// Student attendance change wrapping a DO_StudentAttendanceChange, with public setters
    /// throughout.
    /// </summary>
    [System.Runtime.Serialization.DataContract]

    public class StudentAttendanceChange
    {
        /// <summary>
        /// Backing object, set by the DO_ constructor or created by the first
        /// StudentAttendanceChangeData read.
        /// </summary>
        private DO_StudentAttendanceChange studentAttendanceChange;

        [System.Runtime.Serialization.DataMember]
        [Newtonsoft.Json.JsonPropertyAttribute("Id")]
        public int ID { get; set; }

        [System.Runtime.Serialization.DataMember]
        public int CalendarID { get; set; }

        [System.Runtime.Serialization.DataMember]
        public DateTime Date { get; set; }

        [System.Runtime.Serialization.DataMember]
        public int TimeframeOrderNo { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string StudentCode { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string NormalGroupRowID { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string NewGroupRowID { get; set; }

        [System.Runtime.Serialization.DataMember]
        public DateTime CreatedOn { get; set; }

        [System.Runtime.Serialization.DataMember]
        public int CreatedBy { get; set; }

        [System.Runtime.Serialization.DataMember]
        public DateTime EditedOn { get; set; }

        [System.Runtime.Serialization.DataMember]
        public int EditedBy { get; set; }

        [System.Runtime.Serialization.DataMember]
        public DateTime? RecycledOn { get; set; }

        [System.Runtime.Serialization.DataMember]
        public int? RecycledBy { get; set; }


        /// <summary>
        /// Unlike RoomReplacementData, this copies CalendarID, Date and TimeframeOrderNo as well,
        /// so every public field goes back into the held object.
        /// </summary>
        internal DO_StudentAttendanceChange StudentAttendanceChangeData
        {
            get
            {
                if (studentAttendanceChange == null)
                {
                    studentAttendanceChange = new DO_StudentAttendanceChange();
                }

                studentAttendanceChange.Id = this.ID;
                studentAttendanceChange.CalendarID = this.CalendarID;
                // Date goes back with the kind it currently carries.
                studentAttendanceChange.Date = this.Date;
                studentAttendanceChange.TimeframeOrderNo = this.TimeframeOrderNo;
                studentAttendanceChange.StudentCode = this.StudentCode;
                studentAttendanceChange.NormalGroupRowID = this.NormalGroupRowID;
                studentAttendanceChange.NewGroupRowID = this.NewGroupRowID;
                studentAttendanceChange.CreatedOn = this.CreatedOn;
                studentAttendanceChange.CreatedBy = this.CreatedBy;
                studentAttendanceChange.EditedOn = this.EditedOn;
                studentAttendanceChange.EditedBy = this.EditedBy;
                studentAttendanceChange.RecycledOn = this.RecycledOn;
                studentAttendanceChange.RecycledBy = this.RecycledBy;
                return studentAttendanceChange;
            }
        }

        internal bool HasData => studentAttendanceChange != null;

        public StudentAttendanceChange() { }

        /// <summary>
        /// Copies all fields and keeps the argument as the backing object. A null argument throws
        /// on the first property access.
        /// </summary>
        public StudentAttendanceChange(DO_StudentAttendanceChange studentAttendanceChange) : this()
        {    
            this.ID = studentAttendanceChange.Id;
            this.CalendarID = studentAttendanceChange.CalendarID;
            // Date is copied without SpecifyKind, so it keeps the data object's kind, while
            // CreatedOn and EditedOn below are relabeled Utc.
            this.Date = studentAttendanceChange.Date;
            this.TimeframeOrderNo = studentAttendanceChange.TimeframeOrderNo;
            this.StudentCode = studentAttendanceChange.StudentCode;
            this.NormalGroupRowID = studentAttendanceChange.NormalGroupRowID;
            this.NewGroupRowID = studentAttendanceChange.NewGroupRowID;
            this.CreatedOn = DateTime.SpecifyKind(studentAttendanceChange.CreatedOn, DateTimeKind.Utc);
            this.CreatedBy = studentAttendanceChange.CreatedBy;
            this.EditedOn = DateTime.SpecifyKind(studentAttendanceChange.EditedOn, DateTimeKind.Utc);
            this.EditedBy = studentAttendanceChange.EditedBy;
            this.RecycledOn = studentAttendanceChange.RecycledOn.HasValue ? DateTime.SpecifyKind(studentAttendanceChange.RecycledOn.Value, DateTimeKind.Utc) : null;
            this.RecycledBy = studentAttendanceChange.RecycledBy;
            this.studentAttendanceChange = studentAttendanceChange;
        }

        /// <summary>
        /// Copies Id from the held object into ID. A held object is required, either from the DO_
        /// constructor or from a StudentAttendanceChangeData read.
        /// </summary>
        internal void RefreshIDs()
        {
            this.ID = this.studentAttendanceChange.Id;
        }
    }
}
