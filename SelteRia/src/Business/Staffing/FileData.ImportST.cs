/*
 * Forwards an ST file import for a school and file to UpsertImport, along with the options and
 * requestor id, and returns the import log it produces.
 */
using AutoMapper;
using AutoMapper.QueryableExtensions;
using Microsoft.EntityFrameworkCore;
using OfficeOpenXml;
using SelteRia.DBData.Primary;
using SelteRia.Model.Staffing;
using ZenvaFen;
using ZenvaFen.Extensions;

namespace SelteRia.Business.Staffing;

public partial class FileData {
	public static async Task<ST_ImportLog> File_ImportST(
		int schoolId, int fileId,
		ST_ImportOptions options, int requestorId, Guid authenticationSession) {
		// A null options value returns an empty log rather than throwing.
		if (options is null)
			return new ST_ImportLog();

		return await UpsertImport(schoolId, fileId, options, requestorId);
	}
}
