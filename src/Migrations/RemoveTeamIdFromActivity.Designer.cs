using syreren.Configurations;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

#nullable disable

namespace syreren.Migrations
{
    [DbContext(typeof(DatabaseContext))]
    [Migration("20241028144124_RemoveTeamIdFromActivity")]
    public partial class RemoveTeamIdFromActivity : Migration
    {
    }
}
