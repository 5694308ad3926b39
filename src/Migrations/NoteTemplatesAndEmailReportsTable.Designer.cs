using syreren.Configurations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace syreren.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(DatabaseContext))]
    [Migration("20240924094341_NoteTemplatesAndEmailReportsTable")]
    public partial class NoteTemplatesAndEmailReportsTable : Migration
    {
    }
}
