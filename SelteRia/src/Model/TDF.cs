using System;
using System.Linq.Expressions;
using System.Runtime.Serialization;

namespace SelteRia.Model
{
  /// <summary>
  /// File record model; the stored content is filled only when the source record was loaded with
  /// its data.
  /// </summary>
  [DataContract]
  public class TDF : DataFile
  {
    /// <summary>
    /// Set only by the internal record constructor; instances from the public constructor or from
    /// ModelWithoutDataLoad keep it null, so Data returns null for them.
    /// </summary>
    private readonly DBData.Primary.Model.TDFX tdfData = null;

    /// <summary>
    ///   This property is only set when a TDF is created by an internal call. This call will not be made by the web API or any public access.
    ///   The calling application will use the internal accessor to get the TDFData object and use it to write to the database.
    /// </summary>
    internal DBData.Primary.Model.TDFX Data => this.tdfData;

    /// <summary>
    /// Initializes a new instance of the <see cref="TDF"/> class.
    /// </summary>
    public TDF()
    { }

    /// <summary>
    /// Initializes a new instance of the <see cref="TDF"/> class.
    /// </summary>
    /// <param name="tdfx">The TDFX.</param>
    internal TDF(DBData.Primary.Model.TDFX tdfx) : this(tdfx, null)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="TDF"/> class.
    /// </summary>
    /// <param name="tdfx">The TDFX.</param>
    /// <param name="publishDate">The publish date.</param>
    internal TDF(DBData.Primary.Model.TDFX tdfx, DateTime? publishDate)
    {
      ID = tdfx.ID;
      Name = tdfx.Name;
      DisplayName = tdfx.DisplayName;
      SchoolID = tdfx.SchoolID;
      FolderID = tdfx.FolderID;
      // Reading the content may fail when the record came from a projection without it; the model
      // then carries null content instead of failing construction.
      try
      {
        FileData = tdfx.FileData;
      }
      catch (Exception)
      {
        FileData = null;
      }


      // Stored integers are cast straight to the enums; a value with no matching member is kept as
      // an unnamed enum value rather than rejected.
      Status = (Stateful.CurrentStatus)tdfx.Status;
      Version = (TDS_SystemFileDetails.FileVersion)tdfx.Version;
      StatusMessage = tdfx.StatusMessage;

      // The publish date comes from the caller, not from the record; the single-argument
      // constructor leaves it null.
      PublishDate = publishDate;

      CreatedBy = tdfx.CreatedBy;
      // SpecifyKind only labels the stored value as UTC without shifting it, so 09:00 read back
      // stays 09:00 UTC.
      CreatedOn = DateTime.SpecifyKind(tdfx.CreatedOn, DateTimeKind.Utc);
      EditedOn = DateTime.SpecifyKind(tdfx.EditedOn, DateTimeKind.Utc);
      EditedBy = tdfx.EditedBy;
      RecycledBy = tdfx.RecycledBy;
      RecycledOn = tdfx.RecycledOn is null ? null : DateTime.SpecifyKind(tdfx.RecycledOn.Value, DateTimeKind.Utc);
      NeedsPublish = tdfx.NeedsPublish;
      PublishedBy = tdfx.PublishedBy;
      PublishStatus = (Stateful.CurrentStatus?)tdfx.PublishStatus;
      FileHash = tdfx.FileHash;
      StorageToken = tdfx.StorageToken;

      // Kept so internal callers can write changes back through Data onto the same tracked record.
      tdfData = tdfx;
    }

    /// <summary>
    /// Projection that copies every column except the content, so listing files avoids loading file
    /// bodies.
    /// </summary>
    public static Expression<Func<DBData.Primary.Model.TDFX, DBData.Primary.Model.TDFX>> WithoutDataLoad =>
    a => new DBData.Primary.Model.TDFX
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
    /// Same projection with FileData included; both member lists must be kept in step when columns
    /// are added.
    /// </summary>
    public static Expression<Func<DBData.Primary.Model.TDFX, DBData.Primary.Model.TDFX>> WithDataLoad =>
    a => new DBData.Primary.Model.TDFX
    {
      ID = a.ID,
      Name = a.Name,
      DisplayName = a.DisplayName,
      SchoolID = a.SchoolID,
      FolderID = a.FolderID,
      FileData = a.FileData,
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
    /// Builds the model directly in the query without content; PublishDate and Data stay unset on
    /// these instances.
    /// </summary>
    public static Expression<Func<DBData.Primary.Model.TDFX, TDF>> ModelWithoutDataLoad =>
        a => new TDF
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
          RecycledOn = a.RecycledOn.HasValue ? DateTime.SpecifyKind(a.RecycledOn.Value, DateTimeKind.Utc) : null,
          NeedsPublish = a.NeedsPublish,
          PublishedBy = a.PublishedBy,
          PublishStatus = (Stateful.CurrentStatus?)a.PublishStatus,
          FileHash = a.FileHash,
          StorageToken = a.StorageToken,
        };
  }
}
