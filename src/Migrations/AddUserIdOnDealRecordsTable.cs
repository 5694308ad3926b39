using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace syreren.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(syreren.Configurations.DatabaseContext))]
    [Migration("20241022131639_AddUserIdOnDealRecordsTable")]
    public partial class AddUserIdOnDealRecordsTable : Migration
    {
    }
}
