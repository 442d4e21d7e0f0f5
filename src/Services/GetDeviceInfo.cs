/*
 * Returns the device's Android ID from secure settings through the application context, read fresh
 * on each call.
 */
using Android;

namespace elraLor.Services
{
    class GetDeviceInfo : IGetDeviceInfo
    {
        public string GetDeviceID()
        {
            return global::Android.Provider.Settings.Secure.GetString(global::Android.App.Application.Context.ContentResolver, global::Android.Provider.Settings.Secure.AndroidId);
        }
    }
}
