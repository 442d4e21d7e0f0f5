/*
 * Contract for storing and reading back login state: a mobile token record, a session record and a
 * last login. UserService writes the first two.
 */
using Android.Content;

namespace elraLor.Services
{
    public interface IPreferencesService
    {
        User RetrieveUserTokenLogin();

        void DeleteUserToken();
        void SaveUserInfoToken(string Token, string ValidTo, string DeviceId, string userId, string userName, string JWTToken);
        void SaveAlroNorObject(string userName, bool isAdmin, int EmployeeId, string UserId);
        Alronor RetrieveAlroNorObject();
        void saveLogin(string userName, string app);
        LoginUser retrievesLogin();
    }
}
