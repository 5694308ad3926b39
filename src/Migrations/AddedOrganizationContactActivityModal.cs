/*
 * Undoes a schema migration by dropping the activity, contact and organization record tables, in
 * that order.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace syreren.Migrations
{
    /// <inheritdoc />
    public partial class AddedOrganizationContactActivityModal : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Each DropTable removes the whole table with its rows, so rolling back this migration
            // discards every stored record in these three tables.
            migrationBuilder.DropTable(
                name: "ActivityRecords");

            migrationBuilder.DropTable(
                name: "ContactRecords");

            migrationBuilder.DropTable(
                name: "OrganizationRecords");
        }
    }
}
