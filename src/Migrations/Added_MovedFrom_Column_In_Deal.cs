/*
 * Entity Framework Core migration that adds a nullable MovedFromId column to Deals, indexed and
 * referencing Boards, and switches the existing BoardId foreign key from cascading deletes to
 * Restrict. Down undoes both changes in reverse order and restores Cascade on BoardId.
 */
using System;
using syreren.Configurations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace syreren.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(DatabaseContext))]
    [Migration("20240924122352_Added_MovedFrom_Column_In_Deal")]
    public partial class Added_MovedFrom_Column_In_Deal : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The BoardId key is dropped so it can be re-added with a different delete rule.
            migrationBuilder.DropForeignKey(
                name: "FK_Deals_Boards_BoardId",
                table: "Deals");

            // Being nullable, the column is added to existing rows as NULL, with no default
            // needed.
            migrationBuilder.AddColumn<Guid>(
                name: "MovedFromId",
                table: "Deals",
                type: "uniqueidentifier",
                nullable: true);

            migrationBuilder.CreateIndex(
                name: "IX_Deals_MovedFromId",
                table: "Deals",
                column: "MovedFromId");

            // With Restrict, deleting a Board that still has Deals now fails instead of removing
            // those Deals.
            migrationBuilder.AddForeignKey(
                name: "FK_Deals_Boards_BoardId",
                table: "Deals",
                column: "BoardId",
                principalTable: "Boards",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            // Only non-NULL MovedFromId values are checked against Boards.
            migrationBuilder.AddForeignKey(
                name: "FK_Deals_Boards_MovedFromId",
                table: "Deals",
                column: "MovedFromId",
                principalTable: "Boards",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropForeignKey(
                name: "FK_Deals_Boards_BoardId",
                table: "Deals");

            // The key and index are removed before the column because the column cannot be dropped
            // while they depend on it.
            migrationBuilder.DropForeignKey(
                name: "FK_Deals_Boards_MovedFromId",
                table: "Deals");

            migrationBuilder.DropIndex(
                name: "IX_Deals_MovedFromId",
                table: "Deals");

            migrationBuilder.DropColumn(
                name: "MovedFromId",
                table: "Deals");

            // Cascade is restored here to match the state before Up ran.
            migrationBuilder.AddForeignKey(
                name: "FK_Deals_Boards_BoardId",
                table: "Deals",
                column: "BoardId",
                principalTable: "Boards",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);
        }
    }
}
