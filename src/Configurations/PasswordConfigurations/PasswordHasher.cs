/*
 * Hashes and checks passwords with BCrypt through two static methods.
 */
using BCrypt.Net;

namespace syreren.Configurations.PasswordConfigurations
{
    public class PasswordHasher
    {
        public static string HashPassword (string password)
        {
            // Each hash carries its own random salt, so check it with VerifyPassword, not string
            // comparison.
            var hash = BCrypt.Net.BCrypt.HashPassword(password);
            return hash;
        }


        public static bool VerifyPassword(string password,string hashedPassword)
        {
            return BCrypt.Net.BCrypt.Verify(password,hashedPassword);
        }
    }
}
