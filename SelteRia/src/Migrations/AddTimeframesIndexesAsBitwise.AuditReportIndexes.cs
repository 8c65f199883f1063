/*
 * Adds nine non-unique covering indexes to tables in the analytics schema and removes them again
 * on rollback. Up creates two filtered indexes on viewauditreportdata_v3 and seven unfiltered ones
 * on countdata. Each index carries SQL Server INCLUDE columns, so a query that reads only those
 * columns can be answered from the index alone. Down drops the same nine by name, schema and
 * table. These values must match Up exactly, or the rollback fails.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace SelteRia.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(SelteRia.DBData.Primary.TDSContext))]
    [Migration("20251104044813_AddTimeframesIndexesAsBitwise")]
    public partial class AddTimeframesIndexesAsBitwise : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {

            // The filter keeps only rows where theme, food type and compliance are all null and
            // date_range equals 1. A query can use this index only when its WHERE clause implies
            // every one of those predicates.
            migrationBuilder.CreateIndex(
                name: "audit_search_idx",
                schema: "analytics",
                table: "viewauditreportdata_v3",
                column: "location_id",
                filter: "(theme_id IS NULL) AND (foodtype_id IS NULL) AND (compliance_id IS NULL) AND (date_range = 1)")
                .Annotation("SqlServer:Include", new[] { "audit_id", "audit_username", "location_name", "time_score", "percentage_score", "umbrella_repeat_id" });

            // The filter leaves theme_id free, so per-theme rows are indexed. Within those rows
            // compliance_id and foodtype_id are always null, so in practice entries are ordered by
            // location_id alone.
            migrationBuilder.CreateIndex(
                name: "audit_theme_search_idx",
                schema: "analytics",
                table: "viewauditreportdata_v3",
                columns: new[] { "location_id", "compliance_id", "foodtype_id" },
                filter: "(compliance_id IS NULL) AND (foodtype_id IS NULL) AND (date_range = 1)")
                .Annotation("SqlServer:Include", new[] { "theme_id", "theme_score", "audit_id" });

            // The key order is location, region, area, so a seek needs location_id. A query
            // filtering only on region_id or area_id can at best scan this index. It has no
            // filter, so it covers every countdata row.
            migrationBuilder.CreateIndex(
                name: "countdata_location_idx",
                schema: "analytics",
                table: "countdata",
                columns: new[] { "location_id", "region_id", "area_id" })
                .Annotation("SqlServer:Include", new[] { "position_id", "compliance_id", "user_id", "foodtype_id", "product_id", "areaperson_id" });

            // The remaining countdata indexes each key a single id column and include the columns
            // read alongside it. Every included name must exist on the table, or the index
            // creation fails.
            migrationBuilder.CreateIndex(
                name: "countdata_position_idx",
                schema: "analytics",
                table: "countdata",
                column: "position_id")
                .Annotation("SqlServer:Include", new[] { "location_id", "region_id", "link_latest", "compliance_id" });

            migrationBuilder.CreateIndex(
                name: "countdata_product_idx",
                schema: "analytics",
                table: "countdata",
                column: "product_id")
                .Annotation("SqlServer:Include", new[] { "location_id", "region_id", "user_id", "link_latest", "compliance_id" });

            migrationBuilder.CreateIndex(
                name: "countdata_areaperson_idx",
                schema: "analytics",
                table: "countdata",
                column: "areaperson_id")
                .Annotation("SqlServer:Include", new[] { "location_id", "region_id", "position_id", "compliance_id", "user_id", "link_latest" });

            migrationBuilder.CreateIndex(
                name: "countdata_compliance_idx",
                schema: "analytics",
                table: "countdata",
                column: "compliance_id")
                .Annotation("SqlServer:Include", new[] { "location_id", "region_id", "position_id", "user_id", "link_latest" });

            migrationBuilder.CreateIndex(
                name: "countdata_foodtype_idx",
                schema: "analytics",
                table: "countdata",
                column: "foodtype_id")
                .Annotation("SqlServer:Include", new[] { "location_id", "region_id", "position_id", "compliance_id", "product_id", "user_id", "link_latest" });

            // user_id is keyed here and also included in several of the indexes above, so lookups
            // by another id can read it without a key lookup.
            migrationBuilder.CreateIndex(
                name: "countdata_user_idx",
                schema: "analytics",
                table: "countdata",
                column: "user_id")
                .Annotation("SqlServer:Include", new[] { "location_id", "region_id", "position_id", "compliance_id", "link_latest" });
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {

            // Each drop passes schema analytics because the tables live outside the default
            // schema. Without it, the drop would look for the table in the default schema and
            // fail.
            migrationBuilder.DropIndex(
                name: "audit_search_idx",
                schema: "analytics",
                table: "viewauditreportdata_v3");

            migrationBuilder.DropIndex(
                name: "audit_theme_search_idx",
                schema: "analytics",
                table: "viewauditreportdata_v3");

            // The indexes do not depend on one another, so they can be dropped in any order. This
            // one is the composite location, region, area index.
            migrationBuilder.DropIndex(
                name: "countdata_location_idx",
                schema: "analytics",
                table: "countdata");

            migrationBuilder.DropIndex(
                name: "countdata_position_idx",
                schema: "analytics",
                table: "countdata");

            migrationBuilder.DropIndex(
                name: "countdata_product_idx",
                schema: "analytics",
                table: "countdata");

            migrationBuilder.DropIndex(
                name: "countdata_areaperson_idx",
                schema: "analytics",
                table: "countdata");

            migrationBuilder.DropIndex(
                name: "countdata_compliance_idx",
                schema: "analytics",
                table: "countdata");

            migrationBuilder.DropIndex(
                name: "countdata_foodtype_idx",
                schema: "analytics",
                table: "countdata");

            // This is the last index created in Up. Once it is dropped, no index from this
            // migration remains.
            migrationBuilder.DropIndex(
                name: "countdata_user_idx",
                schema: "analytics",
                table: "countdata");
        }
    }
}
