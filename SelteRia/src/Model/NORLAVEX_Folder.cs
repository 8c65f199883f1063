using Newtonsoft.Json;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Model
{

    /// <summary>
    /// Document Workflow Folder to organize the files.
    /// </summary>
    [DataContract]
    public class NORLAVEX_Folder
    {
        #region Private Fields

        /// <summary>
        /// The row this folder was loaded from, reused by FolderData so that saving updates that
        /// tracked entity.
        /// </summary>
        private Folder folder;

        #endregion

        #region Internal Properties

        /// <summary>
        /// Get a Folder Data model object from the landing object.
        /// </summary>
        internal Folder FolderData
        {
            get
            {
                // Only null for folders built by the empty constructor or by the projections
                // below, which never set this field.
                if (folder == null)
                {
                    folder = new Folder();
                }

                // The child counts are not copied back; they are derived from related rows and
                // have no column of their own.
                folder.ID = ID;
                folder.SchoolID = SchoolID;
                folder.ParentID = ParentID;
                folder.Name = Name;
                folder.Published = Published;
                folder.Recycled = Recycled;
                folder.Archive = Archive;
                folder.CreatedOn = CreatedOn;
                folder.CreatedBy = CreatedBy;
                folder.EditedOn = EditedOn;
                folder.EditedBy = EditedBy;
                folder.RecycledOn = RecycledOn;
                folder.RecycledBy = RecycledBy;

                return folder;
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// The unique numeric code for this folder.
        /// </summary>
        [DataMember]
        public int ID { get; protected internal set; }

        /// <summary>
        /// The school ID this folder belongs to.
        /// </summary>
        [DataMember]
        public int SchoolID { get; set; }

        /// <summary>
        /// The Parent Folder ID this data belongs under.
        /// </summary>
        [DataMember]
        public int? ParentID { get; set; }

        /// <summary>
        /// The public facing name of the folder.
        /// </summary>
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// Flag indicating if the folder is published (for external use).
        /// </summary>
        [DataMember]
        public bool Published { get; set; }

        /// <summary>
        /// Flag indicating if the folder is recycled.
        /// </summary>
        [DataMember]
        public bool Recycled { get; set; }

        /// <summary>
        /// Flag indicating if this folder is part of the archive set.
        /// </summary>
        [DataMember]
        public bool Archive { get; set; }

        /// <summary>
        /// Number of child folders.
        /// </summary>
        [DataMember]
        public int ChildFolderCount { get; set; }

        /// <summary>
        /// Number of child Form Order Specs.
        /// </summary>
        [DataMember]
        public int ChildSOFCount { get; set; }

        /// <summary>
        /// Number of child TDFs.
        /// </summary>
        [DataMember]
        public int ChildTDFCount { get; set; }

        /// <summary>
        /// Number of child DOFs.
        /// </summary>
        [DataMember]
        public int ChildDOFCount { get; set; }

        /// <summary>
        /// Date and time the record was created.
        /// </summary>
        [DataMember]
        public DateTime CreatedOn { get; protected internal set; }

        /// <summary>
        /// Id of the user who created the record.
        /// </summary>
        [DataMember]
        public int CreatedBy { get; protected internal set; }

        /// <summary>
        /// The date of the last edit to this record.
        /// </summary>
        [DataMember]
        public DateTime EditedOn { get; protected internal set; }

        /// <summary>
        /// The id of the user who made the last edit to this record.
        /// </summary>
        [DataMember]
        public int EditedBy { get; protected internal set; }

        /// <summary>
        /// The date the record was "deleted".
        /// </summary>
        [DataMember]
        public DateTime? RecycledOn { get; protected internal set; }

        /// <summary>
        /// The id of the user who deleted the record.
        /// </summary>
        [DataMember]
        public int? RecycledBy { get; protected internal set; }

        #endregion

        #region Constructor

        /// <summary>
        /// Needed by serializers and by the object initialisers in ModelLoad and BasicLoad.
        /// </summary>
        public NORLAVEX_Folder() { }

        /// <summary>
        /// Instantiates this facade.
        /// </summary>
        /// <param name="folder">Folder DB object record.</param>
        internal NORLAVEX_Folder(Folder folder)
        {
            ID = folder.ID;
            SchoolID = folder.SchoolID;
            ParentID = folder.ParentID;
            Name = folder.Name;
            Published = folder.Published;
            Recycled = folder.Recycled;
            Archive = folder.Archive;
            CreatedOn = DateTime.SpecifyKind(folder.CreatedOn, DateTimeKind.Utc);
            CreatedBy = folder.CreatedBy;
            EditedOn = DateTime.SpecifyKind(folder.EditedOn, DateTimeKind.Utc);
            EditedBy = folder.EditedBy;
            RecycledOn = folder.RecycledOn.HasValue
                ? DateTime.SpecifyKind(folder.RecycledOn.Value, DateTimeKind.Utc)
                : null;
            RecycledBy = folder.RecycledBy;
            // Each count enumerates a navigation collection, so those collections must already be
            // loaded; otherwise the count reflects only what is in memory or fails on a null
            // collection.
            ChildFolderCount = folder.InverseParent.Count();
            ChildSOFCount = folder.SOFXes.Count();
            ChildTDFCount = folder.TDFXes.Count();
            ChildDOFCount = folder.DOFs.Count();
            this.folder = folder;
        }

        /// <summary>
        /// Projection for LINQ queries. EF Core turns the Count calls into subqueries, so no child
        /// rows are loaded. The private row is left null, so FolderData on these results builds a
        /// new entity.
        /// </summary>
        public static Expression<Func<Folder, NORLAVEX_Folder>> ModelLoad
        {
            get
            {
                return t => new NORLAVEX_Folder
                {
                    ID = t.ID,
                    SchoolID = t.SchoolID,
                    ParentID = t.ParentID,
                    Name = t.Name,
                    Published = t.Published,
                    Recycled = t.Recycled,
                    Archive = t.Archive,
                    CreatedOn = DateTime.SpecifyKind(t.CreatedOn, DateTimeKind.Utc),
                    CreatedBy = t.CreatedBy,
                    EditedOn = DateTime.SpecifyKind(t.EditedOn, DateTimeKind.Utc),
                    EditedBy = t.EditedBy,
                    RecycledOn = t.RecycledOn.HasValue
                        ? DateTime.SpecifyKind(t.RecycledOn.Value, DateTimeKind.Utc)
                        : null,
                    RecycledBy = t.RecycledBy,
                    ChildFolderCount = t.InverseParent.Count(),
                    ChildSOFCount = t.SOFXes.Count(),
                    ChildTDFCount = t.TDFXes.Count(),
                    ChildDOFCount = t.DOFs.Count()
                };
            }
        }

        /// <summary>
        /// Same as ModelLoad but without the four child counts, which stay 0; use it when the
        /// counts are not needed, to avoid the subqueries.
        /// </summary>
        public static Expression<Func<Folder, NORLAVEX_Folder>> BasicLoad
        {
            get
            {
                return t => new NORLAVEX_Folder
                {
                    ID = t.ID,
                    SchoolID = t.SchoolID,
                    ParentID = t.ParentID,
                    Name = t.Name,
                    Published = t.Published,
                    Recycled = t.Recycled,
                    Archive = t.Archive,
                    CreatedOn = DateTime.SpecifyKind(t.CreatedOn, DateTimeKind.Utc),
                    CreatedBy = t.CreatedBy,
                    EditedOn = DateTime.SpecifyKind(t.EditedOn, DateTimeKind.Utc),
                    EditedBy = t.EditedBy,
                    RecycledOn = t.RecycledOn.HasValue
                        ? DateTime.SpecifyKind(t.RecycledOn.Value, DateTimeKind.Utc)
                        : null,
                    RecycledBy = t.RecycledBy
                };
            }
        }

        #endregion

        /// <summary>
        /// Copies the ID generated by the database after an insert. Throws if no row is attached.
        /// </summary>
        internal virtual void RefreshIds()
        {
            ID = folder.ID;
        }

        /// <summary>
        /// This folder as a file-list entry.
        /// </summary>
        public TDS_SystemFileDetails GetTDSFile()
        {
            return new TDS_SystemFileDetails(FolderData);
        }
    }
}
