/*
 * Extends the student model it derives from with a timetable file ID, its own ID and a stored
 * timetable student row. The constructors pass the person and student rows to the base and copy
 * the row's audit fields, relabelling timestamps as UTC. The Data property writes the file ID and
 * audit fields back onto the held row, creating it when absent.
 */
using System;

namespace SelteRia.Model.Timetabling
{
    [System.Runtime.Serialization.DataContract]
    public class TT_Student : NORLAVEX_Student
    {
        private DBData.Primary.Model.TT_Student data;
        internal DBData.Primary.Model.TT_Student Data
        {
            get
            {
                if (data == null) data = new DBData.Primary.Model.TT_Student();

                data.TT_FileID = FileID;
                data.CreatedOn = CreatedOn;
                data.CreatedBy = CreatedBy;
                data.EditedOn = EditedOn;
                data.EditedBy = EditedBy;
                data.RecycledOn = RecycledOn;
                data.RecycledBy = RecycledBy;
                
                return data;
            }
        }

        public bool HasData => data != null;

        [System.Runtime.Serialization.DataMember]
        public long ID { get; protected internal set; }

        [System.Runtime.Serialization.DataMember]
        public int FileID { get; protected internal set; }


        public TT_Student() { }


        public TT_Student(DBData.Primary.Model.TT_Student data, DBData.Primary.Model.Student student, DBData.Primary.Model.Person person) : base(person, student, false)
        {
            ID = data.ID;
            FileID = data.TT_FileID;
            EditedOn = DateTime.SpecifyKind(data.EditedOn, DateTimeKind.Utc);
            EditedBy = data.EditedBy;
            RecycledOn = data.RecycledOn is not null ? DateTime.SpecifyKind(data.RecycledOn.Value, DateTimeKind.Utc) : null;
            RecycledBy = data.RecycledBy;

            this.data = data;
        }

        /// <summary>
        /// Student and its Person come from navigation properties; a missing Student passes null
        /// for both.
        /// </summary>
        public TT_Student(DBData.Primary.Model.TT_Student data) : this(data, data.Student, data.Student?.Person) { }

        public void RefreshIDs()
        {
            ID = data.ID;
            // PersonID comes from the person member rather than from data.
            PersonID = person.ID;
            StudentID = data.StudentID;
        }
    }
}
