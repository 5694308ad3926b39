/*
 * Extends activity_records with a nullable amount and three nullable integer links to companies,
 * contacts and deals, so each activity row can optionally point at any of them. Up adds the
 * columns, then indexes each link column, then attaches the foreign keys. Down undoes this in
 * reverse: foreign keys first, then indexes, then columns.
 */
using syreren.Configurations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace syreren.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(DatabaseContext))]
    [Migration("20241028140952_UpdatedActivityRecordsTableForNullable")]
    public partial class UpdatedActivityRecordsTableForNullable : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {

            // Being nullable, the column needs no default, and rows that already exist simply read
            // as null after the migration.
            migrationBuilder.AddColumn<double>(
                name: "amount",
                table: "activity_records",
                type: "double precision",
                nullable: true);

            // Each link column is nullable, so an activity may reference none, one, or several of
            // company, contact and deal at once; a null value is not checked against the principal
            // table.
            migrationBuilder.AddColumn<int>(
                name: "company_id",
                table: "activity_records",
                type: "integer",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "contact_id",
                table: "activity_records",
                type: "integer",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "deal_id",
                table: "activity_records",
                type: "integer",
                nullable: true);

            // The indexes speed up lookups of activities by company, contact or deal, and joins
            // that use these link columns.
            migrationBuilder.CreateIndex(
                name: "IX_activity_records_company_id",
                table: "activity_records",
                column: "company_id");

            migrationBuilder.CreateIndex(
                name: "IX_activity_records_contact_id",
                table: "activity_records",
                column: "contact_id");

            migrationBuilder.CreateIndex(
                name: "IX_activity_records_deal_id",
                table: "activity_records",
                column: "deal_id");

            // No onDelete is given, so the library default of no action applies: deleting a
            // company that activity rows still reference is rejected rather than cascading or
            // nulling.
            migrationBuilder.AddForeignKey(
                name: "FK_activity_records_companies_company_id",
                table: "activity_records",
                column: "company_id",
                principalTable: "companies",
                principalColumn: "Id");

            migrationBuilder.AddForeignKey(
                name: "FK_activity_records_contacts_contact_id",
                table: "activity_records",
                column: "contact_id",
                principalTable: "contacts",
                principalColumn: "Id");

            migrationBuilder.AddForeignKey(
                name: "FK_activity_records_deals_deal_id",
                table: "activity_records",
                column: "deal_id",
                principalTable: "deals",
                principalColumn: "Id");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {

            // Constraints go first, so nothing still refers to the columns when they are dropped.
            migrationBuilder.DropForeignKey(
                name: "FK_activity_records_companies_company_id",
                table: "activity_records");

            migrationBuilder.DropForeignKey(
                name: "FK_activity_records_contacts_contact_id",
                table: "activity_records");

            migrationBuilder.DropForeignKey(
                name: "FK_activity_records_deals_deal_id",
                table: "activity_records");

            // The index names here must match those created in Up exactly, or the drop fails.
            migrationBuilder.DropIndex(
                name: "IX_activity_records_company_id",
                table: "activity_records");

            migrationBuilder.DropIndex(
                name: "IX_activity_records_contact_id",
                table: "activity_records");

            migrationBuilder.DropIndex(
                name: "IX_activity_records_deal_id",
                table: "activity_records");

            // Dropping the columns discards any amounts and links stored since Up ran; rolling
            // back cannot restore them.
            migrationBuilder.DropColumn(
                name: "amount",
                table: "activity_records");

            migrationBuilder.DropColumn(
                name: "company_id",
                table: "activity_records");

            migrationBuilder.DropColumn(
                name: "contact_id",
                table: "activity_records");

            migrationBuilder.DropColumn(
                name: "deal_id",
                table: "activity_records");
        }
    }
}
