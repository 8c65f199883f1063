#nullable disable
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using SelteRia.DBData.Primary;

namespace SelteRia.Migrations
{
    [DbContext(typeof(TDSContext))]
    [Migration("20250721062311_TimetableStructure")]
    public partial class TimetableStructure : Migration
    {

    }
}
