using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using SelteRia.DBData.Primary;

#nullable disable

namespace SelteRia.Migrations;

[DbContext(typeof(TDSContext))]
[Migration("20231009232440_RemoveUserPushLink")]
public partial class RemoveUserPushLink : Migration;
