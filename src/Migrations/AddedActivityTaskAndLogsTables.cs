using syreren.Configurations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace syreren.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(DatabaseContext))]
    [Migration("20241014120621_AddedActivityTaskAndLogsTables")]
    public partial class AddedActivityTaskAndLogsTables : Migration
    {
    }
}
