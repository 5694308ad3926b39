/*
 * Connects Outlook mailboxes by calling the OAuth 2.0 token endpoint under the AzureAd:AUTHORITY
 * address, and keeps each mailbox's state in the Emails table. ConfigureEmailAsync first creates a
 * disconnected row. GenerateAccessTokenAsync exchanges an authorization code for tokens and
 * returns them without storing them. UpdateEmailConfigurationAsync then writes those tokens to the
 * row and marks it connected, while disconnect and reconnect toggle IsConnected and the stored
 * access token. Each public method resolves the caller from the JWT and the caller's parent id,
 * catches exceptions, and reports the outcome through ResponseType status codes. CheckEmailAccount
 * returns a stored access token and attempts a refresh-token grant through UpdateAccessToken when
 * none is stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using syreren.Configurations;
using syreren.DTO.Emails;
using syreren.Models;
using syreren.Services.Emails;
using syreren.Utils.Enums;
using syreren.Utils.Helper;
using syreren.Utils.ResponseTypes;
using syreren.Utils.TokenClaims;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using Pathoschild.Http.Client;

namespace syreren.Services.Emails;

public partial class OutlookEmailService : IEmailService
{
    /// <summary>
    /// Read on each token request for AzureAd:AUTHORITY, the base address that the relative token
    /// path is appended to.
    /// </summary>
    private readonly IConfiguration _configuration;
    private readonly DatabaseContext _context;
    public readonly string TenantId = "common";
    /// <summary>
    /// Client id, secret and redirect URI are read once at construction; the null-forgiving
    /// operator means a missing key leaves null here without any error.
    /// </summary>
    private readonly string _clientId;
    private readonly string _clientSecret;
    private readonly string _redirectUri;
    /// <summary>
    /// Supplies the caller's user id, which every ownership filter below depends on.
    /// </summary>
    private readonly IJwtToken _jwtToken;

    public OutlookEmailService(IConfiguration configuration, DatabaseContext context, IJwtToken jwtToken)
    {
        _configuration = configuration;
        _context = context;
        _jwtToken = jwtToken;

        _clientId = _configuration.GetValue<string>("AzureAd:APPLICATION_ID")!;
        _clientSecret = _configuration.GetValue<string>("AzureAd:CLIENT_SECRET")!;
        _redirectUri = _configuration.GetValue<string>("AzureAd:REDIRECT_URI")!;
    }

    /// <summary>
    /// Runs the refresh_token grant and returns 200 once the response parses. The Data fields are
    /// dynamic values that are null when the endpoint's JSON lacks them, which CheckEmailAccount
    /// checks for. There is no try block, so any exception from the request or parsing reaches the
    /// caller.
    /// </summary>
    private async Task<ResponseType> UpdateAccessToken(string refreshToken){
        ResponseType response = new ResponseType();

        var client = new FluentClient(_configuration["AzureAd:AUTHORITY"]!);

        // Unlike the authorization-code exchange, this grant sends no code or redirect_uri, only
        // the stored refresh token.
        var tokenRequest = new FormUrlEncodedContent(new[]
        {
            new KeyValuePair<string, string>("client_id", _clientId),
            new KeyValuePair<string, string>("client_secret", _clientSecret),
            new KeyValuePair<string, string>("refresh_token", refreshToken),
            new KeyValuePair<string, string>("grant_type", "refresh_token")
        });
        var result = await client.PostAsync("oauth2/v2.0/token", tokenRequest).AsString();
            // Deserializing to dynamic lets the fields below be read by the endpoint's snake_case
            // names.
            var tokenResponse = JsonConvert.DeserializeObject<dynamic>(result);

        response.StatusCode = 200;
        response.Message = "New token generated successfully!";
        // Same Data shape as GenerateAccessTokenAsync; CheckEmailAccount reads AccessToken and
        // RefreshToken from it through dynamic.
        response.Data = new
            {
                AccessToken = tokenResponse.access_token,
                RefreshToken = tokenResponse.refresh_token,
                ExpiresIn = tokenResponse.expires_in,
                ExtExpiresIn = tokenResponse.ext_expires_in,
                IdToken = tokenResponse.id_token
            };

        return response;
    }

    /// <summary>
    /// Exchanges the authorization code from the OAuth redirect for tokens and hands them to the
    /// client. Under OAuth 2.0 the redirect_uri sent here must match the one used in the authorize
    /// request. Nothing is saved; the tokens are stored only when they come back through
    /// UpdateEmailConfigurationAsync.
    /// </summary>
    public async Task<ResponseType> GenerateAccessTokenAsync(GenerateAccessTokenDto generateAccessTokenDto)
    {
        ResponseType response = new ResponseType();

        try
        {
            
        
        var client = new FluentClient(_configuration["AzureAd:AUTHORITY"]!);

        var tokenRequest = new FormUrlEncodedContent(new[]
        {
            new KeyValuePair<string, string>("client_id", _clientId),
            new KeyValuePair<string, string>("code", generateAccessTokenDto.AuthorizationCode),
            new KeyValuePair<string, string>("client_secret", _clientSecret),
            new KeyValuePair<string, string>("redirect_uri", _redirectUri),
            new KeyValuePair<string, string>("grant_type", "authorization_code")
        });
        var result = await client.PostAsync("oauth2/v2.0/token", tokenRequest).AsString();
            var tokenResponse = JsonConvert.DeserializeObject<dynamic>(result);
            
            response.StatusCode = 200;
            response.Message = "Access token generated successfully!";
            response.Data = new
            {
                AccessToken = tokenResponse.access_token,
                RefreshToken = tokenResponse.refresh_token,
                ExpiresIn = tokenResponse.expires_in,
                ExtExpiresIn = tokenResponse.ext_expires_in,
                IdToken = tokenResponse.id_token
            };

            return response;
        }
        catch (Exception ex)
        {
            // Any request or parse failure becomes a 500 carrying the outer exception message,
            // whereas the database methods below prefer the inner message.
            response.StatusCode = 500;
            response.Message = ex.Message;
            return response;
        }
    }

    /// <summary>
    /// Creates the mailbox row before any OAuth step. It is left disconnected and without tokens
    /// until UpdateEmailConfigurationAsync finds it by address, provider and owner.
    /// </summary>
    public async Task<ResponseType> ConfigureEmailAsync(ConfigureEmailDto configureEmailDto)
    {
        ResponseType response = new ResponseType();

        try
        {
            // Both ids are resolved before any check, so a failure to resolve either one yields
            // 500 rather than 409.
            Guid userId = _jwtToken.ExtractUserId();
            var parentOrRoot = new ExtractParentId(_context);

            Guid parentId = await parentOrRoot.GetParentIdAsync(userId);

            // Every new row stores the encryption of the same constant as its Password; nothing
            // from the request goes into it.
            var encryptedPassword = EncryptionHelper.Encrypt("<DEFAULT_EMAIL_PASSWORD>");

            // The duplicate check is by address alone, so an address already configured by another
            // user or under another provider still returns 409.
            var emailExists = await _context.Emails.Where(query=>query.UserEmail == configureEmailDto.EmailAddress).FirstOrDefaultAsync();

            if(emailExists != null){
                response.StatusCode = 409;
                response.Message = "Email account already exist! Please add a new account";
                return response;
            }

            // Outlook SMTP and IMAP hosts and ports are fixed here, whatever the request says.
            var email = new Email
            {
                UserEmail = configureEmailDto.EmailAddress,
                EmailServiceProvider = configureEmailDto.Provider.ToString(),
                Password = encryptedPassword,
                AccessType = configureEmailDto.AccessType,
                IsConnected = false,
                IsDeliveryReceipt = false,
                IsReadReceipt = false,
                SMTPServer = "smtp.outlook.com",
                SMTPPort = 465,
                IMAPServer = "imap.outlook.com",
                IMAPPort = 993,

            };

            // Personal accounts are owned by the caller. Shared accounts are owned by the parent
            // returned by GetParentIdAsync, so that lookups from any user under that parent can
            // match them through the owner filter used by the update, disconnect and reconnect
            // calls.
            if(configureEmailDto.AccessType == EmailAccessType.Personal){
                email.UserId = userId;
            }
            else{
                email.UserId = parentId;
            }

            _context.Emails.Add(email);
            // After this first save, email.Id holds the key that the team links below reference.
            await _context.SaveChangesAsync();

            // Links are created only for a shared account with a non-empty TeamIds list; TeamIds
            // sent with a personal account are ignored. Each entry, duplicates included, adds one
            // EmailTeam row.
            if(configureEmailDto.TeamIds != null && configureEmailDto.AccessType == EmailAccessType.Shared && configureEmailDto.TeamIds.Count > 0){
                foreach(var teamId in configureEmailDto.TeamIds){
                    var emailTeam = new EmailTeam
                    {
                        EmailId = email.Id,
                        TeamId = teamId
                    };

                    _context.EmailTeams.Add(emailTeam);
                }
            }

            // The links are committed in a separate save, so a failure here leaves the Emails row
            // stored without links and returns 500.
            await _context.SaveChangesAsync();

            response.StatusCode = 200;
            response.Message = "Email added, Redirecting to outlook server!";
            return response;
        }
        catch (Exception ex)
        {
            response.StatusCode = 500;
            // The inner exception is preferred because for EF Core update failures it carries the
            // database's own error.
            response.Message = ex.InnerException != null ? ex.InnerException.Message : ex.Message;
            return response;
        }
    }

    /// <summary>
    /// Stores the tokens produced by GenerateAccessTokenAsync on an existing row and marks it
    /// connected. The expiry values are copied from the DTO as they are, with no conversion to
    /// timestamps.
    /// </summary>
    public async Task<ResponseType> UpdateEmailConfigurationAsync(UpdateEmailConfigurationDto updateEmailConfiguration){
        ResponseType response = new ResponseType();

        try
        {
            Guid userId = _jwtToken.ExtractUserId();
            var parentOrRoot = new ExtractParentId(_context);

            Guid parentId = await parentOrRoot.GetParentIdAsync(userId);

            // An account is matched by address, provider name and owner: the caller, or the
            // caller's parent for a shared row. This is how private rows (owned by the user) and
            // shared rows (owned by the parent) are both found by the same query.
            var emailAccount = await _context.Emails.Where(query=>query.UserEmail == updateEmailConfiguration.EmailAddress && query.EmailServiceProvider == updateEmailConfiguration.Provider.ToString() && (query.UserId == userId || (query.UserId == parentId && query.AccessType == EmailAccessType.Shared))).FirstOrDefaultAsync();

            // A 404 covers an unknown address, a provider name that differs from the one stored,
            // or a row that belongs to another owner, including a parent's personal row.
            if(emailAccount == null){
                response.StatusCode = 404;
                response.Message = $"No such email configured on the server against '{updateEmailConfiguration.EmailAddress}'";
                return response;
            }

            emailAccount.AccessToken = updateEmailConfiguration.AccessToken;
            emailAccount.RefreshToken = updateEmailConfiguration.RefreshToken;
            emailAccount.IdToken = updateEmailConfiguration.IdToken;
            emailAccount.ExtExpiresOn = updateEmailConfiguration.ExtExpiresIn;
            emailAccount.TokenExpiresOn = updateEmailConfiguration.AccessTokenExpiresIn;
            emailAccount.IsConnected = true;

            // Update marks every column as modified, so the whole row is written back.
            _context.Emails.Update(emailAccount);
            await _context.SaveChangesAsync();

            response.StatusCode = 200;
            response.Message = "Email configured. Redirecting to emails...";
            return response;
        }
        catch (Exception ex)
        {
            response.StatusCode = 500;
            response.Message = ex.InnerException != null ? ex.InnerException.Message : ex.Message;
            return response;
        }
    }

    /// <summary>
    /// Clears only the access token and keeps the refresh token. A later CheckEmailAccount
    /// therefore finds an empty access token with a refresh token present, tries a refresh, and on
    /// success stores a new access token while IsConnected stays false.
    /// </summary>
    public async Task<ResponseType> DisconnectEmailAsync(DisconnectEmailDto disconnectEmailDto){
        ResponseType response = new ResponseType();

        try
        {
            Guid userId = _jwtToken.ExtractUserId();
            var parentOrRoot = new ExtractParentId(_context);

            Guid parentId = await parentOrRoot.GetParentIdAsync(userId);

            // Same address, provider and owner match as in UpdateEmailConfigurationAsync.
            var emailAccount = await _context.Emails.Where(query=>query.UserEmail == disconnectEmailDto.EmailAddress && query.EmailServiceProvider == disconnectEmailDto.Provider.ToString() && (query.UserId == userId || (query.UserId == parentId && query.AccessType == EmailAccessType.Shared))).FirstOrDefaultAsync();

            if(emailAccount == null){
                response.StatusCode = 404;
                response.Message = $"No such email configured on the server against '{disconnectEmailDto.EmailAddress}'";
                return response;
            }

            emailAccount.IsConnected = false;
            emailAccount.AccessToken = "";

            _context.Emails.Update(emailAccount);
            await _context.SaveChangesAsync();

            response.StatusCode = 200;
            response.Message = "Email disconnected successfully!";
            return response;
        }
        catch (Exception ex)
        {
            response.StatusCode = 500;
            response.Message = ex.InnerException != null ? ex.InnerException.Message : ex.Message;
            return response;
        }
    }

    /// <summary>
    /// Sets a caller-supplied access token and marks the row connected. The refresh token and both
    /// expiry columns are left untouched.
    /// </summary>
    public async Task<ResponseType> ReconnectEmailAsync(ReconnectEmailDto reconnectEmailDto){
        ResponseType response = new ResponseType();

        try
        {
            Guid userId = _jwtToken.ExtractUserId();
            var parentOrRoot = new ExtractParentId(_context);

            Guid parentId = await parentOrRoot.GetParentIdAsync(userId);

            // Same address, provider and owner match as in UpdateEmailConfigurationAsync.
            var emailAccount = await _context.Emails.Where(query=>query.UserEmail == reconnectEmailDto.EmailAddress && query.EmailServiceProvider == reconnectEmailDto.Provider.ToString() && (query.UserId == userId || (query.UserId == parentId && query.AccessType == EmailAccessType.Shared))).FirstOrDefaultAsync();

            if(emailAccount == null){
                response.StatusCode = 404;
                response.Message = $"No such email configured on the server against '{reconnectEmailDto.EmailAddress}'";
                return response;
            }

            emailAccount.IsConnected = true;
            emailAccount.AccessToken = reconnectEmailDto.AccessToken;

            _context.Emails.Update(emailAccount);
            await _context.SaveChangesAsync();

            response.StatusCode = 200;
            response.Message = "Email configured successfully!";
            return response;
        }
        catch (Exception ex)
        {
            response.StatusCode = 500;
            response.Message = ex.InnerException != null ? ex.InnerException.Message : ex.Message;
            return response;
        }
    }

    /// <summary>
    /// Returns the account's access token in Data when one is available: 404 if the id is unknown
    /// or not a mailbox of the caller (own, or shared by the parent account),
    /// 409 if there is still no access token, and 500 on an exception.
    /// </summary>
    private async Task<ResponseType> CheckEmailAccount(Guid accountId){
        ResponseType response = new ResponseType();

        try
        {
            Guid userId = _jwtToken.ExtractUserId();
            Guid parentId = await new ExtractParentId(_context).GetParentIdAsync(userId);
            // Matches by id under the same owner rule as the public methods: the caller's own row,
            // or a shared row owned by the parent.
            var emailAccount = await _context.Emails.Where(query => query.Id == accountId && (query.UserId == userId || (query.UserId == parentId && query.AccessType == EmailAccessType.Shared))).FirstOrDefaultAsync();

            if(emailAccount == null){
                response.StatusCode = 404;
                response.Message = "No such account found with the provided account id";
                return response;
            }

            // A refresh is attempted only when a refresh token exists and the access token is
            // null or empty.
            if(emailAccount.RefreshToken != null && string.IsNullOrEmpty(emailAccount.AccessToken)){
                // Any exception from the refresh request lands in this method's catch and becomes
                // a 500.
                var updatedToken = await UpdateAccessToken(emailAccount.RefreshToken);

                if(updatedToken.StatusCode == 200){
                    // The refreshed tokens from updatedToken.Data are written to the row, which is
                    // then read again from the context.
                    dynamic tokenData = updatedToken.Data;
                    // These casts yield null when the token response had no such field, for
                    // example an error body.
                    string newAccessToken = (string)tokenData.AccessToken;
                    string newRefreshToken = (string)tokenData.RefreshToken;
                    // Only a non-null new access token is saved. If the response carried no new
                    // refresh token, the old one is kept.
                    if(newAccessToken != null){
                        emailAccount.AccessToken = newAccessToken;
                        if(newRefreshToken != null){
                            emailAccount.RefreshToken = newRefreshToken;
                        }
                        _context.Emails.Update(emailAccount);
                        await _context.SaveChangesAsync();
                    }
                    // The row is read again by id alone; ownership was already checked by the
                    // first query.
                    emailAccount = await _context.Emails.Where(query=>query.Id == accountId).FirstOrDefaultAsync();
                }

            }

            // Reaching here with a null or empty access token means no token is available even after the
            // refresh step, so the caller must sign in again.
            if(string.IsNullOrEmpty(emailAccount.AccessToken)){
                response.StatusCode = 409;
                response.Message = "Please authenticate your account with outlook first!";
                return response;
            }

            response.StatusCode = 200;
            response.Message = "Email account fetched successfully!";
            // Data is the bare token string, not the token object built by UpdateAccessToken.
            response.Data = emailAccount.AccessToken;
            return response;
        }
        catch (Exception ex)
        {
            response.StatusCode = 500;
            // Only the outer message is returned here, unlike the database methods above.
            response.Message = ex.Message;
            return response;
        }
    }
}
