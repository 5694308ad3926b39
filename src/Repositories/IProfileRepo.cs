/*
 * Declares profile operations: reading and updating the profile, email updates that take password
 * and OTP DTOs, and MFA, 2FA and session settings. Each returns a ResponseType asynchronously.
 */
using syreren.DTO;

using syreren.Utils.ResponseTypes;
using syreren.DTO.Auth;
using syreren.DTO.Mfa;

namespace syreren.Repositories
{
    public interface IProfileRepo
    {
        Task<ResponseType> ActivateAccount();
        Task<ResponseType> GetProfile();
        Task<ResponseType> UpdateProfile(UpdateProfileDto updateProfileDto);
        Task<ResponseType> PrfVerifyPasswordAsync(ProfileEmailPasswordUpdateDto dto);
        Task<ResponseType> PrfVerifyOtpCodeAsync(ProfileEmailOtpUpdateDto dto);
        Task<ResponseType> PrfEmailAsync(ProfileEmailUpdateDto dto);
        Task<ResponseType> PrfVerifyNewOtpCodeAsync(ProfileUpdateDto dto);

        Task<ResponseType> ToggleEnforcedMfa(ToggleMfaRequest request);
        Task<ResponseType> EnableMfa();
        Task<ResponseType> DisableMfa();
        Task<ResponseType> ConfigureMfaSessionAsync(ConfigureMfaSessionRequest request);
        Task<ResponseType> ConfigureLogoutSessionAsync(ConfigureLogoutSessionRequest request);

        Task<ResponseType> Update2FaEnabledAsync(Update2FaEnabledRequest request);
        /// <summary>
        /// The only member that takes an explicit user Id; every other member takes no argument or
        /// a request DTO.
        /// </summary>
        Task<ResponseType> VerifyMfaCompleteAsync(Guid userId);

    }
}
