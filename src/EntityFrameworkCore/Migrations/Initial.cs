/*
 * Creates the Samples table that CMSPluginDbContext maps and drops it again on rollback; Id is the
 * required primary key, and the two text columns carry the same 128-character limit that
 * OnModelCreating sets.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace CMS.Plugin.WareCmsUtilityApi.EntityFrameworkCore.Migrations;

/// <summary>
/// No column gives a store type, so each provider maps the CLR types itself.
/// </summary>
[DbContext(typeof(CMSPluginDbContext))]
[Migration("20261213000000_Initial")]
public class Initial : Migration
{
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        migrationBuilder.CreateTable(
            name: "Samples",
            columns: table => new
            {
                Id = table.Column<Guid>(nullable: false),
                Name = table.Column<string>(maxLength: 128, nullable: true),
                Code = table.Column<string>(maxLength: 128, nullable: true)
            },
            constraints: table => table.PrimaryKey("PK_Samples", x => x.Id));
    }

    /// <summary>
    /// Rolling back drops the whole table with every sample row in it.
    /// </summary>
    protected override void Down(MigrationBuilder migrationBuilder) => migrationBuilder.DropTable("Samples");
}
