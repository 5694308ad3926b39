using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using syreren.Configurations;
using syreren.Models;
using syreren.Utils.TokenClaims;

namespace syreren.Tests;

/// <summary>
/// The program as Program.cs joins it, on a database of its own that is dropped at the start.
/// </summary>
public class ApiFactory : WebApplicationFactory<Program>
{
    public static readonly string ConnectionString =
        $"Host=localhost;Port=5432;Database={Environment.GetEnvironmentVariable("SYREREN_TEST_DB") ?? "syreren_test"};Username=syreren;Password=syreren";

    public ApiFactory()
    {
        AppContext.SetSwitch("Npgsql.EnableLegacyTimestampBehavior", true);
        using var context = new DatabaseContext(new DbContextOptionsBuilder<DatabaseContext>().UseNpgsql(ConnectionString).Options);
        context.Database.EnsureDeleted();
    }

    protected override void ConfigureWebHost(Microsoft.AspNetCore.Hosting.IWebHostBuilder builder)
    {
        builder.UseSetting("ConnectionStrings:DefaultConnection", ConnectionString);
    }

    public T Use<T>(Func<DatabaseContext, T> work)
    {
        using var scope = Services.CreateScope();
        return work(scope.ServiceProvider.GetRequiredService<DatabaseContext>());
    }

    /// <summary>
    /// A client signed in as a new account owner, with a token from the program's own JwtToken.
    /// </summary>
    public HttpClient SignedClient(out Guid userId, string timeZone = "UTC")
    {
        using var scope = Services.CreateScope();
        var context = scope.ServiceProvider.GetRequiredService<DatabaseContext>();
        var user = new User
        {
            Name = "Test User",
            Email = $"{Guid.NewGuid():N}@test.local",
            Status = "Active",
            Setting = new UserSetting { TimeZone = timeZone, DateFormat = "yyyy-MM-dd", TimeFormat = "HH:mm", Currency = "USD" }
        };
        context.Users.Add(user);
        context.SaveChanges();
        userId = user.Id;
        var token = scope.ServiceProvider.GetRequiredService<IJwtToken>().GenerateToken(user);
        var client = CreateClient();
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
        return client;
    }

    public HttpClient SignedClient() => SignedClient(out _);
}

[CollectionDefinition("api")]
public class ApiCollection : ICollectionFixture<ApiFactory>
{
}

public static class Json
{
    public static async Task<JsonElement> Body(this HttpResponseMessage response)
    {
        var text = await response.Content.ReadAsStringAsync();
        return string.IsNullOrEmpty(text) ? default : JsonDocument.Parse(text).RootElement;
    }
}
