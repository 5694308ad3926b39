using System.Text;
using syreren.Configurations;
using syreren.Repositories.GlobalModulesRepo.ListRepo;
using syreren.Repositories.Analytics;
using syreren.Repositories.Analytics.ModuleAnalytics;
using syreren.Repositories.SalesRepo.ActivitiesRepo;
using syreren.Services.ActivityServices;
using syreren.Services.Interface.Activities;
using syreren.Repositories.SalesRepo.ImportRepo;
using syreren.Repositories.SalesRepo.PipelinesRepo;
using syreren.Repositories.SalesRepo.ProductsRepo;
using syreren.Services.Sales.Pipelines;
using syreren.ServiceWorkers;
using syreren.ServiceWorkers.ImportServiceWorker;
using syreren.Services.Global;
using syreren.Utils.Helper.TimezoneHelpers;
using syreren.Utils.Mails;
using syreren.Utils.TokenClaims;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.EntityFrameworkCore;
using Microsoft.IdentityModel.Tokens;

// The code writes DateTime.Now and unspecified-kind dates: store them as they are.
AppContext.SetSwitch("Npgsql.EnableLegacyTimestampBehavior", true);

var builder = WebApplication.CreateBuilder(args);

builder.Services.AddDbContext<DatabaseContext>(options =>
    options.UseNpgsql(builder.Configuration.GetConnectionString("DefaultConnection")));

builder.Services.AddAuthentication(JwtBearerDefaults.AuthenticationScheme)
    .AddJwtBearer(options =>
    {
        options.TokenValidationParameters = new TokenValidationParameters
        {
            ValidateIssuer = true,
            ValidateAudience = true,
            ValidateLifetime = true,
            ValidateIssuerSigningKey = true,
            ValidIssuer = builder.Configuration["JwtToken:Issuer"],
            ValidAudience = builder.Configuration["JwtToken:Audience"],
            IssuerSigningKey = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(builder.Configuration["JwtToken:Key"]!))
        };
    });
builder.Services.AddAuthorization();
builder.Services.AddHttpContextAccessor();
builder.Services.AddControllers().AddJsonOptions(o => o.JsonSerializerOptions.ReferenceHandler = System.Text.Json.Serialization.ReferenceHandler.IgnoreCycles);

builder.Services.AddScoped<IJwtToken, JwtToken>();
builder.Services.AddScoped<ITimezoneHelper, TimezoneHelper>();
builder.Services.AddScoped<IMailSender, MailSender>();
builder.Services.AddSingleton<IGoogleCloudStorageService, GoogleCloudStorageService>();
builder.Services.AddScoped<IDealTypeRepo, DealTypeRepo>();
builder.Services.AddScoped<IEmailAnalyticRepo, EmailAnalyticRepo>();
builder.Services.AddHostedService<EmailWorker>();
builder.Services.AddHostedService<ScheduledEmailWorker>();
builder.Services.AddScoped<EmailService>();
builder.Services.AddScoped<IContactRepo, ContactRepo>();
builder.Services.AddScoped<IOrganizationRepo, OrganizationRepo>();
builder.Services.AddAutoMapper(typeof(Program));
builder.Services.AddScoped<IPipelineRepo, PipelineRepo>();
builder.Services.AddScoped<IPipelineBoardRepo, PipelineBoardRepo>();
builder.Services.AddScoped<IAnalyticsSharedRepo, AnalyticsSharedRepo>();
builder.Services.AddScoped<IActivityAnalyticsRepo, ActivityAnalyticsRepo>();
builder.Services.AddScoped<IContactAnalyticsRepo, ContactAnalyticsRepo>();
builder.Services.AddScoped<IDealAnalyticsRepo, DealAnalyticsRepo>();
builder.Services.AddScoped<IOrganizationAnalyticsRepo, OrganizationAnalyticsRepo>();
builder.Services.AddScoped<IPipelineAnalyticsRepo, PipelineAnalyticsRepo>();
builder.Services.AddScoped<IProductAnalyticsRepo, ProductAnalyticsRepo>();
builder.Services.AddScoped<IActivityLogsRepo, ActivityLogsRepo>();
builder.Services.AddScoped<IActivityNotesRepo, ActivityNotesRepo>();
builder.Services.AddScoped<IActivityTaskRepo, ActivityTaskRepo>();
builder.Services.AddScoped<IActivityAttachmentsRepo, ActivityAttachmentsRepo>();
builder.Services.AddScoped<IActivitiesRepo, ActivityRepo>();
builder.Services.AddScoped<IActivityDisplayService, ActivityDisplayService>();
builder.Services.AddKeyedScoped<IImportPipelineRepo, BackgroundImportPipelineRepo>("background");
builder.Services.AddScoped<Func<string, IImportPipelineRepo>>(sp => key => sp.GetRequiredKeyedService<IImportPipelineRepo>(key));
builder.Services.AddHostedService<ActivityImportWorker>();
builder.Services.AddHostedService<DealImportWorker>();
builder.Services.AddHostedService<OrganizationImportWorker>();
builder.Services.AddHostedService<ContactImportWorker>();
builder.Services.AddHostedService<PipelineImportWorker>();
builder.Services.AddScoped<IDealLogRepo, DealLogRepo>();
builder.Services.AddScoped<IProductLogsRepo, ProductLogsRepo>();
builder.Services.AddScoped<IDealReasonRepo, DealReasonRepo>();
builder.Services.AddScoped<IDealProductRepo, DealProductRepo>();
builder.Services.AddScoped<IDealNoteService, DealNoteService>();

var app = builder.Build();

using (var scope = app.Services.CreateScope())
{
    DbInitializer.Initialize(scope.ServiceProvider.GetRequiredService<DatabaseContext>());
}

app.UseAuthentication();
app.UseAuthorization();
app.MapControllers();

app.Run();

public partial class Program
{
}
