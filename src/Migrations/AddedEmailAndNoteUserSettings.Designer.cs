using syreren.Configurations;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

#nullable disable

namespace syreren.Migrations
{
    [DbContext(typeof(DatabaseContext))]
    [Migration("20250918103652_AddedEmailAndNoteUserSettings")]
    public partial class AddedEmailAndNoteUserSettings : Migration
    {
    }
}
