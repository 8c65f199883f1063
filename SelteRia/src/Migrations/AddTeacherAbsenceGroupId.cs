using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using SelteRia.DBData.Primary;
using Microsoft.EntityFrameworkCore;
namespace SelteRia.Migrations;

public partial class AddTeacherAbsenceGroupId : Migration { }
