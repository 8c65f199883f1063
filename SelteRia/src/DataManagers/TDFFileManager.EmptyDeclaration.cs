using SelteRia.FileIO.ReaderWriters;

namespace SelteRia.DataManagers
{
    public partial class TDFFileManager : DataFileManager<Model.TDF, TDFFileReaderWriter>
    {
    }
}
