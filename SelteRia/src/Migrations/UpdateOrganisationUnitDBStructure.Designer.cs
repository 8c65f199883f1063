using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using SelteRia.DBData.Primary;

#nullable disable

namespace SelteRia.Migrations
{
    [DbContext(typeof(TDSContext))]
    [Migration("20240529052828_UpdateOrganisationUnitDBStructure")]
    public partial class UpdateOrganisationUnitDBStructure : Migration
    {
        public UpdateOrganisationUnitDBStructure()
        {
        }
    }
}
