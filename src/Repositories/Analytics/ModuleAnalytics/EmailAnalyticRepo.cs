/*
 * Serves email-analytics data for the signed-in user: it lists the email accounts that user may
 * see and, for a given account id, yields a usable access token. The listing reads the user id
 * from the token claims, resolves the user's parent id and visibility level, then filters the
 * Emails table by owner, access type and team membership. The token lookup loads the account, and
 * when it holds only a refresh token it exchanges that token at the OAuth 2.0 token endpoint,
 * saves the new tokens on the row and returns the access token. Failures come back as a
 * ResponseType with a status code rather than as thrown exceptions.
 */
using syreren.Configurations;
using syreren.DTO.Analytics.ModuleAnalytics.Email;
using syreren.Models;
using syreren.Responses;
using syreren.Responses.emails;
using syreren.Services.Global;
using syreren.Utils.Enums;
using syreren.Utils.Helper;
using syreren.Utils.Helper.TimezoneHelpers;
using syreren.Utils.ResponseTypes;
using syreren.Utils.TokenClaims;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Pathoschild.Http.Client;
using VisibilityLevel = syreren.Utils.Enums.RoleEnums.VisibilityLevel;

namespace syreren.Repositories.Analytics.ModuleAnalytics
{
    public partial class EmailAnalyticRepo : IEmailAnalyticRepo
    {
        /// <summary>
        /// _clientId and _clientSecret go into the form body of every refresh request sent by
        /// UpdateAccessToken.
        /// </summary>
        private readonly string _clientId;
        private readonly string _clientSecret;
        private readonly string _redirectUri;
        private readonly DatabaseContext _dbContext;
        private readonly IJwtToken _jwtToken;
        private readonly ITimezoneHelper _timezoneHelper;
        private readonly IConfiguration _configuration;
        private readonly IGoogleCloudStorageService _storageService;

        public EmailAnalyticRepo(DatabaseContext dbContext, IJwtToken jwtToken, ITimezoneHelper timezoneHelper, IConfiguration configuration, IGoogleCloudStorageService storageService)
        {
            _dbContext = dbContext;
            _jwtToken = jwtToken;
            _timezoneHelper = timezoneHelper;
            _configuration = configuration;
            _storageService = storageService;

            // Settings are read once per instance, so a configuration change reaches only
            // instances created after it.
            _clientId = _configuration.GetValue<string>("AzureAd:APPLICATION_ID");
            _clientSecret = _configuration.GetValue<string>("AzureAd:CLIENT_SECRET");
            _redirectUri = _configuration.GetValue<string>("AzureAd:REDIRECT_URI");
        }

        public async Task<ResponseType> GetEmailAccountsAsync()
        {
            var response = new ResponseType();
            try
            {
                var userTimezone = _jwtToken.ExtractTimezone();
                var authUserId = _jwtToken.ExtractUserId();

                var extractParentId = new ExtractParentId(_dbContext);
                // Shared accounts are stored under the parent's user id, so this id drives the
                // shared-account queries below.
                var parentId = await extractParentId.GetParentIdAsync(authUserId);

                var getVisibilityLevel = new GetVisibilityLevel(_dbContext);
                // The level granted for the "Module Based Analytics" permission picks which of the
                // three branches runs.
                var visibilityLevel = await getVisibilityLevel.GetVisibilityAsync(authUserId, "Module Based Analytics");

                // Both lists start empty, so the response carries two arrays even when a branch
                // fills only one.
                var personalAccounts = new List<EmailAnalyticAccountListResponse>();
                var sharedAccounts = new List<EmailAnalyticAccountListResponse>();

                // A user whose parent id is their own id, or any user with All visibility, sees
                // every shared account under the parent.
                if (parentId == authUserId || visibilityLevel == VisibilityLevel.All)
                {

                    personalAccounts = await _dbContext.Emails
                        .AsNoTracking()
                        .Where(query => query.UserId == authUserId && query.AccessType == EmailAccessType.Personal)
                        .Select(query => new EmailAnalyticAccountListResponse
                        {
                            Id = query.Id,
                            Address = query.UserEmail,
                            Type = query.AccessType.ToString()
                        })
                    .ToListAsync();

                    sharedAccounts = await _dbContext.Emails
                        .AsNoTracking()
                        .Where(query => query.UserId == parentId && query.AccessType == EmailAccessType.Shared)
                        .Select(query => new EmailAnalyticAccountListResponse
                        {
                            Id = query.Id,
                            Address = query.UserEmail,
                            Type = query.AccessType.ToString()
                        })
                    .ToListAsync();

                }
                else if (visibilityLevel == VisibilityLevel.Team)
                {
                    // The team ids of the current user; if the user is in no team, no shared
                    // account passes the filter below.
                    var userTeamIds = await _dbContext.UserTeams
                        .Where(x => x.UserId == authUserId)
                        .Select(x => x.TeamId)
                        .ToListAsync();

                    personalAccounts = await _dbContext.Emails
                        .AsNoTracking()
                        .Where(query => query.UserId == authUserId && query.AccessType == EmailAccessType.Personal)
                        .Select(query => new EmailAnalyticAccountListResponse
                        {
                            Id = query.Id,
                            Address = query.UserEmail,
                            Type = query.AccessType.ToString()
                        })
                    .ToListAsync();

                    // Example: a user in teams A and B sees a shared account linked to teams B and
                    // C, but not one linked only to C.
                    sharedAccounts = await _dbContext.Emails
                        .AsNoTracking()
                        .Where(query => query.UserId == parentId && query.EmailTeams.Any(et => userTeamIds.Contains(et.TeamId)) && query.AccessType == EmailAccessType.Shared)
                        .Select(query => new EmailAnalyticAccountListResponse
                        {
                            Id = query.Id,
                            Address = query.UserEmail,
                            Type = query.AccessType.ToString()
                        })
                    .ToListAsync();

                }
                else
                {
                    // With any other visibility level only the user's own personal accounts are
                    // listed and SharedAccounts stays empty.
                    personalAccounts = await _dbContext.Emails
                       .AsNoTracking()
                       .Where(query => query.UserId == authUserId && query.AccessType == EmailAccessType.Personal)
                       .Select(query => new EmailAnalyticAccountListResponse
                       {
                           Id = query.Id,
                           Address = query.UserEmail,
                           Type = query.AccessType.ToString()
                       })
                   .ToListAsync();
                }

                response.StatusCode = StatusCodes.Status200OK;
                response.Message = "Email accounts fetched successfully!";
                response.Data = new
                {
                    PersonalAccounts = personalAccounts,
                    SharedAccounts = sharedAccounts
                };
                return response;
            }
            catch (Exception ex)
            {
                // Any exception from the lookups or queries becomes a 500 carrying the exception
                // text, and no account lists are returned.
                response.StatusCode = StatusCodes.Status500InternalServerError;
                response.Message = ex.Message;
                return response;
            }
        }

