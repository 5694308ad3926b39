/*
 * Runs two hosted background loops over the Outlook mailboxes stored in the application database.
 * EmailWorker wakes every 14 minutes and exchanges each stored refresh token at the configured
 * authority's token endpoint. It writes the new tokens back and marks the mailbox connected.
 * ScheduledEmailWorker wakes every minute, takes only connected Outlook mailboxes, and uses each
 * stored access token with Microsoft Graph to send drafts whose scheduled send time has passed.
 * The two loops share state only through the Emails table: the send loop relies on the access
 * token and connected flag written by the refresh loop.
 */
using syreren.Configurations;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Pathoschild.Http.Client;

namespace syreren.ServiceWorkers
{

    //To Refresh Access Token Every 14 Minutes
    public class EmailWorker : BackgroundService
    {

        private readonly ILogger<EmailWorker> _logger;
        /// <summary>
        /// Used to open a new scope on each pass, because DatabaseContext is resolved per scope
        /// while this worker lives for the whole host.
        /// </summary>
        private readonly IServiceProvider _serviceProvider;
        private readonly IConfiguration _configuration;

        private new readonly string _tenantId;
        private new readonly string _clientId;
        private new readonly string _clientSecret;

        public EmailWorker(ILogger<EmailWorker> logger, IServiceProvider serviceProvider, IConfiguration configuration)
        {
            _logger = logger;
            _serviceProvider = serviceProvider;
            _configuration = configuration;

            _tenantId = "common";
            // Client id and secret are read once at construction; the ! operator only silences
            // nullability, so a missing key is not checked here.
            _clientId = _configuration.GetValue<string>("AzureAd:APPLICATION_ID"!)!;
            _clientSecret = _configuration.GetValue<string>("AzureAd:CLIENT_SECRET"!)!;
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            while (!stoppingToken.IsCancellationRequested)
            {

                // The loop refreshes first and then waits, so tokens are refreshed immediately at
                // startup rather than 14 minutes later.
                await RefreshToken();

                // 1000 * 60 * 14 is 840,000 ms; cancelling stoppingToken during the wait makes
                // Task.Delay throw, which ends ExecuteAsync.
                await Task.Delay(1000 * 60 * 14, stoppingToken);               

            }
        }

        private async Task RefreshToken()
        {
            using var scope = _serviceProvider.CreateScope();
            var dbContext = scope.ServiceProvider.GetRequiredService<DatabaseContext>();
            // Only Outlook rows with a non-empty refresh token are loaded, and the list is
            // materialised so the context can save inside the loop below.
            var emails = await dbContext.Emails.Where(query => (!string.IsNullOrEmpty(query.RefreshToken) && query.EmailServiceProvider == "Outlook")).ToListAsync();

            if (emails.Count == 0)
                return;

            foreach (var email in emails)
            {

                //Get Refresh Token
                var client = new FluentClient(_configuration["AzureAd:AUTHORITY"]!);

                // Standard OAuth 2.0 refresh_token grant form, posted to oauth2/v2.0/token
                // relative to the authority base URL.
                var formData = new FormUrlEncodedContent(new[]
                {
                        new KeyValuePair<string, string>("client_id", _clientId),
                        new KeyValuePair<string, string>("client_secret", _clientSecret),
                        new KeyValuePair<string, string>("refresh_token", email.RefreshToken!),
                        new KeyValuePair<string, string>("grant_type", "refresh_token")
                    });

                if (_logger.IsEnabled(LogLevel.Information))
                {
                    _logger.LogInformation("------------------------ Worker running at: {time}", DateTimeOffset.Now);
                    _logger.LogInformation("------------------------ Worker for Email: {email}", email.UserEmail);
                    Console.WriteLine($"--------------------------------- Worker running at : {DateTimeOffset.Now}");
                    Console.WriteLine("--------------------------------- Worker for email (Access Token Updating...) : " + email.UserEmail);
                }
                
                try
                {
                    // Any exception from the post, the JSON parse or the save lands in the catch
                    // below, so a failing mailbox does not stop the loop from moving on to the
                    // next one.
                    var response = await client.PostAsync("oauth2/v2.0/token", formData);
                    var responseString = await response.AsString();
                    dynamic responseObject = JsonConvert.DeserializeObject<dynamic>(responseString)!;

                    email.AccessToken = responseObject.access_token;
                    // The returned refresh token replaces the stored one, so the next pass 14
                    // minutes later redeems the newest token.
                    email.RefreshToken = responseObject.refresh_token;
                    email.TokenExpiresOn = responseObject.expires_in;
                    email.ExtExpiresOn = responseObject.ext_expires_in;
                    email.IdToken = responseObject.id_token;

                    // Flagging email as connected
                    email.IsConnected = true;

                    // Update Email Record In Application Database
                    dbContext.Emails.Update(email);
                    // Changes are saved per mailbox, so earlier successful refreshes are already
                    // stored if a later one fails.
                    await dbContext.SaveChangesAsync();
                }
                catch (Exception ex)
                {
                    if (_logger.IsEnabled(LogLevel.Information))
                    {
                        _logger.LogError("------------------------ Exception while refreshing token for: {email}", email.UserEmail);
                        _logger.LogError("------------------------ Exception Message: {exception}", ex.Message);
                    }
                }

            }
           
        }

    }

