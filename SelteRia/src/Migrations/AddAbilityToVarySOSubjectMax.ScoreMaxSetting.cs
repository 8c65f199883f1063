/*
 * EF Core migration that seeds a 'SOSubjectScoreMax' setting with value 100 for each contracting
 * organization, keyed by that organization's key as text.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using SelteRia.DBData.Primary;

#nullable disable

namespace SelteRia.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(TDSContext))]
    [Migration("20241110221231_AddAbilityToVarySOSubjectMax")]
    public partial class AddAbilityToVarySOSubjectMax : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The existence check spans all businesses: if any row with this name already exists,
            // nothing is inserted. Otherwise one row is added per CONTRACTINGORGANIZATION row, so
            // three organizations yield three settings.
            migrationBuilder.Sql(@"
                IF NOT EXISTS (SELECT 1 FROM SETTINGS WHERE SettingsName = 'SOSubjectScoreMax')
                BEGIN
                    INSERT INTO SETTINGS (SettingsName, SettingsValue, BusinessKey, CreatorKey, CreateDate)
                   SELECT 'SOSubjectScoreMax', 100, CAST(ContractingOrganizationKey AS VARCHAR(50)), CreatorKey, GETDATE() FROM CONTRACTINGORGANIZATION;
                END
            ");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
        }
    }
}
