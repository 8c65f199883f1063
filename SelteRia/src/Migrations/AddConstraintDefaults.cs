using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using SelteRia.DBData.Primary;

#nullable disable

namespace SelteRia.Migrations
{
    [DbContext(typeof(TDSContext))]
    [Migration("20230926234339_AddConstraintDefaults")]
    public partial class AddConstraintDefaults : Migration
    {
    }
}
