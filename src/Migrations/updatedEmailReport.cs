using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace syreren.Migrations
{
    /// <inheritdoc />
    public partial class updatedEmailReport : Migration
    {
    }
}
