// Generated from the operations BrataZo.Client calls; route and wire format: ServiceClientBase.cs.
namespace BrataZo.Services
{
    /// <summary>
    /// Two-factor calls are keyed on userId; password validation sends one PasswordValidateSet.
    /// </summary>
    public class SecurityClient : ServiceClientBase
    {
        public SecurityClient() : base("Security") { }

        /// <summary>
        /// Sends userId only and returns no result.
        /// </summary>
        public Task Security_DisableUserTwoFactorConfigAsync(int userId) => Call(new { userId });
        public Task<UserTwoFactor> Security_GetUserTwoFactorConfigAsync(int userId) => Call<UserTwoFactor>(new { userId });
        /// <summary>
        /// The result is declared as a collection of ints.
        /// </summary>
        public Task<ICollection<int>> Security_ValidatePasswordAsync(PasswordValidateSet passwordValidateSet) => Call<ICollection<int>>(new { passwordValidateSet });
    }
}
