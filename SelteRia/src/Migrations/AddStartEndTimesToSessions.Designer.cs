using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using SelteRia.DBData.Primary;

#nullable disable

namespace SelteRia.Migrations
{
    [DbContext(typeof(TDSContext))]
    [Migration("20240123225529_AddStartEndTimesToSessions")]
    public partial class AddStartEndTimesToSessions : Migration
    {
        public AddStartEndTimesToSessions()
        {
        }
    }
}
