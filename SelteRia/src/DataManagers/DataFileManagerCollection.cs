/*
 * Holds typed file managers as a list and collects each manager's details into one list of data
 * files, kept in list order.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using SelteRia.FileIO;
using SelteRia.FileIO.ReaderWriters;
using SelteRia.Model;

namespace SelteRia.DataManagers
{
    public class DataFileManagerCollection<T, U> : List<T> where T : TypedFileManager<U> where U : DataFile
    {
        public IEnumerable<U> ToDataCollection()
        {
            // An empty collection yields an empty list.
            return this.Aggregate(new List<U>(), (a, t) => { a.Add(t.GetDetails()); return a; });
        }
    }
}
