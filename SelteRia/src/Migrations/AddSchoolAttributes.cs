using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using SelteRia.DBData.Primary;

#nullable disable

namespace SelteRia.Migrations {
    [DbContext(typeof(TDSContext))]
    [Migration("20241016002658_AddSchoolAttributes")]
    public partial class AddSchoolAttributes : Migration {
    }
}
