/*
 * Asks a customer's own server whether a stored login is still valid and returns its answer as
 * UserInfo. User name, token and device id are escaped into the MobileIsValid query. A non-success
 * status gives an empty UserInfo, and an exception also deletes the stored token before returning
 * one.
 */
using System.Net.Http;
using Newtonsoft.Json;
using elraLor.Helpers;
using elraLor.Service;

namespace elraLor.Services
{
    class FetchDataFromMobile : IFetchDataFromMobile
    {
        IPreferencesService _preferencesService;
        public FetchDataFromMobile(IPreferencesService preferencesService)
        {
            _preferencesService = preferencesService;
        }

        public UserInfo FetchUserInfo(Customer cust, User user)
        {
            try
            {
                // Uri.EscapeDataString throws on null, so a User that lacks any of the three
                // values ends in the catch and clears the saved token.
                var addr = new System.Uri(string.Format("{0}/{1}/Account/MobileIsValid?uS={2}&tk={3}&dId={4}", cust.Href, cust.MobileAppPath, Uri.EscapeDataString(user.UserName), Uri.EscapeDataString(user.Token), Uri.EscapeDataString(user.DeviceId)));

                var client = HttpClientHelper.GetClient();

                var res = client.GetAsync(addr).Result;

                if (res.IsSuccessStatusCode)
                {
                    var userinfo = res.Content.ReadAsStringAsync().Result;
                    return JsonConvert.DeserializeObject<UserInfo>(userinfo);
                }

                return new UserInfo() { };
            }
            catch (System.Exception ex)
            {
                CrashlyticsHandler.LogException(ex, "FetchUserInfo");
                _preferencesService.DeleteUserToken();
                return new UserInfo() { };
            }
        }
    }
}
