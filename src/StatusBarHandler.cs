/*
 * Sets the status bar color and icon contrast on Android 6.0 (API 23) and later and leaves older
 * versions unchanged; any exception is swallowed. SetLightStatusBar also hides the action bar and
 * uses white with dark icons.
 */
using System;
using Android.App;
using Android.Graphics;
using Android.OS;
using Android.Views;
using AndroidX.Core.View;

namespace elraLor
{
    public static class StatusBarHandler
    {
        public static void SetLightStatusBar(Android.App.ActionBar bar, Window window)
        {
            try
            {
                var sdk = Build.VERSION.SdkInt;

                if (sdk >= BuildVersionCodes.M)
                {
                    bar?.Hide();

                    var wic = new WindowInsetsControllerCompat(window, window.DecorView);
                    // AppearanceLightStatusBars true means dark icons, which stay readable on the
                    // white bar.
                    wic.AppearanceLightStatusBars = true;

                    window.SetStatusBarColor(Color.White);
                }
            }
            catch (System.Exception)
            {

            }
        }

        public static void SetStatusBar(Window window, Color color, string statusText)
        {
            try
            {
                var sdk = Build.VERSION.SdkInt;

                if (sdk >= BuildVersionCodes.M)
                {

                    // Only the exact text "Dark" selects dark icons; any other value, including
                    // null, gives light icons, suited to a dark color.
                    if (statusText == "Dark")
                    {
                        var wic = new WindowInsetsControllerCompat(window, window.DecorView);
                        wic.AppearanceLightStatusBars = true;
                        window.SetStatusBarColor(color);
                    }
                    else
                    {
                        var wic = new WindowInsetsControllerCompat(window, window.DecorView);
                        wic.AppearanceLightStatusBars = false;

                        window.SetStatusBarColor(color);
                    }

                }
            }
            catch (System.Exception)
            {

            }
        }
    }
}
