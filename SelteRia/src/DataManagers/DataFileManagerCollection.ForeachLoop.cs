using System.Collections.Generic;
using SelteRia.DataManagers;
using SelteRia.Model;
using System.IO.Compression;
using TDArchive = SelteRia.Model.TDArchive;

namespace SelteRia.DataManagers;

public class DataFileManagerCollection<T,U> : List<T> where T : TypedFileManager<U> where U : DataFile
{
    /// <summary>
    /// This method extracts all T items (DataFileManager)
    /// within the collection and returns a collection of 
    /// GetDetails() which are concrete U's.
    /// </summary>
    /// <returns></returns>
    public IEnumerable<U> ToDataCollection()
    {
        // Built eagerly, calling GetDetails once per manager in collection order; an empty
        // collection yields an empty list.
        List<U> details = new();
        foreach (T item in this)
        {
            details.Add(item.GetDetails());
        }
        return details;
    }
}
