/*
 * Static async wrappers send password checks and per-user two-factor requests to a security
 * service. Each opens its own SecurityClient wrapper in a using block and awaits one call before
 * the wrapper is disposed.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BrataZo.Client
{
    public class Security
    {
        public static async Task<ICollection<int>> ValidatePassword(string password, string username, string firstname, string lastname)
        {
            using (var client = new BrataZo.Services.ServicesClient<BrataZo.Services.SecurityClient>())
            {
                // Packs the four strings into one PasswordValidateSet without checking them; the
                // integer collection is the service's reply, returned unchanged, and this code
                // gives its values no meaning.
                return await client.GetClient().Security_ValidatePasswordAsync(
                    new PasswordValidateSet()
                    {
                        Password = password,
                        Username = username,
                        FirstName = firstname,
                        LastName = lastname
                    });
            }
        }

        public static async Task<UserTwoFactor> GetUserTwoFactorConfig(int userId)
        {
            using (var client = new BrataZo.Services.ServicesClient<BrataZo.Services.SecurityClient>())
            {
                return await client.GetClient().Security_GetUserTwoFactorConfigAsync(userId);
            }
        }

        public static async Task DisableUserTwoFactorConfig(int userId)
        {
            using (var client = new BrataZo.Services.ServicesClient<BrataZo.Services.SecurityClient>())
            {
                await client.GetClient().Security_DisableUserTwoFactorConfigAsync(userId);
            }
        }
    }
}
