using Newtonsoft.Json;
using System;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Model
{
    /// <summary>
    /// API model for a faculty record, paired with the Faculty row it was loaded from or will be
    /// saved as.
    /// </summary>
    [DataContract]
    public class NORLAVEX_Faculty
    {
        #region Private Fields

        /// <summary>
        /// Holds the row this object was built from, so that saving updates that tracked entity
        /// instead of adding a new one.
        /// </summary>
        private Faculty faculty;

        #endregion

        #region Internal Properties

        /// <summary>
        /// Generates a DB object out of the API version.
        /// </summary>
        internal Faculty FacultyData
        {
            get
            {
                // Created only when this object was built by the empty constructor; after that the
                // same instance is reused on every read.
                if (faculty == null)
                {
                    faculty = new Faculty();
                }

                // Each read copies every property onto the row, so edits made to this object after
                // an earlier read still reach the entity.
                faculty.ID = ID;
                faculty.Key = FacultyKey;
                faculty.SchoolID = SchoolID;
                faculty.Code = Code;
                faculty.Name = Name;
                faculty.CreatedBy = CreatedBy;
                // Times are written back unchanged; the Utc kind from the constructor carries no
                // conversion, so stored values stay as loaded.
                faculty.CreatedOn = CreatedOn;
                faculty.EditedBy = EditedBy;
                faculty.EditedOn = EditedOn;
                faculty.RecycledBy = RecycledBy;
                faculty.RecycledOn = RecycledOn;

                return faculty;
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Record key in guid form.
        /// </summary>
        public Guid FacultyKey { get; set; }

        /// <summary>
        /// Flat identifier.
        /// </summary>
        [DataMember]
        public int ID { get; protected internal set; }

        /// <summary>
        /// The foriegn key identifier of the school the faculty record
        /// belongs to.
        /// </summary>
        [DataMember]
        public int SchoolID { get; set; }

        /// <summary>
        /// Faculty form's record identifier.  Populated by the Faculty
        /// order form's designer/creator.
        /// </summary>
        [DataMember]
        public string Code { get; set; }

        /// <summary>
        /// Faculty's full name.
        /// </summary>
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// Id of the user who created the record.
        /// </summary>
        [DataMember]
        public virtual int CreatedBy { get; set; }

        /// <summary>
        /// Date and time the record was created.
        /// </summary>
        [DataMember]
        public virtual DateTime CreatedOn { get; set; }

        /// <summary>
        /// The id of the user who made the last edit to this record.
        /// </summary>
        [DataMember]
        public virtual int EditedBy { get; set; }

        /// <summary>
        /// The date of the last edit to this record.
        /// </summary>
        [DataMember]
        public virtual DateTime EditedOn { get; set; }

        /// <summary>
        /// The id of the user who deleted the record.
        /// </summary>
        [DataMember]
        public virtual int? RecycledBy { get; internal set; }

        /// <summary>
        /// The date the record was "deleted".
        /// </summary>
        [DataMember]
        public virtual DateTime? RecycledOn { get; internal set; }

        #endregion

        #region Constructor

        /// <summary>
        /// Empty constructor.
        /// </summary>
        public NORLAVEX_Faculty() { }

        /// <summary>
        /// Instantiates this facade.
        /// </summary>
        /// <param name="faculty">Faculty DB object record.</param>
        internal NORLAVEX_Faculty(Faculty faculty)
        {
            ID = faculty.ID;
            FacultyKey = faculty.Key;
            SchoolID = faculty.SchoolID;
            Code = faculty.Code;
            Name = faculty.Name;
            CreatedBy = faculty.CreatedBy;
            // The store returns Unspecified kind; marking it Utc makes serializers emit a UTC
            // offset instead of a local one. The clock value is not shifted.
            CreatedOn = DateTime.SpecifyKind(faculty.CreatedOn, DateTimeKind.Utc);
            EditedBy = faculty.EditedBy;
            EditedOn = DateTime.SpecifyKind(faculty.EditedOn, DateTimeKind.Utc);
            RecycledBy = faculty.RecycledBy;
            // A null recycle time means the record is not deleted and stays null here.
            RecycledOn = faculty.RecycledOn.HasValue
                ? DateTime.SpecifyKind(faculty.RecycledOn.Value, DateTimeKind.Utc)
                : null;
            // Kept so FacultyData and RefreshIds work on the same entity the caller loaded.
            this.faculty = faculty;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Re-reads every field from the row after a save, picking up the generated ID and Key.
        /// Throws if this object was made by the empty constructor and FacultyData was never read.
        /// </summary>
        internal void RefreshIds()
        {
            ID = faculty.ID;
            FacultyKey = faculty.Key;
            SchoolID = faculty.SchoolID;
            Code = faculty.Code;
            Name = faculty.Name;
            CreatedBy = faculty.CreatedBy;
            CreatedOn = DateTime.SpecifyKind(faculty.CreatedOn, DateTimeKind.Utc);
            EditedBy = faculty.EditedBy;
            EditedOn = DateTime.SpecifyKind(faculty.EditedOn, DateTimeKind.Utc);
            RecycledBy = faculty.RecycledBy;
            RecycledOn = faculty.RecycledOn.HasValue
                ? DateTime.SpecifyKind(faculty.RecycledOn.Value, DateTimeKind.Utc)
                : null;
        }

        #endregion
    }
}
