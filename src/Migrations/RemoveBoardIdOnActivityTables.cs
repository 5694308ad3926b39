using syreren.Configurations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace syreren.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(DatabaseContext))]
    [Migration("20241025111044_RemoveBoardIdOnActivityTables")]
    public partial class RemoveBoardIdOnActivityTables : Migration
    {
    }
}
