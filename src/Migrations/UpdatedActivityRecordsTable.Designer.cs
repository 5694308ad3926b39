using syreren.Configurations;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Models.Common;

#nullable disable

namespace syreren.Migrations
{
    [DbContext(typeof(DatabaseContext))]
    [Migration("20241107071009_UpdatedActivityRecordsTable")]
    public partial class UpdatedActivityRecordsTable : Migration
    {
    }
}
