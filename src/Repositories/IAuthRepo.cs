/*
 * Declares the authentication contract: registration, login, current-user lookup, password reset,
 * Google sign-in, account and OTP verification, and explicit transaction control. Most calls
 * answer asynchronously with a ResponseType.
 */
using syreren.DTO.Auth;
using syreren.Models;
using syreren.Utils.ResponseTypes;
using System.Dynamic;

namespace syreren.Repositories
{
    public interface IAuthRepo
    {

        Task<ResponseType> ForgotPassword(ForgotPasswordDto forgotPasswordDto);

        Task<User?> GetUserByEmail(string email);

        bool IsUserExist(string email);

        Task<ResponseType> Login(LoginDto dto);

        Task<ResponseType> Me();

        Task<ResponseType> UpdateNewUser(Guid userId);

        Task<ResponseType> RegisterUser(RegisterDto dto);

        Task<ResponseType> ResetPassword(ResetPasswordDto dto);

        /// <summary>
        /// Returns an ExpandoObject rather than a ResponseType, so callers read its members
        /// dynamically.
        /// </summary>
        Task<ExpandoObject> RegisterWithGoogle(string idToken);
        Task<ResponseType> VerifyAccount();

        Task<ResponseType> EnableTwoFactorEmailAuthentication(string Email);
        Task<ResponseType> VerifyEmailOtp(string Emailotp, bool IsEmailEnable);
        Task<ResponseType> VerifyPhoneOtp(string phoneotp);
        Task<ResponseType> PhoneVerification(string phone);

        /// <summary>
        /// Begin, commit and rollback form one set; a commit or rollback follows a begin.
        /// </summary>
        Task BeginTransaction();
        Task CommitTransaction();
        Task RollbackTransaction();
    }
}
