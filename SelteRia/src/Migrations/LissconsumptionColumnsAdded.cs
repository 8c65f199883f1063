/*
 * Declares an Entity Framework Core migration class whose only constructor takes no arguments and
 * does nothing.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace SelteRia.Migrations
{
    public partial class LissconsumptionColumnsAdded : Migration
    {
        /// <summary>
        /// EF Core creates migration instances through a public parameterless constructor.
        /// </summary>
        public LissconsumptionColumnsAdded()
        {
        }
    }
}
