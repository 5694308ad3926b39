/*
 * EF Core migration that lets each Deals row point to an optional Organizations row. Up adds a
 * nullable OrganizationId column, indexes it and adds a foreign key to Organizations.Id. Down
 * undoes these steps in reverse order.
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
    [Migration("20241105060309_AddedOrganizationInDeal")]
    public partial class AddedOrganizationInDeal : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable so existing Deals rows stay valid; they get null and have no organization.
            migrationBuilder.AddColumn<Guid>(
                name: "OrganizationId",
                table: "Deals",
                type: "uniqueidentifier",
                nullable: true);

            migrationBuilder.CreateIndex(
                name: "IX_Deals_OrganizationId",
                table: "Deals",
                column: "OrganizationId");

            // With NoAction, the database refuses to delete an organization that deals still
            // reference, rather than cascading or setting those references to null.
            migrationBuilder.AddForeignKey(
                name: "FK_Deals_Organizations_OrganizationId",
                table: "Deals",
                column: "OrganizationId",
                principalTable: "Organizations",
                principalColumn: "Id",
                onDelete: ReferentialAction.NoAction);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The constraint goes first because the column cannot be dropped while a foreign key
            // still references it.
            migrationBuilder.DropForeignKey(
                name: "FK_Deals_Organizations_OrganizationId",
                table: "Deals");

            migrationBuilder.DropIndex(
                name: "IX_Deals_OrganizationId",
                table: "Deals");

            migrationBuilder.DropColumn(
                name: "OrganizationId",
                table: "Deals");
        }
    }
}
