/*
 * Rolls back this Entity Framework Core migration: Down drops five tables for note templates, note
 * categories and reports, then removes the CountryCode column from Organizations and Contacts,
 * discarding any data they hold.
 */
#nullable disable

using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace syreren.Migrations;

/// <inheritdoc />
public partial class NoteTemplatesAndEmailReportsTable : Migration
{
    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        migrationBuilder.DropTable(
            name: "EmailReports");

        migrationBuilder.DropTable(
            name: "NoteTemplateTeams");

        migrationBuilder.DropTable(
            name: "RequestedReports");

        migrationBuilder.DropTable(
            name: "NoteTemplates");

        migrationBuilder.DropTable(
            name: "NoteCategories");

        // The same column name is dropped from two tables, Organizations here and Contacts below.
        migrationBuilder.DropColumn(
            name: "CountryCode",
            table: "Organizations");

        migrationBuilder.DropColumn(
            name: "CountryCode",
            table: "Contacts");
    }
}
