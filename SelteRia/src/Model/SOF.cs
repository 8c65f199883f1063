/*
 * Builds SOF file models from SOFX records. The record constructor copies each field, casts stored
 * integers to the status and version enums, relabels dates as UTC and keeps the record in Data.
 * PublishDate comes from a separate argument. Three static expression trees serve as query
 * projections: WithoutDataLoad copies a SOFX without FileData, and WithDataLoad includes it.
 * ModelWithoutDataLoad builds a SOF directly through the parameterless constructor, so Data stays
 * null there and PublishDate is unset.
 */
using System;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using SelteRia.DBData.Primary.Model;
using static SelteRia.Model.TDS_SystemFileDetails;

namespace SelteRia.Model;

[DataContract]
public class SOF : DataFile
{
    /// <summary>
    /// Set only by the record constructors; null on an object built any other way.
    /// </summary>
    private readonly SOFX sofData;
    internal SOFX Data { get => sofData; }

    public SOF() { }
    internal SOF(SOFX sofx) : this(sofx, null) { }
    internal SOF(SOFX sofx, DateTime? publishDate)
    {
        ID = sofx.ID;
        Name = sofx.Name;
        DisplayName = sofx.DisplayName;
        SchoolID = sofx.SchoolID;
        FolderID = sofx.FolderID;
        // Any exception while reading FileData is caught and leaves FileData null instead of
        // failing the whole mapping.
        try { FileData = sofx.FileData; } catch (Exception) { FileData = null; }
        // The casts check nothing: a stored number with no matching member still becomes an enum
        // value.
        Status = (Stateful.CurrentStatus)sofx.Status;
        Version = (FileVersion)sofx.Version;
        // The one-argument constructor passes null here.
        PublishDate = publishDate;
        StatusMessage = sofx.StatusMessage;
        CreatedBy = sofx.CreatedBy;
        CreatedOn = DateTime.SpecifyKind(sofx.CreatedOn, DateTimeKind.Utc);
        EditedOn = DateTime.SpecifyKind(sofx.EditedOn, DateTimeKind.Utc);
        EditedBy = sofx.EditedBy;
        RecycledBy = sofx.RecycledBy;
        RecycledOn = sofx.RecycledOn.HasValue
            ? DateTime.SpecifyKind(sofx.RecycledOn.Value, DateTimeKind.Utc)
            : null;
        NeedsPublish = sofx.NeedsPublish;
        PublishedBy = sofx.PublishedBy;
        // A null stored PublishStatus stays null; otherwise it is cast like Status.
        PublishStatus = sofx.PublishStatus.HasValue ? (Stateful.CurrentStatus)sofx.PublishStatus.GetValueOrDefault() : null;
        FileHash = sofx.FileHash;
        StorageToken = sofx.StorageToken;

        this.sofData = sofx;
    }

    /// <summary>
    /// Lists every column except FileData. As an expression tree, a LINQ query provider can
    /// translate it into a column selection instead of loading whole records.
    /// </summary>
    public static Expression<Func<SOFX, SOFX>> WithoutDataLoad => a =>
        new SOFX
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
            StorageToken = a.StorageToken
        };
    /// <summary>
    /// Matches WithoutDataLoad except that FileData is also copied.
    /// </summary>
    public static Expression<Func<SOFX, SOFX>> WithDataLoad => a =>
        new SOFX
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
            StorageToken = a.StorageToken
        };
    /// <summary>
    /// The same nullable cast and UTC relabelling as the constructor, written inline so they stay
    /// inside the expression tree.
    /// </summary>
    public static Expression<Func<SOFX, SOF>> ModelWithoutDataLoad => a =>
        new SOF
        {
            ID = a.ID,
            Name = a.Name,
            DisplayName = a.DisplayName,
            SchoolID = a.SchoolID,
            FolderID = a.FolderID,
            Status = (Stateful.CurrentStatus)a.Status,
            Version = (FileVersion)a.Version,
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
            StorageToken = a.StorageToken
        };
}
