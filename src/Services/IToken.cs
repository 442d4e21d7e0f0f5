/*
 * Contract for fetching anti-forgery values and registering a device token under a user guid.
 */
namespace elraLor.Services
{
    public interface IToken
    {
        HttpResponseMessage SetAntiForgeryToken();
        void saveTokenAlronor(string token, string userGUID);
    }
}
