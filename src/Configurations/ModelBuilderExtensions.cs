/*
 * Supplies fixed seed data to the EF Core model: 14 AppModule rows with unique Index values 0 to
 * 13, and four License rows with zero TotalUser and Amount. HasData records these rows in the
 * model, so migrations and EnsureCreated insert them. The next migration turns any later change to
 * these values into updates or deletes. Several Ids here match Ids in DbInitializer but name other
 * modules; the Id used here for "Fields" is the one DbInitializer gives "Contacts".
 */
using syreren.Models;
using Microsoft.EntityFrameworkCore;

namespace syreren.Configurations
{
    /// <summary>
    /// Static so that Seeder works as an extension method on a ModelBuilder; it holds no state.
    /// </summary>
    public static class ModelBuilderExtensions
    {
        /// <summary>
        /// Only registers data on the given builder. Nothing reaches the database until a migration
        /// or EnsureCreated uses the model. License rows set only Id, TotalUser and Amount, so
        /// every other License property keeps its CLR default in the seed.
        /// </summary>
        public static void Seeder(this ModelBuilder modelBuilder)
        {
            // A constant timestamp instead of DateTime.UtcNow. HasData values are compared against
            // the migration snapshot, so a value that changed on every run would make each new
            // migration update these rows. This constructor yields DateTimeKind.Unspecified.
            var seededAt = new DateTime(2024, 1, 1);
            // Seeded rows are keyed by Id, so every Id must be set and unique within this entity.
            // Changing an Id here reads to EF Core as deleting one row and inserting another.
            // These names and Index values differ from DbInitializer's list, whose marker check
            // expects "Contacts" at Index 1, while this seed puts "Pipeline" there.
            modelBuilder.Entity<AppModule>().HasData(
                new AppModule
                {
                    Id = Guid.Parse("BB69DC75-2C95-4227-A10C-3CD63326DFFC"),
                    Name = "Dashboard",
                    CreatedAt = seededAt,
                    UpdatedAt = seededAt,
                    Index = 0
                },
                new AppModule
                {
                    Id = Guid.Parse("2E08F92A-6386-42F3-A25E-F832C4F0466D"),
                    Name = "Pipeline",
                    CreatedAt = seededAt,
                    UpdatedAt = seededAt,
                    Index = 1
                },
                new AppModule
                {
                    Id = Guid.Parse("46F90304-80C4-41B3-9723-FE089CF6EFF6"),
                    Name = "Email",
                    CreatedAt = seededAt,
                    UpdatedAt = seededAt,
                    Index = 2

                },
                new AppModule
                {
                    Id = Guid.Parse("1BC4EBC4-7F36-4512-8FAA-4872C3D9E9D0"),
                    Name = "Activities",
                    CreatedAt = seededAt,
                    UpdatedAt = seededAt,
                    Index = 3
                },
                new AppModule
                {
                    Id = Guid.Parse("371BF959-5BF0-4C86-A074-83A3C12D6803"),
                    Name = "Products",
                    CreatedAt = seededAt,
                    UpdatedAt = seededAt,
                    Index = 4
                },
                new AppModule
                {
                    Id = Guid.Parse("3335A536-37EA-4625-AF5C-20A6C46A28BF"),
                    Name = "Tags",
                    CreatedAt = seededAt,
                    UpdatedAt = seededAt,
                    Index = 5
                },
                new AppModule
                {
                    Id = Guid.Parse("B728E9C9-70F5-468D-953D-47C1D0540379"),
                    Name = "ActivityTypes",
                    CreatedAt = seededAt,
                    UpdatedAt = seededAt,
                    Index = 6
                },
                new AppModule
                {
                    Id = Guid.Parse("1097CA56-551F-4620-9270-6381B3F63A05"),
                    Name = "ActivityStatus",
                    CreatedAt = seededAt,
                    UpdatedAt = seededAt,
                    Index = 7
                },
                new AppModule
                {
                    Id = Guid.Parse("76AE2ACB-BC65-49E2-A05C-A9093DBF4BC3"),
                    Name = "Fields",
                    CreatedAt = seededAt,
                    UpdatedAt = seededAt,
                    Index = 8
                },
                new AppModule
                {
                    Id = Guid.Parse("2553F110-553A-40FB-941E-3D54912D8740"),
                    Name = "Reasons",
                    CreatedAt = seededAt,
                    UpdatedAt = seededAt,
                    Index = 9
                },
                new AppModule
                {
                    Id = Guid.Parse("56b3b47a-d846-4983-af4c-22aaa9abe22c"),
                    Name = "Contacts",
                    CreatedAt = seededAt,
                    UpdatedAt = seededAt,
                    Index = 10
                },
                new AppModule
                {
                    Id = Guid.Parse("d2cca3aa-5cdf-4911-8cd1-9579dc85782b"),
                    Name = "Organization",
                    CreatedAt = seededAt,
                    UpdatedAt = seededAt,
                    Index = 11
                },
                new AppModule
                {
                    Id = Guid.Parse("5e46e01e-5bde-47a0-9690-84eb92f476b9"),
                    Name = "Invoices",
                    CreatedAt = seededAt,
                    UpdatedAt = seededAt,
                    Index = 12
                },
                new AppModule
                {
                    Id = Guid.Parse("9721413d-85b2-479a-8c65-6a2a514e14e9"),
                    Name = "Settings",
                    CreatedAt = seededAt,
                    UpdatedAt = seededAt,
                    Index = 13
                }
            );

            // Seed License with specified IDs
            modelBuilder.Entity<License>().HasData(
                new License
                {
                    Id = Guid.Parse("c97b8d23-45a6-4f89-bec4-8e019dcf6a12"),
                    TotalUser = 0,
                    Amount = 0,
                },
                new License
                {
                    Id = Guid.Parse("a2f6e1d8-7b45-492c-9e87-3fa02dc8a9f4"),
                    TotalUser = 0,
                    Amount = 0,
                },
                new License
                {
                    Id = Guid.Parse("6eabf8c1-d3b2-4a6f-a892-0c598d7e68e7"),
                    TotalUser = 0,
                    Amount = 0,
                },
                new License
                {
                    Id = Guid.Parse("f4a98a27-912c-4c9e-b3bd-1fca94387b76"),
                    TotalUser = 0,
                    Amount = 0,
                }
            );

        }
    }
}
