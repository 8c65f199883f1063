using System.Collections.Generic;
using System.Xml.Serialization;

namespace SelteRia.FileIO
{
    /// <summary>
    /// Represents a specific implementation of a container for
    /// file attribute data
    /// </summary>
    public class DataContainer<T> : List<T>, IDataContainer
    {
        
    }
}
