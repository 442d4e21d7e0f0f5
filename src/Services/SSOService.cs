/*
 * Sets up Microsoft identity (MSAL) sign-in from settings the server returns, and keeps the
 * results in the shared ConnectionM state. SSOConfig fills ClientId and Tenant. SSOSettings then
 * builds the public client application from those values. SignInSSOAsync uses that application to
 * get a token silently first, falling back to an interactive prompt. ssoLogout removes cached
 * accounts through the copy of the application that is stored on ConnectionM.
 */
using Android.App;
using Microsoft.Identity.Client;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.PlatformConfiguration;
using Microsoft.Maui.ApplicationModel;
using Newtonsoft.Json;
using elraLor.Helpers;
using elraLor.Service;
using DialogHandler = elraLor.Service.DialogHandler;
using System;


namespace elraLor.Services
{
    internal class SSOService : ISSOService
    {
        /// <summary>
        /// Set only by SSOSettings, which must have built it before SignInSSOAsync runs.
        /// </summary>
        IPublicClientApplication publicClientApplication;

        public void SSOSettings()
        {
            // No client can be built without both values, so the user is shown an error and the
            // field keeps its previous value.
            if (string.IsNullOrEmpty(ConnectionM.Tenant) || string.IsNullOrEmpty(ConnectionM.ClientId))
            {
                DialogHandler.ShowPushDialog(Microsoft.Maui.ApplicationModel.Platform.CurrentActivity, "SSO Error", "ClientId or TenantId missing for SSO");
                return;
            }
            var redirectUri = "msal" + ConnectionM.ClientId + "://auth";
            publicClientApplication = PublicClientApplicationBuilder.Create(ConnectionM.ClientId)
                .WithTenantId(ConnectionM.Tenant)
                .WithRedirectUri(redirectUri)
                .WithClientId(ConnectionM.ClientId)
                .Build();

            // Also stored on ConnectionM so that ssoLogout works on the same token cache.
            ConnectionM.publicClientApplication = publicClientApplication;
        }
        public async Task<Microsoft.Identity.Client.AuthenticationResult> SignInSSOAsync(string[] Scopes, bool AcquireTokenOnly = false)
        {
            IEnumerable<IAccount> accounts = await publicClientApplication.GetAccountsAsync();
            Microsoft.Identity.Client.AuthenticationResult result = null;
            bool tryInteractiveLogin = false;

            try
            {
                // Uses the first cached account. When there is none, FirstOrDefault gives null and
                // MSAL asks for UI by throwing MsalUiRequiredException.
                result = await publicClientApplication.AcquireTokenSilent(Scopes, accounts.FirstOrDefault())
                    .ExecuteAsync();
            }
            catch (MsalUiRequiredException)
            {
                tryInteractiveLogin = true;
            }
            catch (Exception ex)
            {
                // Any other failure is only logged: result stays null and no interactive attempt
                // is made.
                CrashlyticsHandler.LogException(ex, "SignInSSOAsync AcquireTokenSilent");
            }

            // With AcquireTokenOnly set, only the silent attempt runs, so a case that needs UI
            // returns null.
            if (tryInteractiveLogin && !AcquireTokenOnly)
            {
                try
                {
                    Android.App.Activity parentActivity = Microsoft.Maui.ApplicationModel.Platform.CurrentActivity;
                    result = await publicClientApplication.AcquireTokenInteractive(Scopes)
                        .WithUseEmbeddedWebView(true)
                        .WithParentActivityOrWindow(parentActivity)
                        .ExecuteAsync();
                }
                catch (Exception)
                {
                }
            }

            if (result != null)
            {
                // A token from either attempt marks the session as signed in under the account's
                // user name, carrying over the admin flag from the previous session.
                ConnectionM.AccessTokenSSO = result.AccessToken;
                ConnectionM.Session = new Alronor { IsSignIn = true, UserName = result.Account.Username, IsAdmin = ConnectionM.Session.IsAdmin };
                ConnectionM.ConnectingSSO = true;
            }
            return result;
        }

        public HttpResponseMessage SSOConfig()
        {
            try
            {
                string guid = ConnectionM.GUID;
               
                var URLReq = ConnectionM.Href + "/alronor.Mobile.Services/api/SSO?uG=" + guid;

                var client = HttpClientHelper.GetClient();
                var response = client.GetAsync(URLReq).GetAwaiter().GetResult();
                if (response.IsSuccessStatusCode)
                {
                    var ssoInfo = JsonConvert.DeserializeObject<SSOInfo>(response.Content.ReadAsStringAsync().GetAwaiter().GetResult());
                    ConnectionM.UseSSO = ssoInfo.useSSO;
                    ConnectionM.ClientId = ssoInfo.clientId;
                    ConnectionM.Tenant = ssoInfo.tenant;
                    ConnectionM.UseSSOOnly = ssoInfo.useSSOOnly;
                }
                else
                {
                    // A failed status turns SSO off and blanks both ids, so a later SSOSettings
                    // call shows its error dialog; UseSSOOnly keeps its previous value.
                    ConnectionM.UseSSO = false;
                    ConnectionM.ClientId = "";
                    ConnectionM.Tenant = "";
                }
                return response;
            }
            catch (Exception ex)
            {
                // Network and parse errors are logged, then rethrown as an ArgumentException
                // carrying the inner exception's text.
                var exc = new ArgumentException("SSOConfig" + ex.InnerException);
                CrashlyticsHandler.LogException(ex, "talnonixError");
                throw exc;
            }
        }

        public void ssoLogout()
        {
            var accounts = ConnectionM.publicClientApplication.GetAccountsAsync().GetAwaiter().GetResult();
            try
            {
                // Removes the first account and reads the list again until it is empty; a failure
                // is logged and stops the loop, leaving any remaining accounts in place.
                while (accounts.Any())
                {
                    ConnectionM.publicClientApplication.RemoveAsync(accounts.FirstOrDefault()).GetAwaiter().GetResult();
                    accounts = ConnectionM.publicClientApplication.GetAccountsAsync().GetAwaiter().GetResult();
                }
            }
            catch (Exception ex)
            {
                CrashlyticsHandler.LogException(ex, "ssoLogout");
                return;
            }
        }
    }
}
