namespace syreren.Services.Emails
{
    /// <summary>
    /// The Outlook mailbox service (OutlookEmailService). No caller reaches it through this
    /// interface yet, so it names no member.
    /// </summary>
    public interface IEmailService
    {
    }
}
