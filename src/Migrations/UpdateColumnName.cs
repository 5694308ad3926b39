/*
 * An EF Core migration that renames the Activities table's ParentActivityId column to GroupId when
 * applied, and renames it back when reverted.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using syreren.Configurations;

#nullable disable

namespace syreren.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(DatabaseContext))]
    [Migration("20240925140951_UpdateColumnName")]
    public partial class UpdateColumnName : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // A rename keeps the column's existing values, where a drop and add would lose them.
            migrationBuilder.RenameColumn(
                name: "ParentActivityId",
                table: "Activities",
                newName: "GroupId");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Down swaps name and newName from Up so that a rollback restores the earlier schema.
            migrationBuilder.RenameColumn(
                name: "GroupId",
                table: "Activities",
                newName: "ParentActivityId");
        }
    }
}
