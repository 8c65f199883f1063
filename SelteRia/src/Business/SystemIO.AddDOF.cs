using Microsoft.Extensions.Logging;
using SelteRia.DataManagers;
using SelteRia.Model;

namespace SelteRia.Business;

/// <summary>
/// Adding a school file (daily organiser, timetable, student options, or a ZIP of them) to a folder from the bytes and name a client
/// sends: compressed bytes are unpacked by the file manager, and an overwrite replaces the folder's file of the
/// package's name.
/// </summary>
public partial class SystemIO
{
    public static async Task<Model.DOF> AddDOF(int schoolId, int folderId, TDS_SystemFileDetails.FileVersion fileVersion, DataPackage dataPackage, int requestorId, Guid authenticationSession, ILogger logger)
    {
        return await AddDOF(schoolId, folderId, fileVersion, dataPackage, false, false, requestorId, authenticationSession, logger);
    }

    public static async Task<Model.DOF> AddDOF(int schoolId, int folderId, TDS_SystemFileDetails.FileVersion fileVersion, DataPackage dataPackage, bool compressed, bool overwrite, int requestorId, Guid authenticationSession, ILogger logger)
    {
        string overwriteName = overwrite ? dataPackage.Name : null;
        return compressed
            ? await DOFFileManager.AddCompressed(schoolId, folderId, dataPackage.Data, dataPackage.Name, dataPackage.Name, fileVersion, requestorId, authenticationSession, logger, overwriteName)
            : await DOFFileManager.Add(schoolId, folderId, dataPackage.Data, null, null, dataPackage.Name, dataPackage.Name, fileVersion, requestorId, authenticationSession, logger, overwriteName);
    }

    public static async Task<Model.TDF> AddTDF(int schoolId, int folderId, TDS_SystemFileDetails.FileVersion fileVersion, DataPackage dataPackage, bool compressed, bool overwrite, int requestorId, Guid authenticationSession, ILogger logger)
    {
        string overwriteName = overwrite ? dataPackage.Name : null;
        return compressed
            ? await TDFFileManager.AddCompressed(schoolId, folderId, dataPackage.Data, dataPackage.Name, dataPackage.Name, fileVersion, requestorId, authenticationSession, logger, overwriteName)
            : await TDFFileManager.Add(schoolId, folderId, dataPackage.Data, null, null, dataPackage.Name, dataPackage.Name, fileVersion, requestorId, authenticationSession, logger, overwriteName);
    }

    public static async Task<Model.SOF> AddSOF(int schoolId, int folderId, TDS_SystemFileDetails.FileVersion fileVersion, DataPackage dataPackage, bool compressed, bool overwrite, int requestorId, Guid authenticationSession, ILogger logger)
    {
        string overwriteName = overwrite ? dataPackage.Name : null;
        return compressed
            ? await SOFFileManager.AddCompressed(schoolId, folderId, dataPackage.Data, dataPackage.Name, dataPackage.Name, fileVersion, requestorId, authenticationSession, logger, overwriteName)
            : await SOFFileManager.Add(schoolId, folderId, dataPackage.Data, null, null, dataPackage.Name, dataPackage.Name, fileVersion, requestorId, authenticationSession, logger, overwriteName);
    }

    /// <summary>
    /// The timetable and daily organiser files of a ZIP package; the entry names come back.
    /// </summary>
    public static async Task<IEnumerable<string>> AddZIP(int schoolId, int folderId, DataPackage dataPackage, int requestorId, Guid authenticationSession, ILogger logger)
    {
        return await FileManager.AddZIP(schoolId, folderId, dataPackage.Data, dataPackage.Name, requestorId, authenticationSession, logger);
    }
}
