using Microsoft.Extensions.Configuration;
using MailKit.Security;
using MimeKit;
using MailKit.Net.Smtp;

namespace syreren.Utils.Mails
{
    /// <summary>
    /// Represents a mail sender that implements the <see cref="IMailSender"/> interface.
    /// </summary>
    public class MailSender : IMailSender
    {
        /// <summary>
        /// The configuration interface for accessing application settings.
        /// </summary>
        private readonly IConfiguration _configuration;

        /// <summary>
        /// Initializes a new instance of the <see cref="MailSender"/> class.
        /// </summary>
        /// <param name="configuration">The configuration instance.</param>
        public MailSender(IConfiguration configuration)
        {
            this._configuration = configuration;
        }

        /// <summary>
        /// Sends an email to the specified recipient with the given subject and content.
        /// </summary>
        /// <param name="email">The recipient's email address.</param>
        /// <param name="subject">The subject of the email.</param>
        /// <param name="html">The content of the email.</param>
        /// <returns>True if the email is sent successfully; otherwise, false.</returns>
        public async Task<bool> SendEmail(string email, string subject, string html)
        {
            // Every failure, including bad configuration, connection or authentication errors, is
            // caught and reported only as false. The exception detail is not surfaced.
            try
            {
                // Configure the email message
                string smtpServer = _configuration["EmailSettings:SmtpServer"];
                // A missing or non-numeric port setting makes int.Parse throw, which is caught
                // below, so the method returns false.
                int smtpPort = int.Parse(_configuration["EmailSettings:SmtpPort"] ?? string.Empty);
                string senderName = _configuration["EmailSettings:SenderName"];
                string senderEmail = _configuration["EmailSettings:SenderEmail"];
                string smtpUsername = _configuration["EmailSettings:SmtpUsername"];
                string smtpPassword = _configuration["EmailSettings:SmtpPassword"];

                var message = new MimeMessage();
                message.From.Add(new MailboxAddress(senderName, senderEmail));
                // Every recipient gets the same fixed display name, and only the address varies.
                message.To.Add(new MailboxAddress("TestUser", email));
                message.Subject = subject;

                // The body is sent as a single HTML part with no plain-text alternative.
                message.Body = new TextPart("html")
                {
                    Text = html
                };

                // Add header to ensure proper rendering
                message.Importance = MessageImportance.High;
                message.Priority = MessagePriority.Urgent;

                using (var client = new SmtpClient())
                {
                    // The third argument requests SSL from the start of the connection, so the
                    // configured port must accept implicit TLS.
                    client.Connect(smtpServer, smtpPort, true);
                    client.Authenticate(smtpUsername, smtpPassword);

                    client.Send(message);
                    // Passing true sends QUIT before closing. The using block still disposes the
                    // client if an earlier step throws.
                    client.Disconnect(true);
                }

                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }
    }
}
