using Microsoft.Extensions.Logging;
using Microsoft.EntityFrameworkCore;
using SelteRia.DataManagers;
using SelteRia.Model;
using static SelteRia.Model.TDS_SystemFileDetails;

namespace SelteRia.Business;

/// <summary>
/// Publishing a timetable file into an archive group: the file is stored in the school's published
/// timetables folder and archived in the group from its start date.
/// </summary>
public partial class TDArchiveData
{
    /// <summary>
    /// True when the start date is blocked in the group: a timetable published there with that
    /// start was recycled and its block not yet cleared.
    /// </summary>
    public static async Task<bool> TD_Blocked(int schoolId, int archiveGroupId, DateTime startDate, int requestorId)
    {
        await DataAccessSecurity.CheckArchiveGroupAccess(archiveGroupId, requestorId);

        return await SettingsData.GetSetting(schoolId, $"TDFArchiveBlockingDate-{archiveGroupId}-{startDate:yyyyMMdd}", requestorId) == "true";
    }

    public static async Task<Model.TDArchive.TDArchive> TD_Publish(int schoolId, int archiveGroupId, Model.TDArchive.PublishedTimetableInfo info, int requestorId, Guid authenticationSession, ILogger logger)
    {
        return await TD_PublishOverwrite(schoolId, archiveGroupId, null, info, requestorId, authenticationSession, logger);
    }

    /// <summary>
    /// With an overwrite name, the stored file of that name is replaced and a clashing start date
    /// in the group is published anyway; an empty name is none, as the file's add reads it.
    /// </summary>
    public static async Task<Model.TDArchive.TDArchive> TD_PublishOverwrite(int schoolId, int archiveGroupId, string? overwriteName, Model.TDArchive.PublishedTimetableInfo info, int requestorId, Guid authenticationSession, ILogger logger)
    {
        await DataAccessSecurity.CheckArchiveGroupAccess(archiveGroupId, requestorId);
        await CheckStartDateFree(archiveGroupId, info.StartDate, !string.IsNullOrEmpty(overwriteName));

        NORLAVEX_Folder folder = await PublishedTimetablesFolder(schoolId, requestorId);

        // Without a version the file's extension decides, as for zip imports: .tdf9 and .ptf9 are
        // version 9 files, the rest version 10.
        string extension = (System.IO.Path.GetExtension(info.Data.Name) ?? "").ToLower();
        FileVersion version = info.Version ?? (extension == ".tdf9" || extension == ".ptf9" ? FileVersion.V9 : FileVersion.V10);

        // The desktop app compresses the file it publishes (UtilityMethods.CompressByteStream).
        Model.TDF tdf = await TDFFileManager.AddCompressed(schoolId, folder.ID, info.Data.Data, info.Data.Name, info.Data.Name, version, requestorId, authenticationSession, logger, overwriteName);

        return await ArchivePublished(schoolId, archiveGroupId, tdf.ID, info, requestorId, !string.IsNullOrEmpty(overwriteName));
    }

    /// <summary>
    /// Publishes a timetable file the school already holds: a copy of it goes into the published
    /// timetables folder (over the stored file of the overwrite name, if one is given) and is
    /// archived in the group as TD_PublishOverwrite archives new bytes.
    /// </summary>
    public static async Task<Model.TDArchive.TDArchive> TD_PublishExisting(int schoolId, int archiveGroupId, int fileId, string? overwriteName, Model.TDArchive.PublishedTimetableInfo info, int requestorId, Guid authenticationSession, ILogger logger)
    {
        await DataAccessSecurity.CheckArchiveGroupAccess(archiveGroupId, requestorId);
        await DataAccessSecurity.CheckListForTDFX(fileId, requestorId);
        await CheckStartDateFree(archiveGroupId, info.StartDate, !string.IsNullOrEmpty(overwriteName));

        NORLAVEX_Folder folder = await PublishedTimetablesFolder(schoolId, requestorId);

        using TDFFileManager file = FileManager.GetTDF(fileId, requestorId, logger, authenticationSession);
        TDFFileManager copy = (TDFFileManager)await file.Copy(folder.ID, overwriteName);

        return await ArchivePublished(schoolId, archiveGroupId, copy.FileID, info, requestorId, !string.IsNullOrEmpty(overwriteName));
    }

    private static async Task<NORLAVEX_Folder> PublishedTimetablesFolder(int schoolId, int requestorId)
    {
        return (await FolderData.GetBaseArchiveFolder(schoolId, requestorId)).FirstOrDefault()
            ?? throw new ItemNotFoundException("The school has no published timetables folder");
    }

    /// <summary>
    /// A start date already published in the group is refused, as TD_Add refuses it, before the
    /// file is stored, so a refused publish leaves no file in the published timetables folder.
    /// </summary>
    private static async Task CheckStartDateFree(int archiveGroupId, DateTime startDate, bool overwrite)
    {
        using DBData.Primary.TDSContext db = new();
        if (!overwrite && await db.Archive_TDs.AnyAsync(a => a.ArchiveGroupID == archiveGroupId && a.StartDate.Date == startDate.Date && !a.TDF.RecycledBy.HasValue && !a.TDF.Deleted))
            throw new Exception("There is already a published timetable in the " + (await db.ArchiveGroups.Where(a => a.ID == archiveGroupId).Select(a => a.Name).FirstOrDefaultAsync())?.Replace("_", " for ") + " with a start date of " + startDate);
    }

    /// <summary>
    /// Archives the stored timetable file in the group from the publish info's start date. An
    /// overwrite replaces the archive the overwritten file already has in the group from that date
    /// (republished with the file's new data) rather than adding a second one beside it.
    /// </summary>
    private static async Task<Model.TDArchive.TDArchive> ArchivePublished(int schoolId, int archiveGroupId, int tdfId, Model.TDArchive.PublishedTimetableInfo info, int requestorId, bool overwrite)
    {
        using (DBData.Primary.TDSContext db = new())
        {
            DBData.Primary.Model.Archive_TD? replaced = overwrite ? await db.Archive_TDs.FirstOrDefaultAsync(a => a.TDFID == tdfId && a.ArchiveGroupID == archiveGroupId && a.StartDate.Date == info.StartDate.Date) : null;
            if (replaced != null)
                return (await TD_Update(schoolId, new[] { new Model.TDArchive.TDArchive(replaced) { Comments = info.Comment } }, requestorId)).First();
        }

        Model.TDArchive.TDArchive archive = new Model.TDArchive.TDArchive()
        {
            TDFID = tdfId,
            ArchiveGroupID = archiveGroupId,
            StartDate = info.StartDate,
            Comments = info.Comment,
            // The spare field labels come with the file's import settings; empty until then, as the import stores none.
            StudentSparefield1 = "", StudentSparefield2 = "", StudentSparefield3 = "", TeacherSparefield1 = "", TeacherSparefield2 = "", TeacherSparefield3 = ""
        };

        return (await TD_Add(schoolId, new[] { archive }, requestorId, overwrite)).First();
    }
}
