using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using SelteRia.DBData.Primary;
using Microsoft.EntityFrameworkCore;

#nullable disable

namespace SelteRia.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(TDSContext))]
    [Migration("20240527035016_ExtendGenderColumn")]
    public partial class ExtendGenderColumn : Migration
    {
    }
}
