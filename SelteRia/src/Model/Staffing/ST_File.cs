/*
 * Two-way wrapper between an ST_File table row and a serializable staffing file model that carries
 * default teacher and subject loads, a code scheme and minutes per period. The row constructor
 * copies every column, casts the stored int Mode to ST_FileMode, labels the timestamps as UTC and
 * keeps the row. FileData writes all the properties, audit fields included, back into that row or
 * into a new one. RefreshIDs then reads the row's ID back and needs a held row to do so.
 */
using System;
using System.Runtime.Serialization;

namespace SelteRia.Model.Staffing
{
    [DataContract]
    public class ST_File
    {
        /// <summary>
        /// The held row; HasData turns true once a row has been given to the constructor or
        /// FileData has been read.
        /// </summary>
        private SelteRia.DBData.Primary.Model.ST_File file;

        /// <summary>
        /// Every read reassigns all the mapped columns, so the returned row matches the model's
        /// current values. Reading it on a fresh model also creates the row.
        /// </summary>
        internal SelteRia.DBData.Primary.Model.ST_File FileData
        {
            get
            {
                if (file == null)
                {
                    file = new SelteRia.DBData.Primary.Model.ST_File();
                }
                file.ID = ID;
                file.SchoolID = SchoolID;
                file.Name = Name;
                // Stored as the enum's integer value, and cast back the same way by the row
                // constructor.
                file.Mode = (int)Mode;
                file.DefaultTeacherLoad = DefaultTeacherLoad;
                file.DefaultSubjectLoad = DefaultSubjectLoad;
                file.DefaultCodeScheme = DefaultCodeScheme;
                file.MinutesPerPeriodsLoad = MinutesPerPeriodsLoad;
                file.IsFileCopied = IsFileCopied;
                file.CreatedOn = CreatedOn;
                file.CreatedBy = CreatedBy;
                file.EditedOn = EditedOn;
                file.EditedBy = EditedBy;
                file.RecycledOn = RecycledOn;
                file.RecycledBy = RecycledBy;
                return file;
            }
        }

        public bool HasData { get { return this.file != null; } }

        [DataMember]
        public int ID { get; protected internal set; }

        [DataMember]
        public int SchoolID { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public ST_FileMode Mode { get; set; }

        [DataMember]
        public bool IsFileCopied { get; set; }

        [DataMember]
        public decimal DefaultTeacherLoad { get; set; }

        [DataMember]
        public decimal DefaultSubjectLoad { get; set; }

        [DataMember]
        public long DefaultCodeScheme { get; set; }

        [DataMember]
        public int MinutesPerPeriodsLoad { get; set; }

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

        public ST_File()
        {
        }

        public ST_File(SelteRia.DBData.Primary.Model.ST_File file) : this()
        {
            this.ID = file.ID;
            this.SchoolID = file.SchoolID;
            this.Name = file.Name;
            this.Mode = (ST_FileMode)file.Mode;
            this.DefaultTeacherLoad = file.DefaultTeacherLoad;
            this.DefaultSubjectLoad = file.DefaultSubjectLoad;
            this.DefaultCodeScheme = file.DefaultCodeScheme;
            this.MinutesPerPeriodsLoad = file.MinutesPerPeriodsLoad;
            this.IsFileCopied = file.IsFileCopied;
            // SpecifyKind keeps the clock time unchanged and only labels it as UTC.
            this.CreatedOn = DateTime.SpecifyKind(file.CreatedOn, DateTimeKind.Utc);
            this.CreatedBy = file.CreatedBy;
            this.EditedOn = DateTime.SpecifyKind(file.EditedOn, DateTimeKind.Utc);
            this.EditedBy = file.EditedBy;
            // A null value stays null; only a present value is relabelled.
            this.RecycledOn = file.RecycledOn == null ? null : DateTime.SpecifyKind(file.RecycledOn.Value, DateTimeKind.Utc);
            this.RecycledBy = file.RecycledBy;
            this.file = file;
        }

        /// <summary>
        /// On a model built without a row, FileData must be read first so that a row exists.
        /// </summary>
        internal void RefreshIDs()
        {
            ID = file.ID;
        }
    }
}
