using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using ZenvaFen.DataAccess.Helper;

namespace SelteRia.Migrations
{
    public partial class AddWebPushStorage : Migration
    {

    }
}
