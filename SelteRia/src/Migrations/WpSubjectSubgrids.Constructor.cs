/*
 * Gives the partial EF Core migration class an empty public parameterless constructor; base
 * Migration construction does all setup.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

#nullable disable

namespace SelteRia.Migrations
{
    public partial class WpSubjectSubgrids : Migration
    {
        /// <summary>
        /// EF Core creates migrations through a parameterless constructor, so this one must remain
        /// public.
        /// </summary>
        public WpSubjectSubgrids()
        {
        }
    }
}
