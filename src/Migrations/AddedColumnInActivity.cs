/*
 * Adds a nullable date column and a nullable integer id column to the PurchaseAndGift table, with
 * an index on the id, and Down reverses the change. Entity Framework Core runs Up when applying
 * this migration and Down when rolling back past it.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using syreren.Configurations;

namespace syreren.Migrations
{
    [DbContext(typeof(DatabaseContext))]
    [Migration("20241025100023_AddedColumnInActivity")]
    public partial class AddedColumnInActivity : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing rows take NULL and need no default value.
            migrationBuilder.AddColumn<DateTime>(
                name: "ActivityRegionInformationDate",
                table: "PurchaseAndGift",
                type: "datetime2",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "ActivityRegionInformationId",
                table: "PurchaseAndGift",
                type: "int",
                nullable: true);

            // A non-unique index on the new id column, so lookups by that id need not scan the
            // whole table.
            migrationBuilder.CreateIndex(
                name: "IX_PurchaseAndGift_ActivityRegionInformationId",
                table: "PurchaseAndGift",
                column: "ActivityRegionInformationId");
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropForeignKey(
                name: "FK_PurchaseAndGift_ActivityRegionInformations_ActivityRegionInformationId", 
                table: "PurchaseAndGift");

            // The index is dropped before the column it covers, because it depends on that column.
            migrationBuilder.DropIndex(
                name: "IX_PurchaseAndGift_ActivityRegionInformationId",
                table: "PurchaseAndGift");

            migrationBuilder.DropColumn(
                name: "ActivityRegionInformationDate",
                table: "PurchaseAndGift");

            migrationBuilder.DropColumn(
                name: "ActivityRegionInformationId",
                table: "PurchaseAndGift");
        }
    }
}
