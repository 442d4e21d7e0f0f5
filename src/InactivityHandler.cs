/*
 * Keeps one static timer of one hour that sets Browser.ShouldRefresh and stops itself when it
 * fires. Start replaces any running timer, so each call restarts the full hour; Stop halts the
 * timer but keeps it in the field.
 */
using System;
using Android.App;
using Android.Content;
using Android.Webkit;

namespace elraLor
{
    public static class InactivityHandler
    {
        static System.Timers.Timer inactivityTimer;

        public static void Start(Activity activity, WebView view)
        {

            if (inactivityTimer != null)
            {
                Stop();
            }

            inactivityTimer = new System.Timers.Timer
            {
                Interval = new TimeSpan(1, 0, 0).TotalMilliseconds,
            };

            inactivityTimer.Elapsed += (sender, e) =>
            {
                // A timer that a later Start replaced has nothing more to say.
                if (sender != inactivityTimer) return;
                Browser.ShouldRefresh = true;
                Stop();
            };

            inactivityTimer.Enabled = true;
        }

        public static void Stop()
        {
            if (inactivityTimer == null) return;

            inactivityTimer.Stop();
        }
    }

}
