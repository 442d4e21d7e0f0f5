/*
 * Gets the anti-forgery cookie and form token that the server requires on posts, and registers a
 * device token with the server. When ConnectionM.NetCore is "true", SetAntiForgeryToken logs off,
 * loads the login page, and stores the antiforgery cookie and the __RequestVerificationToken value
 * in ConnectionM, where UserService.PostUser reads them for its headers. Otherwise it clears both
 * values.
 */
using Android.App;
using Android.Webkit;
using Microsoft.Maui.ApplicationModel;
using elraLor.Helpers;
using static System.Net.Mime.MediaTypeNames;

namespace elraLor.Services
{
    internal class Token : IToken
    {
        public HttpResponseMessage SetAntiForgeryToken()
        {
            // The flag is compared case-insensitively, so "True" or "TRUE" also take this path; a
            // null flag takes the else branch.
            if (ConnectionM.NetCore != null && ConnectionM.NetCore.ToLower() == "true")
            {
                try
                {
                    using HttpClient logOffClient = new HttpClient();
                    // Logging off first ends any existing server session. A failure here is
                    // ignored, so the token fetch still runs.
                    var logOffRequest = new HttpRequestMessage(HttpMethod.Get, String.Format("{0}/{1}/Account/LogOff", ConnectionM.Href, ConnectionM.MobilePath));
                    using var logOffResponse = logOffClient.SendAsync(logOffRequest).GetAwaiter().GetResult();
                }
                catch (Exception)
                {
                    //Unable to log out
                }

                try
                {
                    var loginURL = new Uri(String.Format("{0}/{1}/account/LoginToken", ConnectionM.Href, ConnectionM.MobilePath));
                    using HttpClient client = new HttpClient(new HttpClientHandler()
                    {
                        CookieContainer = new System.Net.CookieContainer()
                    });
                    var loginResponse = client.GetAsync(loginURL).GetAwaiter().GetResult();

                    if (loginResponse.IsSuccessStatusCode)
                    {
                        loginResponse.Headers.TryGetValues("Set-Cookie", out var cookies);
                        var antiForgeryCookie = cookies?.FirstOrDefault(cookie => cookie.StartsWith(".AspNetCore.Antiforgery.", StringComparison.OrdinalIgnoreCase));
                        // If no antiforgery cookie is found, the previously stored cookie is kept.
                        if (!string.IsNullOrEmpty(antiForgeryCookie))
                        {
                            // Keeps only the name=value part. For ".AspNetCore.Antiforgery.x=abc;
                            // path=/; samesite=strict", only the first segment contains the
                            // prefix, so that segment is stored.
                            if (antiForgeryCookie.Contains(";"))
                            {
                                var allCookies = antiForgeryCookie.Split(";");
                                foreach (var cookie in allCookies)
                                {
                                    if (cookie.Contains(".AspNetCore.Antiforgery."))
                                    {
                                        ConnectionM.AntiForgeryCookie = cookie;
                                    }
                                }
                                
                            }
                            else
                            {
                                ConnectionM.AntiForgeryCookie = antiForgeryCookie;
                            }
                        }

                        // Captures the value attribute of the __RequestVerificationToken input,
                        // which must come after its name attribute. For <input
                        // name="__RequestVerificationToken" type="hidden" value="xyz" />, group 1
                        // is xyz.
                        var regex = new System.Text.RegularExpressions.Regex("<input[^>]+name\\s*=\\s*[\"']?\\s*__RequestVerificationToken\\s*[\"']?[^>]+value\\s*=\\s*[\"']?([^'\"]*)[\"']?[^>]*>");
                        var match = regex.Match(loginResponse.Content.ReadAsStringAsync().GetAwaiter().GetResult());

                        // If there is no match, VerificationToken keeps whatever value it held
                        // before.
                        if (match.Success && match.Groups.Count > 0)
                        {
                            ConnectionM.VerificationToken = match.Groups[1].Value;
                        }
                    }
                    else
                    {
                        // A failed status clears the cookie but leaves VerificationToken
                        // unchanged.
                        ConnectionM.AntiForgeryCookie = "";
                    }
                    return loginResponse;
                }
                catch (Exception tokenException)
                {
                    CrashlyticsHandler.LogException(tokenException, "SetAntiForgeryToken GetAsync");
                    // Errors are logged and reported as a 500 response instead of being thrown.
                    return new HttpResponseMessage(System.Net.HttpStatusCode.InternalServerError);
                }
            }
            else
            {
                // Without the flag both values are blanked, so PostUser adds neither header, and
                // an OK response is returned.
                ConnectionM.AntiForgeryCookie = "";
                ConnectionM.VerificationToken = "";
                var response = new HttpResponseMessage(System.Net.HttpStatusCode.OK);
                response.Content = new StringContent("Your message here");
                return response;
            }
        }
        public void saveTokenAlronor(string token, string userGUID)
        {
            var serviceUrlAddMember = ConnectionM.Href + "/alronor.Mobile.Services/api/LogU?deviceType=" + "AndroidFirebase" + "&tokenStr=" + token + "&uG=" + userGUID;
            var client = HttpClientHelper.GetClient();
            if (ConnectionM.Session.JWTToken != null)
            {
                // The bearer header is set in the shared client's defaults, so it also goes with
                // later requests made through HttpClientHelper's client.
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", ConnectionM.Session.JWTToken);
            }
            var response = client.GetAsync(serviceUrlAddMember).GetAwaiter().GetResult();
            if (response.IsSuccessStatusCode)
            {
                var content = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
            }
        }

    }
}
