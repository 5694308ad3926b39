/*
 * Sends an email by handing address, subject and message to the injected mail sender and returning
 * its boolean result; the class keeps no other state.
 */
using syreren.Utils.Mails;
using Microsoft.AspNetCore.Mvc;

namespace syreren.Services.EmailServices
{
    public class EmailServices : IEmailServices
    {
        private readonly IMailSender _mailSender;

        public EmailServices(IMailSender mailSender)
        {
            _mailSender = mailSender;
        }

        public async Task<bool> SendEmailAsync(string email, string subject, string message)
        {
            return await _mailSender.SendEmail(email, subject, message);
        }
    }
}
