using syreren.Configurations;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace syreren.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(DatabaseContext))]
    [Migration("20250909133556_AddingThingsForAuthenticatorOnUSerstable")]
    public partial class AddingThingsForAuthenticatorOnUSerstable : Migration
    {
    }
}
