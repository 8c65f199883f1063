/*
 * Binds the generic file manager collection to TDFFileManager and the TDF model.
 */
using SelteRia.FileIO;
using SelteRia.Model;

namespace SelteRia.DataManagers
{
    public class TDFFileManagerCollection : DataFileManagerCollection<TDFFileManager, SelteRia.Model.TDF>
    {
    }
}
