/*
 * Groups DOFFileManager instances over DOF files using the generic collection base.
 */
using SelteRia.Model;

namespace SelteRia.DataManagers;

public class DOFFileManagerCollection : DataFileManagerCollection<DOFFileManager, DOF>
{
}
