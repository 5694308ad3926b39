using syreren.Configurations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace syreren.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(DatabaseContext))]
    [Migration("20240829112941_SetDescriptionAndOutcomeNullableInActivitiy")]
    public partial class SetDescriptionAndOutcomeNullableInActivitiy : Migration
    {
    }
}
