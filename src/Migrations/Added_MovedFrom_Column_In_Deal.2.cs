using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace syreren.Migrations
{
    /// <inheritdoc />
    public partial class Added_MovedFrom_Column_In_Deal : Migration
    {
    }
}
