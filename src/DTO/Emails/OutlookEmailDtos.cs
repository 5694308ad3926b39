using syreren.Utils.Enums;

namespace syreren.DTO.Emails
{
    public class GenerateAccessTokenDto
    {
        public string AuthorizationCode { get; set; }
    }

    public class ConfigureEmailDto
    {
        public string EmailAddress { get; set; }
        public string Provider { get; set; }
        public EmailAccessType AccessType { get; set; }
        public List<Guid>? TeamIds { get; set; }
    }

    public class UpdateEmailConfigurationDto
    {
        public string EmailAddress { get; set; }
        public string Provider { get; set; }
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
        public string IdToken { get; set; }
        public string ExtExpiresIn { get; set; }
        public string AccessTokenExpiresIn { get; set; }
    }

    public class DisconnectEmailDto
    {
        public string EmailAddress { get; set; }
        public string Provider { get; set; }
    }

    public class ReconnectEmailDto
    {
        public string EmailAddress { get; set; }
        public string Provider { get; set; }
        public string AccessToken { get; set; }
    }

    public class SearchListMessageDto
    {
        public Guid AccountId { get; set; }
        public string? FolderId { get; set; }
        public string? SearchQuery { get; set; }
    }

    public class EmailAccessTokenDto
    {
        public Guid AccountId { get; set; }
        public string? emailId { get; set; }
    }
}
