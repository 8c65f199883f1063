using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace SelteRia.Migrations;

public partial class ChangeSubjectYearLevelType : Migration
{
}
