#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace SelteRia.Migrations
{
    /// <inheritdoc />
    [Microsoft.EntityFrameworkCore.Infrastructure.DbContext(typeof(DBData.Primary.TDSContext))]
    [Microsoft.EntityFrameworkCore.Migrations.Migration("20240624000416_AddYearLevelTableFacultyDeleteFlag")]
    public partial class AddYearLevelTableFacultyDeleteFlag : Microsoft.EntityFrameworkCore.Migrations.Migration
    {
    }
}
