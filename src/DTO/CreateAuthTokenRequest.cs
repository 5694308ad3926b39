/*
 * Request body carrying a single token string and nothing else.
 */
namespace syreren.DTO
{
    public class CreateAuthTokenRequest
    {
        public string Token { get; set; }
    }
}
