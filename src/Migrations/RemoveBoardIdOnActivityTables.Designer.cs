using System;
using syreren.Configurations;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

#nullable disable

namespace syreren.Migrations
{
    [DbContext(typeof(DatabaseContext))]
    [Migration("20241025111044_RemoveBoardIdOnActivityTables")]
    public partial class RemoveBoardIdOnActivityTables : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "BoardId",
                table: "ActivityRecords");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.AddColumn<Guid>(
                name: "BoardId",
                table: "ActivityRecords",
                type: "uniqueidentifier",
                nullable: true);
        }
    }
}
