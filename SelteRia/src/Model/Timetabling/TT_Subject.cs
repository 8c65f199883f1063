/*
 * Maps between a stored subject row and a serializable model that extends TDS_Subject. The entity
 * constructor copies the row's fields in and keeps the row in a private cache. The Data property
 * later writes the model's current values back onto that same row, creating one if none exists,
 * and RefreshIDs pulls the key back from it. Faculty links are copied into Faculties on the way in
 * but Data does not write them back.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SelteRia.Model.Timetabling
{
    [DataContract]
    public class TT_Subject : TDS_Subject
    {
        #region Private Fields

        /// <summary>
        /// Cached row; set by the entity constructor or on the first read of Data, and the object
        /// every later read of Data returns.
        /// </summary>
        private DBData.Primary.Model.TT_Subject data;

        #endregion Private Fields

        #region Internal Properties

        internal DBData.Primary.Model.TT_Subject Data
        {
            get
            {
                // Reading Data has side effects: it overwrites the copied fields of the cached row
                // with the model's values each time, so edits made directly on those row fields
                // are replaced on the next read.
                if (data == null) data = new DBData.Primary.Model.TT_Subject();
                data.TT_FileID = FileID;

                data.Core = Core;
                data.Instances = Instances;
                data.AutoInstances = AutoInstances;
                data.Balance1 = Balance1;
                data.Balance2 = Balance2;
                data.CodeGenScheme = CodeGenScheme;
                data.IsUnscheduled = IsUnscheduled;

                data.CreatedOn = CreatedOn;
                data.CreatedBy = CreatedBy;
                data.EditedOn = EditedOn;
                data.EditedBy = EditedBy;
                data.RecycledOn = RecycledOn;
                data.RecycledBy = RecycledBy;

                // Subject is reassigned from the base's SubjectData on every read, so the row
                // follows whatever the base currently returns.
                var temp = SubjectData;
                data.Subject = temp;

                return data;
            }
        }

        #endregion Internal Properties

        #region Public Properties

        public bool HasData
        {
            get { return data != null; }
        }

        #endregion Public Properties

        #region Protected Internal Properties

        [DataMember]
        public long ID { get; protected internal set; }

        [DataMember]
        public int FileID { get; protected internal set; }

        #endregion Protected Internal Properties

        #region DataMembers

        [DataMember]
        public int SubjectID { get; set; }

        [DataMember]
        public bool Core { get; set; }

        [DataMember]
        public int Instances { get; set; }

        [DataMember]
        public int AutoInstances { get; set; }

        [DataMember]
        public int Balance1 { get; set; }

        [DataMember]
        public int Balance2 { get; set; }

        [DataMember]
        public int CodeGenScheme { get; set; }

        [DataMember]
        public bool IsUnscheduled { get; set; }

        /// <summary>
        /// Order, ClassID, TeacherID and ChildCodes live only on the model: neither the entity
        /// constructor nor Data copies them.
        /// </summary>
        [DataMember]
        public int Order { get; set; }

        [DataMember]
        public long ClassID { get; set; }

        [DataMember]
        public long? TeacherID { get; set; }

        [DataMember]
        public string ChildCodes { get; set; }


        [DataMember]
        public List<TT_SubjectFaculty> Faculties { get; protected internal set; }

        #endregion DataMembers

        #region Constructors

        public TT_Subject()
        {
            Faculties = new List<TT_SubjectFaculty>();
        }

        public TT_Subject(DBData.Primary.Model.TT_Subject data, DBData.Primary.Model.Subject subject, IEnumerable<DBData.Primary.Model.TT_SubjectFaculty> faculties) : base(subject)
        {
            Faculties = new List<TT_SubjectFaculty>();

            ID = data.ID;
            FileID = data.TT_FileID;
            SubjectID = subject.ID;
            Core = data.Core;
            Instances = data.Instances;
            AutoInstances = data.AutoInstances;
            Balance1 = data.Balance1;
            Balance2 = data.Balance2;
            CodeGenScheme = data.CodeGenScheme;
            IsUnscheduled = data.IsUnscheduled;

            // SpecifyKind only relabels the value as UTC without shifting it: a stored 09:00 stays
            // 09:00 with Kind set to Utc; RecycledOn is handled the same way and stays null when
            // the row has none.
            EditedOn = DateTime.SpecifyKind(data.EditedOn, DateTimeKind.Utc);
            EditedBy = data.EditedBy;
            RecycledOn = data.RecycledOn == null ? null : DateTime.SpecifyKind(data.RecycledOn.Value, DateTimeKind.Utc);
            RecycledBy = data.RecycledBy;

            // A null faculties sequence throws here; the single-argument constructor passes the
            // row's TT_SubjectFaculties navigation.
            foreach (var faculty in faculties)
                Faculties.Add(new TT_SubjectFaculty(faculty));

            // Cache the data.
            this.data = data;
        }

        public TT_Subject(DBData.Primary.Model.TT_Subject data) 
            : this(data, data.Subject, data.TT_SubjectFaculties)
        {

        }

        #endregion Constructors


        #region Methods

        /// <summary>
        /// Needs the cached row: if no entity was supplied and Data was never read, data is null
        /// and this throws. After the base refresh it copies the row's current ID into ID.
        /// </summary>
        public void RefreshIDs()
        {
            RefreshIds();
            ID = data.ID;
        }

        /// <summary>
        /// Query projection: the timetable row with its subject and faculty links.
        /// </summary>
        public static System.Linq.Expressions.Expression<Func<DBData.Primary.Model.TT_Subject, TT_Subject>> LoadModel =>
            a => new TT_Subject(a, a.Subject, a.TT_SubjectFaculties);

        #endregion Methods

    }
}
