/*
 * Opens the privacy policy in the system browser. It asks the current customer's server for the
 * link first and keeps the built-in link when the request fails. Errors at any step, including
 * opening the browser, are logged and swallowed.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using elraLor.Helpers;
using elraLor.Services;
using Uri = System.Uri;

namespace elraLor.Services
{
    class PrivacyPolicyService : IPrivacyPolicyService
    {
        public async Task GetPrivacyPolicyLink()
        {
            var uriLink = "https://www.company.example/viktigt/integritetspolicy";
            try
            {

                var urlAddress = ConnectionM.Href + "/" + ConnectionM.MobilePath + "/Account/GetPrivacyPolicyLink";
                var client = HttpClientHelper.GetClient();

                // Although the method is async, the request blocks on .Result; the only await is
                // the browser launch.
                var response = client.GetAsync(urlAddress).Result;
                if (response.IsSuccessStatusCode)
                {
                    var link = response.Content.ReadAsStringAsync().Result;
                    var res = JsonConvert.DeserializeObject<PrivacyPolicy>(link);
                    if (res != null)
                    {
                        // A body with no link keeps the default link.
                        uriLink = res.PrivacyPolicyLink ?? uriLink;
                    }
                }
                await Microsoft.Maui.ApplicationModel.Browser.Default.OpenAsync(uriLink, Microsoft.Maui.ApplicationModel.BrowserLaunchMode.SystemPreferred);
            }
            catch (Exception ex)
            {
                CrashlyticsHandler.LogException(ex, "GetPrivacyPolicyLink" + uriLink);
            }
        }
    }
}
