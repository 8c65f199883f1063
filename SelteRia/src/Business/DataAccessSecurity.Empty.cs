using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using ZenvaFen;

namespace SelteRia.Business;

public partial class DataAccessSecurity
{
}
