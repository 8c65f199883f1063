/*
 * Model snapshot class derived from ModelSnapshot, which EF Core migration tooling compares the
 * current model against when adding a migration.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using SelteRia.DBData.Primary;

#nullable disable

namespace SelteRia.Migrations
{
    internal partial class TDSContextModelSnapshot : ModelSnapshot
    {
        public TDSContextModelSnapshot()
        {
        }
    }
}
