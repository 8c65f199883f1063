using SelteRia.DBData.Primary;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

#nullable disable

namespace SelteRia.Migrations
{
    [DbContext(typeof(TDSContext))]
    [Migration("20231016012107_AddSchoolDomainIndex")]
    public partial class AddSchoolDomainIndex : Migration
    {
        public AddSchoolDomainIndex()
        {
        }
    }
}
