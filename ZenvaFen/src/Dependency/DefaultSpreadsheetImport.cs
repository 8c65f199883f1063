/*
 * ISpreadsheetImport implementation exposing ImportType, which takes a file id, an import type
 * name and a DataTable.
 */
using System.Threading.Tasks;
using System.Data;

namespace ZenvaFen.Dependency
{
    public class DefaultSpreadsheetImport : ISpreadsheetImport
    {
        public Task<ISpreadsheetImportResult> ImportType(long fileId, string type, DataTable data)
        {
            throw new NotImplementedException();
        }
    }
}
