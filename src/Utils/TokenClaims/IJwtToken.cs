using syreren.Models;


namespace syreren.Utils.TokenClaims
{
    /// <summary>
    /// Interface for JWT token operations including generation and claim extraction.
    /// </summary>
    public interface IJwtToken
    {
        /// <summary>
        /// Extracts the user ID from the current request's JWT token.
        /// </summary>
        /// <returns>User's GUID</returns>
        Guid ExtractUserId();
        
        /// <summary>
        /// Extracts the timezone claim from the current request's JWT token.
        /// </summary>
        /// <returns>User's timezone string</returns>
        string ExtractTimezone();

        /// <summary>
        /// Extracts the date format claim from the current request's JWT token.
        /// </summary>
        /// <returns>User's date format string</returns>
        string ExtractDateFormat();

        /// <summary>
        /// Extracts the time format claim from the current request's JWT token.
        /// </summary>
        /// <returns>User's time format string</returns>
        string ExtractTimeFormat();

        /// <summary>
        /// Extracts the currency claim from the current request's JWT token.
        /// </summary>
        /// <returns>User's currency string</returns>
        string ExtractCurrency();

        /// <summary>
        /// Generates a new JWT token for the user
        /// </summary>
        /// <param name="user">User object containing user details and settings</param>
        /// <returns>JWT token string</returns>
        string GenerateToken(User user);

        /// <summary>
        /// Generates a new JWT token for adding a new user.
        /// </summary>
        /// <param name="user">User object containing user details and settings</param>
        /// <returns>JWT token string</returns>
        string GenerateAddUserToken(User user);

        /// <summary>
        /// Extracts user settings from the JWT token claims and builds a User object.
        /// </summary>
        /// <returns>User object with extracted settings</returns>
        Task<User?> ExtractUserSettings();
    }
}
