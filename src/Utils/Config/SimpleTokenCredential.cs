using Azure.Core;

namespace syreren.Utils.Config
{
    /// <summary>
    /// A credential that hands out an access token already held (a mailbox's stored Outlook token).
    /// </summary>
    public class SimpleTokenCredential : TokenCredential
    {
        private readonly string _accessToken;

        public SimpleTokenCredential(string accessToken)
        {
            _accessToken = accessToken;
        }

        public override AccessToken GetToken(TokenRequestContext requestContext, CancellationToken cancellationToken) =>
            new AccessToken(_accessToken, DateTimeOffset.UtcNow.AddHours(1));

        public override ValueTask<AccessToken> GetTokenAsync(TokenRequestContext requestContext, CancellationToken cancellationToken) =>
            new ValueTask<AccessToken>(GetToken(requestContext, cancellationToken));
    }
}
