using Microsoft.EntityFrameworkCore;
using SelteRia.Data;
using SelteRia.DBData;
using SelteRia.DBData.Primary.Model;
using SelteRia.DBData.Primary.SPModels;
using SelteRia.FileIO;
using SelteRia.FileIO.ReaderWriters;
using SelteRia.Model;
using SelteRia.Model.IOMapping;
using SelteRia.Model.TDArchive;

namespace SelteRia.DataManagers
{
	public partial class DOFFileManager:DataFileManager<
	Model.DOF, FileIO.ReaderWriters.DOFFileReaderWriter>
	{
	}
}
