using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using System;
using System.IO.Compression;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.Model.Daily;
using SelteRia.Model.TDArchive;
using ZenvaFen;
using static SelteRia.Business.DailyOrganiser.BundleData;
using static SelteRia.Business.DailyOrganiser.TeacherDetailsData;

namespace SelteRia.Business {
    #region System Import/Export

    public partial class SystemIO {

    }

    #endregion
}