        private async Task<ResponseType> UpdateAccessToken(string refreshToken)
        {
            var response = new ResponseType();
            // The relative token path posted below is resolved against this base address taken
            // from the AUTHORITY setting.
            var client = new FluentClient(_configuration["AzureAd:AUTHORITY"]!);
            // Fields of the standard OAuth 2.0 refresh_token grant, sent form-encoded as the token
            // endpoint expects.
            var content = new FormUrlEncodedContent(new[]
            {
                new KeyValuePair<string, string>("client_id", _clientId),
                new KeyValuePair<string, string>("client_secret", _clientSecret),
                new KeyValuePair<string, string>("refresh_token", refreshToken),
                new KeyValuePair<string, string>("grant_type", "refresh_token")
            });


            // There is no try/catch here, so a failed call throws up to CheckEmailAccount, which
            // turns it into a 500.
            var tokenResponse = await client.PostAsync("oauth2/v2.0/token", content).AsString();
            // Parsed as dynamic so the token fields can be read by their JSON names without a
            // typed DTO.
            var tokenData = JsonConvert.DeserializeObject<dynamic>(tokenResponse);

            // Extract new tokens
            var accessToken = tokenData.access_token;
            var newRefreshToken = tokenData.refresh_token;
            var expiresIn = tokenData.expires_in;
            var extExpiresIn = tokenData.ext_expires_in;
            var idToken = tokenData.id_token;


            // Repackaged under the same snake_case names, which CheckEmailAccount reads back
            // through a dynamic.
            var data = new
            {
                access_token = accessToken,
                refresh_token = newRefreshToken,
                expires_in = expiresIn,
                ext_expires_in = extExpiresIn,
                id_token = idToken,
            };
            response.StatusCode = StatusCodes.Status200OK;
            response.Message = "New token generated successfully!";
            response.Data = data;

            return response;
        }

        private async Task<ResponseType> CheckEmailAccount(Guid accountId)
        {
            var response = new ResponseType();
            try
            {
                // Loaded with tracking, unlike the listing queries, so setting the token
                // properties and calling SaveChangesAsync writes them to the database.
                var emailAccount = await _dbContext.Emails
                    .Where(query => query.Id == accountId)
                    .FirstOrDefaultAsync();

                if (emailAccount == null)
                {
                    response.StatusCode = StatusCodes.Status404NotFound;
                    response.Message = "No such account found with the provided account id";
                    return response;
                }

                // A refresh is attempted only when a refresh token is stored and the access token
                // is empty; a stored access token is returned unchanged.
                if (emailAccount.RefreshToken != null && string.IsNullOrEmpty(emailAccount.AccessToken))
                {
                    var result = await UpdateAccessToken(emailAccount.RefreshToken);

                    if (result.StatusCode == StatusCodes.Status200OK)
                    {
                        dynamic tokens = result.Data;
                        emailAccount.AccessToken = tokens.access_token?.ToString();
                        // When the endpoint sends no new refresh token, the stored one is kept for
                        // the next exchange.
                        if (tokens.refresh_token != null)
                        {
                            emailAccount.RefreshToken = tokens.refresh_token.ToString();
                        }
                        await _dbContext.SaveChangesAsync();

                        // Reloads the account by id after saving; the access token check below
                        // then reads this reloaded row.
                        emailAccount = await _dbContext.Emails
                            .Where(query => query.Id == accountId)
                            .FirstOrDefaultAsync();
                    }
                }

                // Reached when no refresh token was stored or when the exchange gave no access
                // token; 409 tells the caller the account must be authenticated first.
                if (string.IsNullOrEmpty(emailAccount.AccessToken))
                {
                    response.StatusCode = StatusCodes.Status409Conflict;
                    response.Message = "Please authenticate your account with outlook first!";
                    return response;
                }

                response.StatusCode = StatusCodes.Status200OK;
                response.Message = "Email account fetched successfully!";
                // On success Data holds the bare access token string rather than the account row.
                response.Data = emailAccount.AccessToken;
                return response;
            }
            catch (Exception ex)
            {
                response.StatusCode = StatusCodes.Status500InternalServerError;
                response.Message = ex.Message;
                return response;
            }
        }
    }
}
