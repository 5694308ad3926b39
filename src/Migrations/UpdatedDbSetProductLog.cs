using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using syreren.Configurations;

#nullable disable

namespace syreren.Migrations
{
    [DbContext(typeof(DatabaseContext))]
    [Migration("20241017070908_UpdatedDbSetProductLog")]
    public partial class UpdatedDbSetProductLog : Migration
    {
    }
}
