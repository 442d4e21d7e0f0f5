/*
 * Contract for checking credentials, keeping a login remembered, and requesting a mobile token by
 * user name.
 */
using Android.Content;

namespace elraLor.Services
{
    public interface IUserService
    {
        bool checkUser(string userName, string password, Customer _cust, bool isAdmin, bool useSSO = false);
        void RememberMe();
        User PostUser(string userName);
    }
}
