namespace SelteRia.Migrations
{
    using Microsoft.EntityFrameworkCore.Infrastructure;
    using Microsoft.EntityFrameworkCore.Migrations;
    using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
    using SelteRia.DBData.Primary;

    [DbContext(typeof(TDSContext))]
    [Migration("20250113041055_WpSubjectTableExtension")]
    public partial class WpSubjectTableExtension : Migration
    {
    }
}
