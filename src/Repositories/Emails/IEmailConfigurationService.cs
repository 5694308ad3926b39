namespace syreren.Repositories.Emails
{
    /// <summary>
    /// Messages of the mailboxes linked to CRM records (EmailConfigurationService). No caller
    /// reaches it through this interface yet, so it names no member.
    /// </summary>
    public interface IEmailConfigurationService
    {
    }
}
