/*
 * Launcher activity that decides the first screen. FirstCall loads the saved login data, takes the
 * GUID from the MyApp shared preferences when MAUI Preferences has none, and tries AutoLogin when
 * online with a saved ValidTo that has not passed. On the UI thread it then opens the store if the
 * installed version code is below the server minimum. Otherwise it opens Browser after auto-login,
 * FirstPageMultiSignIn when connection details are set, or MainActivity.
 */
using System;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.OS;
using Android.Util;
using AndroidX.Core.SplashScreen;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;
using elraLor.Helpers;
using elraLor.Service;
using elraLor.Services;
using Preferences = Microsoft.Maui.Storage.Preferences;

namespace elraLor
{
    [Android.App.Activity(Label = "AlroNor WFM", MainLauncher = true, Theme = "@style/SplashTheme", NoHistory = true)]
    public class SplashScreen : Android.App.Activity
    {
        static readonly string TAG = "SplashScreen";
        IConnectivity _connectivity;
        IAutoLoginService _autoLoginService;
        IPreferencesService _preferencesService;
        IGenericService _genericService;

        public SplashScreen()
        {
            _connectivity = ServiceHelper.GetService<IConnectivity>();
            _autoLoginService = ServiceHelper.GetService<IAutoLoginService>();
            _preferencesService = ServiceHelper.GetService<IPreferencesService>();
            _genericService = ServiceHelper.GetService<IGenericService>();
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            AndroidX.Core.SplashScreen.SplashScreen.InstallSplashScreen(this);
            FirstCall();
        }

        protected override void OnStart()
        {
            base.OnStart();
        }

        /// <summary>
        /// Public static step marker that FirstCall updates as it progresses; it holds the name of
        /// the last step started.
        /// </summary>
        public static string talnonixError = "";


        public void FirstCall()
        {
            Log.Debug(TAG, "OnCreate for Splash");

            // If the package lookup fails this is 0, which forces the store redirect whenever the
            // server minimum is above 0.
            int version = GetAppVersionCode();

            talnonixError = "retrieveToken";
            var autoLog = false;
            User user = _preferencesService.RetrieveUserTokenLogin();
            talnonixError = "GetSharedPreferences";

            var prefs = global::Android.App.Application.Context.GetSharedPreferences("MyApp", FileCreationMode.Private);
            var uniqueGuid = Microsoft.Maui.Storage.Preferences.Get("Guid", null);
            if (prefs != null)
            {
                var myAppGuid = prefs.GetString("Guid", null);

                // The MAUI value wins when both stores hold a GUID; the MyApp value is copied in
                // only when MAUI has none.
                if (uniqueGuid == null && myAppGuid != null)
                {
                    uniqueGuid = myAppGuid;
                    Microsoft.Maui.Storage.Preferences.Set("Guid", uniqueGuid);
                }
            }

            if (_connectivity.NetworkAccess == NetworkAccess.Internet && uniqueGuid != null && user != null)
            {
                // The user check always passes, since RetrieveUserTokenLogin always returns an
                // object; with nothing saved, Convert.ToDateTime(null) gives DateTime.MinValue,
                // and the date test fails.
                var validDate = Convert.ToDateTime(user.ValidTo).Date;
                var todaysDate = System.DateTime.Now.Date;

                if (validDate >= todaysDate)
                {
                    // AutoLogin can fill ConnectionM's Href, GUID and MobilePath even when it
                    // returns false, which leads to the FirstPageMultiSignIn branch below.
                    autoLog = _autoLoginService.AutoLogin(uniqueGuid, user);
                }
            }

            RunOnUiThread(() =>
            {

                // This network request runs synchronously inside the UI-thread callback; on error
                // it returns 0, so no update is forced.
                if (version < _genericService.GetMinAppVersionCodeAndriod())
                {
                    String packageName = this.PackageName;
                    try
                    {
                        // Opens this package's page in the store app; if nothing handles that
                        // scheme, the store's web page opens instead.
                        StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse("market://details?id=" + packageName)));
                    }
                    catch (ActivityNotFoundException anfe)
                    {
                        StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse("https://play.google.com/store/apps/details?id=" + packageName)));
                    }

                }
                else
                {
                    if (autoLog)
                    {
                        StartActivity(new Intent(this, typeof(Browser)));
                        return;
                    }

                    // Connection details without a successful auto-login lead to multi sign-in; if
                    // all of them are empty, control falls through to MainActivity.
                    if (!autoLog && !string.IsNullOrEmpty(ConnectionM.Href) && !string.IsNullOrEmpty(ConnectionM.GUID) && !string.IsNullOrEmpty(ConnectionM.MobilePath))
                    {
                        Intent intent = new Intent(global::Android.App.Application.Context, typeof(FirstPageMultiSignIn));
                        StartActivity(intent);
                        return;
                    }

                    Intent mainIntent = new Intent(global::Android.App.Application.Context, typeof(MainActivity));
                    StartActivity(mainIntent);
                }

            });
        }

        protected override void OnResume()
        {
            base.OnResume();
            // Only a dialog is shown here; FirstCall ran in OnCreate and does not run again when
            // the network returns.
            if (_connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                DialogHandler.ShowConnectionDialog(this);
            }
        }

        private int GetAppVersionCode()
        {
            try
            {
                PackageManager manager = this.PackageManager;
                PackageInfo info = manager.GetPackageInfo(PackageName, 0);
                return info.VersionCode;
            }
            catch (PackageManager.NameNotFoundException e)
            {
                Android.Util.Log.Error("VersionCode", "Package name not found", e);
                return 0;
            }
        }
    }
}
