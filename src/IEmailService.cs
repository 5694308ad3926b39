using System.Threading.Tasks;

/// <summary>
/// Represents an email service interface.
/// </summary>
public interface IEmailService
{
    /// <summary>
    /// Sends an email asynchronously.
    /// </summary>
    /// <param name="email">The recipient email address.</param>
    /// <param name="subject">The email subject.</param>
    /// <param name="html">The email content.</param>
    /// <returns>Returns the task of the email service.</returns>
    Task<bool> SendEmail(string email, string subject, string html);
}
