using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using SelteRia.DBData.Primary;

#nullable disable

namespace SelteRia.Migrations
{
    internal partial class TDSContextModelSnapshot : ModelSnapshot
    {
    }
}
