using SelteRia.DBData.Primary.Model;
using ZenvaFen;

namespace SelteRia.Business
{
	public partial class PersonData
	{
	}
}
