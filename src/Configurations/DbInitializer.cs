/*
 * Brings the AppModules table to one fixed list of 34 modules. It first makes sure the database
 * exists. It then reads a single marker row to decide whether the table already holds this list.
 * If the marker is missing or different, every AppModule row is deleted and committed, and then
 * the full list is inserted and committed in a second save. The work is one static method that
 * keeps no state between calls, so running it again on a database that already matches changes
 * nothing.
 */
using syreren.Models;

namespace syreren.Configurations
{
    /// <summary>
    /// Static and stateless. All work goes through the DatabaseContext passed to Initialize, so the
    /// caller owns that context's lifetime and disposal.
    /// </summary>
    public static class DbInitializer
    {
        /// <summary>
        /// Runs in a fixed order: ensure the database, test the marker, clear, seed. EnsureCreated
        /// builds the schema only when the database is absent. It does not apply migrations or
        /// alter an existing schema, so a database made earlier keeps its old tables. Both saves
        /// are synchronous and run on the given context, and any exception from them propagates to
        /// the caller.
        /// </summary>
        public static void Initialize(DatabaseContext context)
        {
            // Create the database if necessary
            context.Database.EnsureCreated();

            // Check if the first AppModule is already present
            var existingModule = context.AppModules
                .FirstOrDefault(x => x.Index == 1);

            // The marker is the row with Index 1 whose Name is exactly "Contacts". The comparison
            // runs in C# on the loaded entity, so it is case-sensitive. In the list below only
            // Contacts has Index 1, although other Index values there repeat. Trace: an empty
            // table gives null and falls through to seeding. A table holding the model seed from
            // ModelBuilderExtensions has "Pipeline" at Index 1, so the names differ and the table
            // is rebuilt. A table seeded here returns at once. FirstOrDefault has no ordering, so
            // if several rows share Index 1, the database decides which one is checked.
            if (existingModule != null && existingModule.Name == "Contacts")
            {
                // This exit leaves every row untouched. Edits to any other entry in the list below
                // therefore never reach a database whose Index 1 row is already "Contacts". To
                // reseed such a database, that marker row has to change or disappear first.
                return; // Database already seeded with AppModules
            }

            // Remove all existing entries
            context.AppModules.RemoveRange(context.AppModules.ToList());
            // Commits the deletes before any new row is added. Several Ids in the list below can
            // already be in the table; the Dashboard Id, for one, equals the one in the model
            // seed. Saving here removes those rows and stops EF Core tracking them. The new
            // instances with equal keys can then be tracked and inserted without a key clash. The
            // whole table is loaded into memory so that each row can be marked for deletion.
            context.SaveChanges();

            // Seed AppModules
            context.AppModules.AddRange(
                new AppModule
                {
                    Id = Guid.Parse("BB69DC75-2C95-4227-A10C-3CD63326DFFC"),
                    Name = "Dashboard",
                    CreatedAt = DateTime.UtcNow,
                    UpdatedAt = DateTime.UtcNow,
                    Index = 0
                },
                new AppModule
                {
                    Id = Guid.Parse("2E08F92A-6386-42F3-A25E-F832C4F0466D"),
                    Name = "Pipelines",
                    CreatedAt = DateTime.UtcNow,
                    UpdatedAt = DateTime.UtcNow,
                    Index = 3
                },
                new AppModule
                {
                    Id = Guid.Parse("6E641E4F-07AA-4616-A581-45C2E79BA8F6"),
                    Name = "Deals",
                    CreatedAt = DateTime.UtcNow,
                    UpdatedAt = DateTime.UtcNow,
                    Index = 3
                },
                new AppModule
                {
                    Id = Guid.Parse("46F90304-80C4-41B3-9723-FE089CF6EFF6"),
                    Name = "Emails",
                    CreatedAt = DateTime.UtcNow,
                    UpdatedAt = DateTime.UtcNow,
                    Index = 7
                },
                new AppModule
                {
                    Id = Guid.Parse("46F90304-80C4-41B3-9723-16089CF6EFC9"),
                    Name = "Signatures",
                    CreatedAt = DateTime.UtcNow,
                    UpdatedAt = DateTime.UtcNow,
                    Index = 6
                },
                new AppModule
                {
                    Id = Guid.Parse("9E8F3902-5656-442F-83C6-2376FFEF2BBD"),
                    Name = "Activities",
                    CreatedAt = DateTime.UtcNow,
                    UpdatedAt = DateTime.UtcNow,
                    Index = 5
                },
                new AppModule
                {
                    Id = Guid.Parse("371BF959-5BF0-4C86-A074-83A3C12D6803"),
                    Name = "Products",
                    CreatedAt = DateTime.UtcNow,
                    UpdatedAt = DateTime.UtcNow,
                    Index = 4
                },
                new AppModule
                {
                    Id = Guid.Parse("B728E9C9-70F5-468D-953D-47C1D0540379"),
                    Name = "User Based Analytics",
                    CreatedAt = DateTime.UtcNow,
                    UpdatedAt = DateTime.UtcNow,
                    Index = 13
                },
                new AppModule
                {
                    Id = Guid.Parse("C728E9C9-70F5-468D-953D-47C1D0540366"),
                    Name = "Module Based Analytics",
                    CreatedAt = DateTime.UtcNow,
                    UpdatedAt = DateTime.UtcNow,
                    Index = 12
                },
                new AppModule
                {
                    Id = Guid.Parse("1097CA56-551F-4620-9270-6381B3F63A05"),
                    Name = "Organizations",
                    CreatedAt = DateTime.UtcNow,
                    UpdatedAt = DateTime.UtcNow,
                    Index = 2
                },
                new AppModule
                {
                    Id = Guid.Parse("76AE2ACB-BC65-49E2-A05C-A9093DBF4BC3"),
                    Name = "Contacts",
                    CreatedAt = DateTime.UtcNow,
                    UpdatedAt = DateTime.UtcNow,
                    Index = 1
                },
                new AppModule
                {
                    Id = Guid.Parse("2553F110-553A-40FB-941E-3D54912D8740"),
                    Name = "Invoices",
                    CreatedAt = DateTime.UtcNow,
                    UpdatedAt = DateTime.UtcNow,
                    Index = 14
                },
                 new AppModule
                 {
                     Id = Guid.Parse("F5CDBEA8-5F4C-43DB-B26E-5DAD9A9BA622"),
                     Name = "Teams",
                     CreatedAt = DateTime.UtcNow,
                     UpdatedAt = DateTime.UtcNow,
                     Index = 15
                 },
                new AppModule
                {
                    Id = Guid.Parse("56B3B47A-D846-4983-AF4C-22AAA9ABE22C"),
                    Name = "Roles",
                    CreatedAt = DateTime.UtcNow,
                    UpdatedAt = DateTime.UtcNow,
                    Index = 16
                },
                new AppModule
                {
                    Id = Guid.Parse("D2CCA3AA-5CDF-4911-8CD1-9579DC85782B"),
                    Name = "Users",
                    CreatedAt = DateTime.UtcNow,
                    UpdatedAt = DateTime.UtcNow,
                    Index = 17
                },
                new AppModule
                {
                    Id = Guid.Parse("5E46E01E-5BDE-47A0-9690-84EB92F476B9"),
                    Name = "General Settings",
                    CreatedAt = DateTime.UtcNow,
                    UpdatedAt = DateTime.UtcNow,
                    Index = 18
                },
                new AppModule
                {
                    Id = Guid.Parse("6E46E01E-5BDE-47A0-9690-84EB92F416B4"),
                    Name = "Notes",
                    CreatedAt = DateTime.UtcNow,
                    UpdatedAt = DateTime.UtcNow,
                    Index = 19
                },
               new AppModule
               {
                   Id = Guid.Parse("b1298671-155a-4f6a-848f-88e19b7a2b62"),
                   Name = "Calendar",
                   CreatedAt = DateTime.UtcNow,
                   UpdatedAt = DateTime.UtcNow,
                   Index = 6
               },
               new AppModule
               {
                   Id = Guid.Parse("16b4506a-9974-419f-95ef-715bec15bc86"),
                   Name = "SMS",
                   CreatedAt = DateTime.UtcNow,
                   UpdatedAt = DateTime.UtcNow,
                   Index = 8
               },
               new AppModule
               {
                   Id = Guid.Parse("6a52dd1e-21b9-4ff3-9364-7ffe23277dd0"),
                   Name = "Calls",
                   CreatedAt = DateTime.UtcNow,
                   UpdatedAt = DateTime.UtcNow,
                   Index = 9
               },
               new AppModule
               {
                   Id = Guid.Parse("53b75f18-b99c-4d18-a968-9840ea01beb0"),
                   Name = "Chat",
                   CreatedAt = DateTime.UtcNow,
                   UpdatedAt = DateTime.UtcNow,
                   Index = 10
               },
                 new AppModule
                 {
                     Id = Guid.Parse("4d968d65-a63b-45a5-a8d6-c74605fe4bc2"),
                     Name = "Auto Reply",
                     CreatedAt = DateTime.UtcNow,
                     UpdatedAt = DateTime.UtcNow,
                     Index = 11
                 },
                 new AppModule
                 {
                     Id = Guid.Parse("ca914c12-eba8-44b6-8f57-9c1ccc41dca7"),
                     Name = "Tags",
                     CreatedAt = DateTime.UtcNow,
                     UpdatedAt = DateTime.UtcNow,
                     Index = 14
                 },

                 new AppModule
                 {
                     Id = Guid.Parse("09d421ec-f0f8-44b5-b1b7-d98fc60127eb"),
                     Name = "Activity Types",
                     CreatedAt = DateTime.UtcNow,
                     UpdatedAt = DateTime.UtcNow,
                     Index = 15
                 },

                 new AppModule
                 {
                     Id = Guid.Parse("6e8c8add-dfe0-4b69-b0af-73b620fd38bd"),
                     Name = "Activity Status",
                     CreatedAt = DateTime.UtcNow,
                     UpdatedAt = DateTime.UtcNow,
                     Index = 16
                 },
                 new AppModule
                 {
                     Id = Guid.Parse("852ff0d9-9805-4f93-8e2a-0c63c711580b"),
                     Name = "Email Template",
                     CreatedAt = DateTime.UtcNow,
                     UpdatedAt = DateTime.UtcNow,
                     Index = 17
                 },

                 new AppModule
                 {
                     Id = Guid.Parse("45f7a7c5-4bb5-416a-9558-7192759d620e"),
                     Name = "Note Templates",
                     CreatedAt = DateTime.UtcNow,
                     UpdatedAt = DateTime.UtcNow,
                     Index = 18
                 },

                 new AppModule
                 {
                     Id = Guid.Parse("7d9dd827-2c41-4287-8891-99a72707d802"),
                     Name = "Custom Fields",
                     CreatedAt = DateTime.UtcNow,
                     UpdatedAt = DateTime.UtcNow,
                     Index = 19
                 },

                 new AppModule
                 {
                     Id = Guid.Parse("75e6bddf-158e-4817-8c3b-9bf19af355bc"),
                     Name = "Deal Reasons",
                     CreatedAt = DateTime.UtcNow,
                     UpdatedAt = DateTime.UtcNow,
                     Index = 20
                 },

                 new AppModule
                 {
                     Id = Guid.Parse("608f69db-1e65-4071-b232-55bc4f5c0992"),
                     Name = "Deal Type",
                     CreatedAt = DateTime.UtcNow,
                     UpdatedAt = DateTime.UtcNow,
                     Index = 21
                 },

                 new AppModule
                 {
                     Id = Guid.Parse("ca64a50d-8aff-4860-b1f7-91390ecebe71"),
                     Name = "ClientFeedBack Templates",
                     CreatedAt = DateTime.UtcNow,
                     UpdatedAt = DateTime.UtcNow,
                     Index = 22
                 },

                 new AppModule
                 {
                     Id = Guid.Parse("b53321be-4d6f-43ec-8baa-5189bac5e82b"),
                     Name = "ClientFeedBack Records",
                     CreatedAt = DateTime.UtcNow,
                     UpdatedAt = DateTime.UtcNow,
                     Index = 23 
                 },

                 new AppModule
                 {
                     Id = Guid.Parse("e767ba5f-654c-4852-931a-8c4b3d098b48"),
                     Name = "Support Form",
                     CreatedAt = DateTime.UtcNow,
                     UpdatedAt = DateTime.UtcNow,
                     Index = 24
                 },

                  new AppModule
                  {
                      Id = Guid.Parse("91394382-b5a6-4340-8d75-db5abc897d6a"),
                      Name = "Resource Library",
                      CreatedAt = DateTime.UtcNow,
                      UpdatedAt = DateTime.UtcNow,
                      Index = 25  
                  }
                );

            // Inserts all 34 entries in one save, and their Ids are distinct, as a single insert
            // batch requires. The deletes were already committed, so a failure here leaves the
            // table empty; the next call then finds no Index 1 row and runs the whole seed again.
            // Each CreatedAt and UpdatedAt reads the clock separately, so timestamps can differ
            // slightly between rows and even within one row.
            context.SaveChanges();
        }
    }
}
