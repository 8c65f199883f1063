using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using SelteRia.DBData.Primary;

#nullable disable

namespace SelteRia.Migrations
{
    [DbContext(typeof(TDSContext))]
    [Migration("20241110030519_AddMissingOptionField")]
    public partial class AddMissingOptionField : Migration
    {
    }
}
