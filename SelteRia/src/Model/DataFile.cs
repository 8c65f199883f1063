/*
 * Holds a stored file's metadata, content and publishing state for two kinds of stored row, TDFX
 * and SOFX, each mapped by its own constructor with the same field-by-field copy. Both chain to
 * the parameterless constructor, so Normal status and version V9 apply first and remain when the
 * row is null. Only members marked [DataMember] go into DataContract output; the content bytes and
 * the operational publish fields stay out of it.
 */
using System;
using System.Runtime.Serialization;

namespace SelteRia.Model
{
    /// <summary>
    /// Abstract: a concrete subclass picks the constructor and can override the virtual ID,
    /// SchoolID, audit and recycle members.
    /// </summary>
    [DataContract]
    public abstract class DataFile : IRecyclableStatefullDataContainer, IFileDataContainer
    {
        [DataMember]
        public virtual int ID { get; set; }

        [DataMember]
        public string Name { set; get; }

        [DataMember]
        public string DisplayName { set; get; }

        [DataMember]
        public virtual int SchoolID { set; get; }

        [DataMember]
        public int FolderID { set; get; }

        /// <summary>
        /// No [DataMember], so the bytes are not part of the serialized contract; null when the
        /// row's data could not be read.
        /// </summary>
        public byte[] FileData { set; get; }

        [DataMember]
        public Stateful.CurrentStatus Status { set; get; }

        [DataMember]
        public TDS_SystemFileDetails.FileVersion Version { set; get; }

        [DataMember]
        public string StatusMessage { set; get; }

        [DataMember]
        public DateTime? PublishDate { set; get; }

        /// <summary>
        /// Protected internal setters: subclasses and code in this assembly can set audit values,
        /// while other callers can only read them.
        /// </summary>
        [DataMember]
        public virtual DateTime CreatedOn { get; protected internal set; }

        [DataMember]
        public virtual int CreatedBy { get; protected internal set; }

        [DataMember]
        public virtual DateTime EditedOn { get; protected internal set; }

        [DataMember]
        public virtual int EditedBy { get; protected internal set; }

        [DataMember]
        public virtual int? RecycledBy { get; set; }

        [DataMember]
        public virtual DateTime? RecycledOn { get; set; }

        #region Operational
        public bool NeedsPublish { set; get; }

        public int PublishedBy { set; get; }

        public Stateful.CurrentStatus? PublishStatus { set; get; }

        public string FileHash { set; get; }
        #endregion

        public Guid? StorageToken { set; get; }

        /// <summary>
        /// Neither constructor sets this, so it starts false.
        /// </summary>
        public bool IsNew { set; get; }

        public DataFile()
        {
            this.Status = Stateful.CurrentStatus.Normal;
            this.Version = TDS_SystemFileDetails.FileVersion.V9;
        }

        public DataFile(DBData.Primary.Model.TDFX tdfx, DateTime? publishDate) : this()
        {
            if(tdfx != null)
            {
                this.ID = tdfx.ID;
                this.Name = tdfx.Name;
                this.DisplayName = tdfx.DisplayName;
                this.SchoolID = tdfx.SchoolID;
                this.FolderID = tdfx.FolderID;
                // Reading FileData from the row may throw. Any exception is swallowed and FileData
                // is left null, so callers must treat null as content that could not be read
                // rather than as an empty file.
                try
                {
                    this.FileData = tdfx.FileData;
                }
                catch (System.Exception)
                {
                    this.FileData = null;
                }
                // Casting an int to an enum does no range check, so an unknown stored number
                // becomes an unnamed enum value rather than an error.
                this.Status = (Stateful.CurrentStatus)tdfx.Status;
                this.Version = (TDS_SystemFileDetails.FileVersion)tdfx.Version;
                this.StatusMessage = tdfx.StatusMessage;
                // The publish date comes from the caller, not from the row.
                this.PublishDate = publishDate;
                this.CreatedBy = tdfx.CreatedBy;
                this.CreatedOn = DateTime.SpecifyKind(tdfx.CreatedOn, DateTimeKind.Utc);
                this.EditedOn = DateTime.SpecifyKind(tdfx.EditedOn, DateTimeKind.Utc);
                this.EditedBy = tdfx.EditedBy;
                this.RecycledBy = tdfx.RecycledBy;
                this.RecycledOn = tdfx.RecycledOn == null ? null : DateTime.SpecifyKind(tdfx.RecycledOn.Value, DateTimeKind.Utc);
                this.NeedsPublish = tdfx.NeedsPublish;
                this.PublishedBy = tdfx.PublishedBy;
                // A null stored status stays null; otherwise the value is cast, so a stored 2
                // becomes (CurrentStatus)2.
                this.PublishStatus = tdfx.PublishStatus == null ? null : (Stateful.CurrentStatus?)tdfx.PublishStatus.GetValueOrDefault();
                this.FileHash = tdfx.FileHash;
            }
            
        }

        /// <summary>
        /// Same copy as the TDFX constructor in a slightly different order, with the same guard
        /// around FileData.
        /// </summary>
        public DataFile(DBData.Primary.Model.SOFX sofx, DateTime? publishDate) : this()
        {
            if (sofx != null)
            {
                this.ID = sofx.ID;
                this.Name = sofx.Name;
                this.DisplayName = sofx.DisplayName;
                this.SchoolID = sofx.SchoolID;
                this.FolderID = sofx.FolderID;
                try
                {
                    this.FileData = sofx.FileData;
                }
                catch (System.Exception)
                {
                    this.FileData = null;
                }
                this.Status = (Stateful.CurrentStatus)sofx.Status;
                this.Version = (TDS_SystemFileDetails.FileVersion)sofx.Version;
                this.PublishDate = publishDate;
                this.StatusMessage = sofx.StatusMessage;
                this.CreatedBy = sofx.CreatedBy;
                this.CreatedOn = DateTime.SpecifyKind(sofx.CreatedOn, DateTimeKind.Utc);
                this.EditedOn = DateTime.SpecifyKind(sofx.EditedOn, DateTimeKind.Utc);
                this.EditedBy = sofx.EditedBy;
                this.RecycledBy = sofx.RecycledBy;
                this.RecycledOn = sofx.RecycledOn == null ? null : DateTime.SpecifyKind(sofx.RecycledOn.Value, DateTimeKind.Utc);
                this.NeedsPublish = sofx.NeedsPublish;
                this.PublishedBy = sofx.PublishedBy;
                this.PublishStatus = sofx.PublishStatus == null ? null : (Stateful.CurrentStatus?)sofx.PublishStatus.GetValueOrDefault();
                this.FileHash = sofx.FileHash;
            }
        }
    }
}
