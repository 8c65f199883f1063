using Microsoft.Extensions.Logging;
using SelteRia.DataManagers;
using SelteRia.Model;

namespace SelteRia.Business;

/// <summary>
/// Adding a daily organiser file to a folder from the bytes and name a client sends.
/// </summary>
public partial class SystemIO
{
    public static async Task<Model.DOF> AddDOF(int schoolId, int folderId, TDS_SystemFileDetails.FileVersion fileVersion, DataPackage dataPackage, int requestorId, Guid authenticationSession, ILogger logger)
    {
        return await DOFFileManager.Add(schoolId, folderId, dataPackage.Data, null, null, dataPackage.Name, dataPackage.Name, fileVersion, requestorId, authenticationSession, logger);
    }

    /// <summary>
    /// The same for bytes the client compressed before sending.
    /// </summary>
    public static async Task<Model.DOF> AddDOFCompressed(int schoolId, int folderId, TDS_SystemFileDetails.FileVersion fileVersion, DataPackage dataPackage, int requestorId, Guid authenticationSession, ILogger logger)
    {
        return await DOFFileManager.AddCompressed(schoolId, folderId, dataPackage.Data, dataPackage.Name, dataPackage.Name, fileVersion, requestorId, authenticationSession, logger);
    }
}
