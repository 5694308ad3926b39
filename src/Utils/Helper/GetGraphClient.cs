using Microsoft.Graph;
using Microsoft.Kiota.Authentication.Azure;
using syreren.Utils.Config;

namespace syreren.Utils.Helper
{
    /// <summary>
    /// The one place a Microsoft Graph client is made: base URL from AzureAd:GRAPH_BASE_URL, and the
    /// mailbox's access token sent as the bearer token to that host.
    /// </summary>
    public static class GetGraphClient
    {
        public static GraphServiceClient Get(IConfiguration configuration, string accessToken)
        {
            var baseUrl = configuration["AzureAd:GRAPH_BASE_URL"]!;
            var authProvider = new AzureIdentityAuthenticationProvider(new SimpleTokenCredential(accessToken), new[] { new Uri(baseUrl).Host }, null, true, "Mail.Read", "Mail.ReadWrite");
            return new GraphServiceClient(authProvider, baseUrl);
        }
    }
}
