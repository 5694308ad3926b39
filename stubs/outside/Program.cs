// Stand-in for the outside servers the program calls, on this machine: Google Cloud Storage
// (Storage.cs) and the Microsoft identity token endpoint with Microsoft Graph mail (Graph.cs).
// Start: dotnet run --project stubs/outside --urls http://127.0.0.1:5090 [-- mailboxes.json]
var builder = WebApplication.CreateBuilder(args);
var app = builder.Build();
app.MapStorage();
app.MapIdentityAndGraph(args);
app.Run();
