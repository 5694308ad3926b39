namespace syreren.DTO.Auth
{
    // Request bodies of the sign-in and profile services (IAuthRepo, IProfileRepo); the product's
    // sign-in service is not in this repository and nothing here reads their members.
    public class ForgotPasswordDto { }
    public class LoginDto { }
    public class RegisterDto { }
    public class ResetPasswordDto { }
    public class UpdateProfileDto { }
}
