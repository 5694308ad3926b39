using Microsoft.EntityFrameworkCore.Infrastructure;
using syreren.Configurations;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace syreren.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(DatabaseContext))]
    [Migration("20240925105557_Added_ParentActivity_Column_In_Activity")]
    public partial class Added_ParentActivity_Column_In_Activity : Migration
    {
    }
}
