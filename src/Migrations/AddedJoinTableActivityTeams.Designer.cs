using syreren.Configurations;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using syreren.Enums;
using syreren.Models;
using syreren.Models.CustomFields;
using Microsoft.EntityFrameworkCore.Metadata;
using Newtonsoft.Json;

#nullable disable

namespace syreren.Migrations
{
    [DbContext(typeof(DatabaseContext))]
    [Migration("20241028114858_AddedJoinTableActivityTeams")]
    public partial class AddedJoinTableActivityTeams : Migration
    {
    }
}
