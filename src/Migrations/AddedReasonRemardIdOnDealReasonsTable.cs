/*
 * Adds a nullable Guid column, ReasonRemarkId, to DealReasons, indexes it, and links it to
 * ReasonRemarks.Id with a foreign key. Down undoes these steps in reverse order.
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
    [Migration("20250505092728_AddedReasonRemardIdOnDealReasonsTable")]
    public partial class AddedReasonRemardIdOnDealReasonsTable : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Being nullable lets existing DealReasons rows take null, so no default value or
            // backfill is needed.
            migrationBuilder.AddColumn<Guid>(
                name: "ReasonRemarkId",
                table: "DealReasons",
                type: "uniqueidentifier",
                nullable: true);
            
            migrationBuilder.CreateIndex(
                name: "IX_DealReasons_ReasonRemarkId",
                table: "DealReasons",
                column: "ReasonRemarkId");
            
            // With NoAction, the database rejects deleting a ReasonRemarks row while any deal
            // reason still references it, instead of cascading or setting the column to null.
            migrationBuilder.AddForeignKey(
                name: "FK_DealReasons_ReasonRemarks_ReasonRemarkId",
                table: "DealReasons",
                column: "ReasonRemarkId",
                principalTable: "ReasonRemarks",
                principalColumn: "Id",
                onDelete: ReferentialAction.NoAction);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The constraint goes first because it depends on the column.
            migrationBuilder.DropForeignKey(
                name: "FK_DealReasons_ReasonRemarks_ReasonRemarkId",
                table: "DealReasons");

            migrationBuilder.DropIndex(
                name: "IX_DealReasons_ReasonRemarkId",
                table: "DealReasons");
            
            // The column is dropped last, once the constraint and index no longer depend on it.
            migrationBuilder.DropColumn(
                name: "ReasonRemarkId",
                table: "DealReasons");
        }
    }
}
