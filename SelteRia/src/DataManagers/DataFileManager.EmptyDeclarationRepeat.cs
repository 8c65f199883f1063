using SelteRia.FileIO.ReaderWriters;
using SelteRia.Model;

namespace SelteRia.DataManagers
{

    public abstract partial class DataFileManager<T, U> : TypedFileManager<T>
        where T : DataFile
        where U : DataFileReaderWriter
    {
    }
}
