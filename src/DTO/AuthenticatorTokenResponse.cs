/*
 * Carries a user's id, two-factor state and an optional authenticator key.
 */
using System;

namespace syreren.DTO
{
    public class AuthenticatorTokenResponse
    {
        public Guid Id { get; set; }
        public bool IsTwoFactorEnabled { get; set; }
        public string? AuthenticatorKey { get; set; }
    }
}
