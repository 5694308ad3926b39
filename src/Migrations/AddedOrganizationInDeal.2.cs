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
    }
}
