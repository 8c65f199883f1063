/*
 * Specializes the generic file manager collection for SOF items, adding no behavior.
 */
using Newtonsoft.Json;
using SelteRia.Model;

namespace SelteRia.DataManagers
{
    public class SOFFileManagerCollection : DataFileManagerCollection<SOFFileManager, SOF>
    {
        public SOFFileManagerCollection()
        {

        }

    }
}
