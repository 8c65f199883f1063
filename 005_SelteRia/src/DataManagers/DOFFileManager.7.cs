using Microsoft.EntityFrameworkCore;
using SelteRia.Base_Business_Objects.IO.DataSets.Interfaces;
using SelteRia.Base_Business_Objects.IO.Factories;
using SelteRia.Base_Business_Objects.Model;
using SelteRia.Cache.BusinessObjectCaches;
using SelteRia.Cache.BusinessObjectCaches.TDArchive;
using SelteRia.Cache.BusinessObjectCaches.TDIn;
using SelteRia.Cache.ItemCaches;
using SelteRia.Data;
using SelteRia.DBData;
using SelteRia.DBData.Primary.CalendarEvent;
using SelteRia.DBData.Primary.Data;
using SelteRia.DBData.Primary.Model;
using SelteRia.DBData.Primary.ReadOnly;
using SelteRia.DBData.Primary.SPModels;
using SelteRia.Extensions;
using SelteRia.FileIO;
using SelteRia.FileIO.ReaderWriters;
using SelteRia.Helpers;
using SelteRia.Model;
using SelteRia.Model.FileIO;
using SelteRia.Model.IOMapping;
using SelteRia.Model.TDArchive;
using SelteRia.UIHelpers;
using NORLAVEX_Utility_DateTime.BusinessDateTime;
using NORLAVEX_Utility.Repository.Enum.Archiving;
using NORLAVEX_Utility_DateTime.Extensions.TimeSpans;
using NORLAVEX_Utility.ExternalSQLServerData.Local.AzureStorage;
using ZenvaFen_Database.Provider.Base;
using EF.TrackableEntities.Core.Interfaces;
using SelteRia.Interfaces;
using SelteRia.Services.Mapping;
using EF.TrackableEntities.Extensions.Entities;
using SelteRia.SingletonServices.Interfaces;
using SelteRia.UnitOfWork.Base.Interface;
using SelteRia.UnitOfWork.Interfaces.Mapping;

namespace SelteRia.DataManagers
{
	public partial class DOFFileManager:DataFileManager<
	Model.DOF, FileIO.ReaderWriters.DOFFileReaderWriter>
	{
	}
}
