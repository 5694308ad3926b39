/*
 * Adds two columns to the Users table as an Entity Framework Core migration: a required boolean
 * flag and an optional byte-array column. Down logs the call stack through Serilog before dropping
 * both columns, so reverting erases their stored values.
 */
using Serilog;
using syreren.Configurations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable
#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace syreren.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(DatabaseContext))]
    [Migration("20260126092945_addMFAColumnsInUser")]
    public partial class addMFAColumnsInUser : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The default of false fills existing rows, which this non-nullable column needs when
            // rows are already present.
            migrationBuilder.AddColumn<bool>(
                name: "IsMfaConfigured",
                table: "Users",
                type: "boolean",
                nullable: false,
                defaultValue: false);

            // Nullable, so existing rows stay empty without needing a default.
            migrationBuilder.AddColumn<byte[]>(
                name: "MFASecretKey",
                table: "Users",
                type: "bytea",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Any failure while capturing the stack is caught, so logging never stops the columns
            // from being dropped.
            try
            {
                // Passing true asks for file and line details where symbols are available.
                var stack = new System.Diagnostics.StackTrace(true);

                 Log.Information("Down() triggered! Call stack:\n{Stack}", stack.ToString());
            }
            catch
            {
                 Log.Information("Down() triggered! (failed to capture stack)");
            }
            migrationBuilder.DropColumn(
                name: "IsMfaConfigured",
                table: "Users");

            migrationBuilder.DropColumn(
                name: "MFASecretKey",
                table: "Users");
        }
    }
}
