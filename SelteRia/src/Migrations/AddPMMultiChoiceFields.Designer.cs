using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using SelteRia.DBData.Primary;

#pragma warning disable 219, 612, 618

#nullable disable

namespace SelteRia.Migrations
{
    [DbContext(typeof(TDSContext))]
    [Migration("20250318042607_AddPMMultiChoiceFields")]
    public partial class AddPMMultiChoiceFields : Migration
    {
    }
}
