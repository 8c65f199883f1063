using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;

namespace SelteRia.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(TDSContext))]
    [Migration("20250818020616_ChangeDataLinkFromSemesterToYear")]
    public partial class ChangeDataLinkFromSemesterToYear : Migration
    {
    }
}
