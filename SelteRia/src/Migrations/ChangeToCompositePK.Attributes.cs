#nullable disable

using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using SelteRia.DBData.Primary;

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace SelteRia.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(TDSContext))]
    [Migration("20250828001126_ChangeToCompositePK")]
    public partial class ChangeToCompositePK : Migration
    {
    }
}
