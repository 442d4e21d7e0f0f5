/*
 * Contract for single sign-on: fetch the server settings, build the client, sign in for scopes,
 * and remove cached accounts.
 */
using Microsoft.Identity.Client;

namespace elraLor.Services
{
    public interface ISSOService
    {
        void SSOSettings();
        Task<AuthenticationResult> SignInSSOAsync(string[] Scopes, bool AcquireTokenOnly = false);
        HttpResponseMessage SSOConfig();
        void ssoLogout();
    }
}
