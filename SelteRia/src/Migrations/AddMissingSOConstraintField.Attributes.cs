using SelteRia.DBData.Primary;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace SelteRia.Migrations;

/// <inheritdoc />
[DbContext(typeof(TDSContext))]
[Migration("20241118033438_AddMissingSOConstraintField")]
public partial class AddMissingSOConstraintField : Migration
{
}
