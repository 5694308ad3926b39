#pragma warning disable 1591

namespace syreren.Migrations
{
    [global::Microsoft.EntityFrameworkCore.Infrastructure.DbContext(typeof(global::syreren.Configurations.DatabaseContext))]
    [global::Microsoft.EntityFrameworkCore.Migrations.Migration("20240925140951_UpdateColumnName")]
    partial class UpdateColumnName
    {
    }
}
