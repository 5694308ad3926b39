// Stand-in for the product's sign-in service, which is not in this repository: it makes sure a
// user (with a UserSetting) exists for the email given and prints a bearer token made by the
// program's own JwtToken.GenerateToken, with the settings of src/appsettings.json.
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using syreren.Configurations;
using syreren.Models;
using syreren.Utils.TokenClaims;

AppContext.SetSwitch("Npgsql.EnableLegacyTimestampBehavior", true);
var email = args.Length > 0 ? args[0] : "owner@localhost";
var config = new ConfigurationBuilder()
    .AddJsonFile(Path.Combine(AppContext.BaseDirectory, "appsettings.json"))
    .AddEnvironmentVariables()
    .Build();
using var context = new DatabaseContext(new DbContextOptionsBuilder<DatabaseContext>()
    .UseNpgsql(config.GetConnectionString("DefaultConnection")).Options);
DbInitializer.Initialize(context);

var user = context.Users.Include(u => u.Setting).FirstOrDefault(u => u.Email == email);
if (user == null)
{
    user = new User { Name = email.Split('@')[0], Email = email, Status = "Active" };
    context.Users.Add(user);
}
user.Setting ??= new UserSetting { TimeZone = "UTC", DateFormat = "yyyy-MM-dd", TimeFormat = "HH:mm", Currency = "USD" };
context.SaveChanges();

Console.WriteLine(new JwtToken(new HttpContextAccessor(), config, context).GenerateToken(user));
