using syreren.Configurations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace syreren.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(DatabaseContext))]
    [Migration("20241023140426_AddedOrganizationContactActivityModal")]
    public partial class AddedOrganizationContactActivityModal : Migration
    {
    }
}
