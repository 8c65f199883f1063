using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

namespace SelteRia.Migrations
{
    public partial class AddWebPushStorage : Migration
    {

    }
}
