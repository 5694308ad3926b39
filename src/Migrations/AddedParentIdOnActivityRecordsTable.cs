#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace syreren.Migrations
{
    using Microsoft.EntityFrameworkCore.Infrastructure;
    using Microsoft.EntityFrameworkCore.Migrations;

    /// <inheritdoc />
    [DbContext(typeof(syreren.Configurations.DatabaseContext))]
    [Migration("20241025102457_AddedParentIdOnActivityRecordsTable")]
    public partial class AddedParentIdOnActivityRecordsTable : Migration
    {
    }
}
