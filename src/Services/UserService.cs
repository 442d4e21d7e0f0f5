/*
 * Signs a user in against the server and keeps the signed-in state in ConnectionM.Session and in
 * stored preferences. checkUser posts the credentials through GetUser and, on a valid reply,
 * replaces the session and saves it. RememberMe then calls PostUser, which gets anti-forgery
 * values through IToken, requests a mobile token for this device and stores it. RememberMe then
 * reads that token back to set the auto-login fields.
 */
using Android.OS;
using Newtonsoft.Json;
using elraLor.Helpers;

namespace elraLor.Services
{
    internal class UserService : IUserService
    {
        IPreferencesService _preferencesService;
        IGetDeviceInfo _getDeviceInfo;
        IToken _token;

        public UserService(IPreferencesService preferencesService, IGetDeviceInfo getDeviceInfo, IToken token)
        {
            _preferencesService = preferencesService;
            _getDeviceInfo = getDeviceInfo;
            _token = token;
        }

        public bool checkUser(string userName, string password, Customer _cust, bool isAdmin, bool useSSO = false)
        {
            var isValid = true;
            HttpResponseMessage response = GetUser(userName, password, useSSO);
            // The admin flag is written to the current session before the check so that the branch
            // below can read it; this requires ConnectionM.Session to be non-null.
            ConnectionM.Session.IsAdmin = isAdmin;

            if (response.IsSuccessStatusCode)
            {
                UserInfo _user = Newtonsoft.Json.JsonConvert.DeserializeObject<UserInfo>(response.Content.ReadAsStringAsync().GetAwaiter().GetResult());
                if (_user != null && _user.IsValid)
                {
                    Customer tempCustomer = null;
                    // Admins use the customer passed in, while other users keep the customer
                    // already in the session.
                    if (ConnectionM.Session.IsAdmin)
                    {
                        tempCustomer = _cust;
                    }
                    else
                    {
                        tempCustomer = ConnectionM.Session.CustObj;
                    }
                    ConnectionM.Session = new Alronor { IsSignIn = true, CustObj = tempCustomer, Password = password, UserName = _user.UserName, UserGUID = _user.GUID, EmployeeId = _user.EmployeeId, IsAdmin = ConnectionM.Session.IsAdmin, JWTToken = _user.JWTToken };
                    //Save alronor object UserName, IsAdmin, EmployeeId, GUID
                    _preferencesService.SaveAlroNorObject(userName, isAdmin, ConnectionM.Session.EmployeeId, _user.GUID);
                }
                else
                {
                    // A success status with a null or invalid body also counts as failure, and the
                    // session is left unchanged apart from IsAdmin.
                    isValid = false;
                }
            }
            else
            {
                isValid = false;
            }
            
            return isValid;
        }

        public void RememberMe()
        {
            //Post the user to get a mobile token and save it in preferences.
            PostUser(ConnectionM.Session.UserName);

            //Get from preferences
            var savedUser = _preferencesService.RetrieveUserTokenLogin();

            ConnectionM.Session.IsSignIn = true;
            // AutoLogin is true only when a stored token exists. DeviceId and UserToken are copied
            // from preferences, not from PostUser's return value.
            if (savedUser != null && !string.IsNullOrEmpty(savedUser.Token))
            {
                ConnectionM.DeviceId = savedUser.DeviceId;
                ConnectionM.UserToken = savedUser.Token;
                ConnectionM.AutoLogin = true;
            }
            else
            {
                ConnectionM.AutoLogin = false;
            }

            if (savedUser != null && !string.IsNullOrEmpty(savedUser.UserName))
            {
                ConnectionM.Session.UserName = savedUser.UserName;
            }
        }

        public User PostUser(string userName)
        {
            var userInfo = new User();
            // talnonixError records the current step so that the catch block logs which step
            // failed.
            var talnonixError = "GetDeviceId";
            var DeviceId = _getDeviceInfo.GetDeviceID();

            talnonixError = "_dbConnection";
            // userName is URI-escaped, and delete is formatted from the bool false, so the query
            // carries delete=False.
            var url = new Uri(String.Format("{0}/{1}/Account/CreateMobileToken?uS={2}&dId={3}&delete={4}", ConnectionM.Href, ConnectionM.MobilePath, Uri.EscapeDataString(userName), DeviceId, false));
            talnonixError = "_dbConnection";

            var tokenRequest = new HttpRequestMessage(HttpMethod.Post, url);

            // Fills ConnectionM.VerificationToken and AntiForgeryCookie, which the headers below
            // read, so it must run first; its response is not checked.
            _token.SetAntiForgeryToken();

            using HttpClient client = new HttpClient(new HttpClientHandler()
            {
                CookieContainer = new System.Net.CookieContainer()
            });

            try
            {
                // The verification token and the cookie are each added as raw headers only when
                // they are non-empty.
                client.DefaultRequestHeaders.Clear();
                if (!string.IsNullOrEmpty(ConnectionM.VerificationToken))
                {
                    client.DefaultRequestHeaders.Add("__RequestVerificationToken", ConnectionM.VerificationToken);
                }
                if (!string.IsNullOrEmpty(ConnectionM.AntiForgeryCookie))
                {
                    client.DefaultRequestHeaders.Add("Cookie", ConnectionM.AntiForgeryCookie);
                }
                var response = client.SendAsync(tokenRequest).GetAwaiter().GetResult();
                if (response.IsSuccessStatusCode)
                {
                    talnonixError = nameof(response.Content.ReadAsStringAsync);
                    var content = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    talnonixError = nameof(JsonConvert.DeserializeObject) + "<" + nameof(User) + ">(content)";
                    userInfo = JsonConvert.DeserializeObject<User>(content);

                    talnonixError = nameof(_preferencesService.SaveUserInfoToken);
                    // The token record is saved with the caller's userName and the session's JWT
                    // token, not with values from the response.
                    _preferencesService.SaveUserInfoToken(userInfo.Token, userInfo.ValidTo, userInfo.DeviceId, userInfo.UserId, userName, ConnectionM.Session.JWTToken);
                }
                return userInfo;
            }
            catch (Exception ex)
            {
                CrashlyticsHandler.LogException(ex, talnonixError);
                // Any failure is logged under the current step name and returns an empty User
                // instead of throwing.
                return new User();
            }
        }

        private HttpResponseMessage GetUser(string userName, string password, bool useSSO = false)
        {
            try
            {
                // The SSO form adds an sso flag, which is always True on that branch; both forms
                // carry ConnectionM.GUID as uG.
                var URLReq = useSSO ? ConnectionM.Href + "/alronor.Mobile.Services/api/Uc/useSSO?uG=" + ConnectionM.GUID + "&sso=" + useSSO.ToString() :
                                                ConnectionM.Href + "/alronor.Mobile.Services/api/Uc?uG=" + ConnectionM.GUID;
                // The user name and password go in the body, so they stay out of addresses and logs.
                var credentials = new FormUrlEncodedContent(new Dictionary<string, string> { { "uS", password }, { "uU", userName } });

                var client = HttpClientHelper.GetClient();
                // Posts on the shared client, so any default Authorization header set elsewhere on
                // that client is sent too.
                var response = client.PostAsync(URLReq, credentials).GetAwaiter().GetResult();
                return response;
            }
            catch (Exception ex)
            {
                CrashlyticsHandler.LogException(ex, "GetUser");
                // Exceptions become a 500 response, which checkUser treats as a failed login.
                return new HttpResponseMessage(System.Net.HttpStatusCode.InternalServerError);
            }
        }
    }
}
