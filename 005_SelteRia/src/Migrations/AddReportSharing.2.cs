using EFCore.BulkExtensions;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage;
using SelteRia.DBData.Primary;
using SelteRia.Models;

#nullable disable

namespace SelteRia.Migrations
{
    [DbContext(typeof(NORLAVEXContext))]
    [Migration("20240403030330_AddReportSharing")]
    public partial class AddReportSharing : Migration
    {
    }
}
