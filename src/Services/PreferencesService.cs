/*
 * Reads and writes login data in MAUI Preferences as separate string, bool and int keys. Token
 * login data uses Token, ValidTo, UserId, DeviceId, _UserName and JWTToken. The session object and
 * the plain login use UserName, IsAdmin, EmployeeId and App. Both groups share UserId, so
 * SaveAlroNorObject overwrites the id saved with the token.
 */
using Microsoft.Maui.Storage;

namespace elraLor.Services
{
    class PreferencesService : IPreferencesService
    {
        public User RetrieveUserTokenLogin()
        {
            // Missing keys come back null, so the returned User always exists, but any of its
            // fields may be null; callers must check ValidTo themselves.
            var token = Preferences.Get("Token", null);
            var validTo = Preferences.Get("ValidTo", null);
            var uId = Preferences.Get("UserId", null);
            var deviceId = Preferences.Get("DeviceId", null);
            var userName = Preferences.Get("_UserName", null);
            var JWTToken = Preferences.Get("JWTToken", null);

            return new User()
            {
                Token = token,
                ValidTo = validTo,
                DeviceId = deviceId,
                UserId = uId,
                UserName = userName,
                JWTToken = JWTToken
            };
        }

        public void DeleteUserToken()
        {
            // UserName, which saveLogin and SaveAlroNorObject write, is removed too, so the
            // remembered login name is cleared; IsAdmin, EmployeeId and App remain.
            Preferences.Remove("UserName");
            Preferences.Remove("Token");
            Preferences.Remove("ValidTo");
            Preferences.Remove("UserId");
            Preferences.Remove("DeviceId");
            Preferences.Remove("_UserName");
            Preferences.Remove("JWTToken");
        }

        public void SaveUserInfoToken(string Token, string ValidTo, string DeviceId, string userId, string userName, string JWTToken)
        {
            Microsoft.Maui.Storage.Preferences.Set("DeviceId", DeviceId);
            Microsoft.Maui.Storage.Preferences.Set("ValidTo", ValidTo);
            Microsoft.Maui.Storage.Preferences.Set("Token", Token);
            Microsoft.Maui.Storage.Preferences.Set("UserId", userId);
            Microsoft.Maui.Storage.Preferences.Set("_UserName", userName);
            Preferences.Set("JWTToken", JWTToken);
        }

        public void SaveAlroNorObject(string userName, bool isAdmin, int EmployeeId, string UserId)
        {
            Preferences.Set("UserName", userName);
            Preferences.Set("IsAdmin", isAdmin);
            Preferences.Set("EmployeeId", EmployeeId);
            Preferences.Set("UserId", UserId);
        }

        public Alronor RetrieveAlroNorObject()
        {
            // Missing keys fall back to an empty name, false and 0.
            return new Alronor()
            {
                UserName = Preferences.Get("UserName", ""),
                IsAdmin = Preferences.Get("IsAdmin", false),
                EmployeeId = Preferences.Get("EmployeeId", 0)
            };
        }

        public void saveLogin(string userName, string app)
        {
            Preferences.Set("UserName", userName);
            Preferences.Set("App", app);
        }

        public LoginUser retrievesLogin()
        {
            // UserName may also come from SaveAlroNorObject, which writes the same key.
            var userName = Preferences.Get("UserName", null);
            var app = Preferences.Get("App", null);

            return new LoginUser()
            {
                UserName = userName,
                App = app
            };
        }
    }
}