    // To Send Scheduled Email Messages
    public class ScheduledEmailWorker : BackgroundService
    {
        private readonly ILogger<ScheduledEmailWorker> _logger;
        private readonly IServiceProvider _serviceProvider;
        private readonly IConfiguration _configuration;

        private new readonly string _tenantId;
        private new readonly string _clientId;
        private new readonly string _clientSecret;

        public ScheduledEmailWorker(ILogger<ScheduledEmailWorker> logger, IServiceProvider serviceProvider, IConfiguration configuration)
        {
            _logger = logger;
            _serviceProvider = serviceProvider;
            _configuration = configuration;

            _tenantId = "common";
            _clientId = _configuration.GetValue<string>("AzureAd:APPLICATION_ID"!)!;
            _clientSecret = _configuration.GetValue<string>("AzureAd:CLIENT_SECRET"!)!;
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            while (!stoppingToken.IsCancellationRequested)
            {

                await SendScheduledEmailMessages();

                // One pass per minute, so a due draft goes out on the first pass after its
                // scheduled time.
                await Task.Delay(60 * 1000, stoppingToken);

            }
        }


        private async Task SendScheduledEmailMessages()
        {
            using var scope = _serviceProvider.CreateScope();
            var dbContext = scope.ServiceProvider.GetRequiredService<DatabaseContext>();
            // Unlike the refresh loop, this also requires IsConnected, which the refresh loop sets
            // after a successful token exchange.
            var emails = await dbContext.Emails.Where(query => (!string.IsNullOrEmpty(query.RefreshToken) && query.IsConnected == true && query.EmailServiceProvider == "Outlook")).ToListAsync();

            if (emails.Count == 0)
                return;

            foreach (var email in emails)
            {
                var scopes = new[] { "Mail.Read", "Mail.ReadWrite" };

                var accessToken = new Utils.Config.SimpleTokenCredential(email.AccessToken!);
                // The Graph client uses the access token as last stored by the refresh loop; if
                // Graph rejects it, the calls below throw and the catch logs it for this mailbox.
                var graphClient = Utils.Helper.GetGraphClient.Get(_configuration, email.AccessToken!);

                // Look at each draft in the draft folder for any Scheduled Send Datetime Notes entry already Sent
                try
                {
                // The well-known drafts folder is fetched first to get its id for the messages
                // request.
                var draftFolder = await graphClient.Me.MailFolders["drafts"].GetAsync();

                // Draft Messages To Be Scheduled
                var drafts = await graphClient.Me.MailFolders[draftFolder!.Id!].Messages.GetAsync((requestConfiguration) =>
                {
                    // Only the single-value extended property with this id is expanded, so each
                    // draft carries at most that property; Top asks for up to 5000 drafts in one
                    // page, and no further pages are requested.
                    requestConfiguration.QueryParameters.Expand = ["singleValueExtendedProperties($filter=id eq 'SystemTime 0x3FEF')"];
                    requestConfiguration.QueryParameters.Top = 5000;
                });

                // Sending Scheduled Messages
                foreach (var draft in drafts!.Value!)
                {
                    if (draft.SingleValueExtendedProperties != null)
                    {
                        foreach (var sv in draft.SingleValueExtendedProperties)
                        {
                            // The id is compared in both hex casings because the string comparison
                            // is case-sensitive.
                            bool getSendProperty = sv.Id == "SystemTime 0x3FEF" || sv.Id == "SystemTime 0x3fef";
                            if (getSendProperty)
                            {
                                string? dateTimeString = sv.Value;
                                // The stored value is parsed and converted to UTC before
                                // comparison with UtcNow; a value that does not parse throws and
                                // skips the remaining drafts of this mailbox.
                                DateTime dateTime = DateTime.Parse(dateTimeString!).ToUniversalTime();
                                // Example: a stored value that converts to 09:00 UTC is sent on
                                // the first pass at or after 09:00 UTC; drafts with later values
                                // stay where they are until a later pass.
                                if (dateTime <= DateTime.UtcNow)
                                {
                                    // Time to send
                                    await graphClient.Me.Messages[draft.Id].Send.PostAsync();
                                }
                            }

                        }

                    }
                    
                }          

                }
                catch (Exception ex)
                {
                    // Errors are logged per mailbox, and the outer loop continues with the next
                    // one.
                    _logger.LogError("------------------------ Exception while sending scheduled messages for: {email}", email.UserEmail);
                    _logger.LogError("------------------------ Exception Message: {exception}", ex.Message);
                }

                //Logging Information
                if (_logger.IsEnabled(LogLevel.Information))
                {
                    _logger.LogInformation("------------------------ Scheduled Email Worker running at: {time}", DateTimeOffset.Now);
                    _logger.LogInformation("------------------------ Scheduled Email Worker for Email: {email}", email.UserEmail);
                    Console.WriteLine($"--------------------------------- Scheduled Email Worker running at : {DateTimeOffset.Now}");
                    Console.WriteLine("--------------------------------- Scheduled Email Worker for email (Access Token Updating...) : " + email.UserEmail);
                }
                
            }

            await dbContext.SaveChangesAsync();

        }

    }
}
