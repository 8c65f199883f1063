/*
 * Maps a file row from the primary database into the serializable file model and supplies reusable
 * LINQ projections for querying file rows. The constructor copies each field, casts stored
 * integers to the status and version enums and marks timestamps as UTC. The projections let a
 * query choose whether the file's data column is fetched at all.
 */
using System;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Model
{
	[DataContract]
	public class DOF : DataFile
	{
		public DOF() { }

		internal DOF(SelteRia.DBData.Primary.Model.DOF dof) : this(dof, null) { }
		/// <summary>
		/// publishDate is not read from the row, so the caller passes it in; the single-argument
		/// overload leaves it null.
		/// </summary>
		internal DOF(SelteRia.DBData.Primary.Model.DOF dof, DateTime? publishDate)
		{
			ID = dof.ID;
			Name = dof.Name;
			DisplayName = dof.DisplayName;
			SchoolID = dof.SchoolID;
			FolderID = dof.FolderID;
			// Any exception while reading the file data is swallowed and FileData is left null, so
			// the remaining fields are still copied.
			try
			{
				FileData = dof.FileData;
			}
			catch (Exception)
			{ FileData = null; }
			Status = (Stateful.CurrentStatus)dof.Status;
			Version = (TDS_SystemFileDetails.FileVersion)dof.Version;
			StatusMessage = dof.StatusMessage;
			PublishDate = publishDate;
			CreatedBy = dof.CreatedBy;
			// SpecifyKind only relabels the value as UTC without shifting the clock time, so
			// stored times are taken to be UTC already.
			CreatedOn = DateTime.SpecifyKind(dof.CreatedOn, DateTimeKind.Utc);
			EditedOn = DateTime.SpecifyKind(dof.EditedOn, DateTimeKind.Utc);
			EditedBy = dof.EditedBy;
			RecycledBy = dof.RecycledBy;
			RecycledOn = dof.RecycledOn == null ? null : DateTime.SpecifyKind(dof.RecycledOn.Value, DateTimeKind.Utc);
			NeedsPublish = dof.NeedsPublish;
			PublishedBy = dof.PublishedBy;
			PublishStatus = dof.PublishStatus == null ? null : (Stateful.CurrentStatus)dof.PublishStatus;
			FileHash = dof.FileHash;
			StorageToken = dof.StorageToken;
		}

		/// <summary>
		/// Meant for a query's Select: the provider fetches every listed column except FileData, so
		/// the entity it yields carries no file data.
		/// </summary>
		public static Expression<Func<SelteRia.DBData.Primary.Model.DOF, SelteRia.DBData.Primary.Model.DOF>> WithoutDataLoad => a => new SelteRia.DBData.Primary.Model.DOF()
		{
			ID = a.ID,
			Name = a.Name,
			DisplayName = a.DisplayName,
			SchoolID = a.SchoolID,
			FolderID = a.FolderID,
			Status = a.Status,
			Version = a.Version,
			StatusMessage = a.StatusMessage,
			CreatedBy = a.CreatedBy,
			CreatedOn = a.CreatedOn,
			EditedOn = a.EditedOn,
			EditedBy = a.EditedBy,
			RecycledBy = a.RecycledBy,
			RecycledOn = a.RecycledOn,
			NeedsPublish = a.NeedsPublish,
			PublishedBy = a.PublishedBy,
			PublishStatus = a.PublishStatus,
			FileHash = a.FileHash,
			StorageToken = a.StorageToken,
		};

		/// <summary>
		/// Same projection with FileData included, for when the file contents are needed.
		/// </summary>
		public static Expression<Func<SelteRia.DBData.Primary.Model.DOF, SelteRia.DBData.Primary.Model.DOF>> WithDataLoad => a => new SelteRia.DBData.Primary.Model.DOF()
		{
			ID = a.ID,
			Name = a.Name,
			DisplayName = a.DisplayName,
			SchoolID = a.SchoolID,
			FolderID = a.FolderID,
			Status = a.Status,
			Version = a.Version,
			FileData = a.FileData,
			StatusMessage = a.StatusMessage,
			CreatedBy = a.CreatedBy,
			CreatedOn = a.CreatedOn,
			EditedOn = a.EditedOn,
			EditedBy = a.EditedBy,
			RecycledBy = a.RecycledBy,
			RecycledOn = a.RecycledOn,
			NeedsPublish = a.NeedsPublish,
			PublishedBy = a.PublishedBy,
			PublishStatus = a.PublishStatus,
			FileHash = a.FileHash,
			StorageToken = a.StorageToken,
		};

		/// <summary>
		/// Projects straight to the model, with the same enum casts and UTC marking as the
		/// constructor, but leaves FileData and PublishDate at their defaults.
		/// </summary>
		public static Expression<Func<SelteRia.DBData.Primary.Model.DOF, DOF>> ModelWithoutDataLoad => a => new DOF()
		{
			ID = a.ID,
			Name = a.Name,
			DisplayName = a.DisplayName,
			SchoolID = a.SchoolID,
			FolderID = a.FolderID,
			Status = (Stateful.CurrentStatus)a.Status,
			Version = (TDS_SystemFileDetails.FileVersion)a.Version,
			StatusMessage = a.StatusMessage,
			CreatedBy = a.CreatedBy,
			CreatedOn = DateTime.SpecifyKind(a.CreatedOn, DateTimeKind.Utc),
			EditedOn = DateTime.SpecifyKind(a.EditedOn, DateTimeKind.Utc),
			EditedBy = a.EditedBy,
			RecycledBy = a.RecycledBy,
			RecycledOn = a.RecycledOn == null ? null : DateTime.SpecifyKind(a.RecycledOn.Value, DateTimeKind.Utc),
			NeedsPublish = a.NeedsPublish,
			PublishedBy = a.PublishedBy,
			PublishStatus = a.PublishStatus == null ? null : (Stateful.CurrentStatus)a.PublishStatus,
			FileHash = a.FileHash,
			StorageToken = a.StorageToken,
		};
	}
}
