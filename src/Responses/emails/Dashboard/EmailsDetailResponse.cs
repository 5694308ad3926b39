/*
 * Carries an identifier, an email address and six email counts as plain settable properties;
 * nothing here computes or checks them, so whether the counts agree depends on the code that fills
 * them.
 */
namespace syreren.Responses.emails.Dashboard
{
    public class EmailsDetailResponse
    {
        public Guid Id { get; set; }
        public string EmailAddress { get; set; }                           
        public long TotalEmailCount { get; set; }                           
        public long ReadEmailCount { get; set; }                            
        public long UnreadEmailCount { get; set; }                          
        public long ReceivedEmailCount { get; set; }                       
        public long SentEmailCount { get; set; }                            
        public long ClosedEmailCount { get; set; }
    }
}
