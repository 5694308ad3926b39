using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Metadata;
using syreren.Configurations;

#nullable disable

namespace syreren.Migrations
{
    [DbContext(typeof(DatabaseContext))]
    [Migration("20240924120242_UpdatedReportsTable")]
    public partial class UpdatedReportsTable : Migration
    {
        /// <summary>
        /// Existing EmailReports rows get NULL in both new columns, since they are nullable with no
        /// default; code reading them must handle null.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Counts are stored as nvarchar(max) strings, not integers, so numeric sorting or
            // summing needs conversion.
            migrationBuilder.AddColumn<string>(
                name: "OpenedCount",
                table: "EmailReports",
                type: "nvarchar(max)",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "RespondedCount",
                table: "EmailReports",
                type: "nvarchar(max)",
                nullable: true);
        }

        /// <summary>
        /// Dropping these columns discards any stored count values; rollback cannot restore them.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "OpenedCount",
                table: "EmailReports");

            migrationBuilder.DropColumn(
                name: "RespondedCount",
                table: "EmailReports");
        }
    }
}
