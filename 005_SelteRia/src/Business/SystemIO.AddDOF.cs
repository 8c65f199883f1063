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
}
