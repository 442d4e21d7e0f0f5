/*
 * Exposes checkConnection to JavaScript in a WebView. It probes the server's WarmUp address and,
 * when that fails, loads the bundled error page into the same view.
 */
using System;
using Android.Webkit;
using Java.Interop;

namespace elraLor
{
    public class JavascriptInterface : Java.Lang.Object
    {
        private WebView _view;

        public JavascriptInterface(WebView view)
        {
            _view = view;
        }

        [JavascriptInterface]
        [Export("checkConnection")]
        public void checkConnection()
        {
            if (!DetectNetwork.IsOnline(ConnectionM.Href + "/" + ConnectionM.MobilePath + "/Account/WarmUp"))
            {
                // JavaScript bridge calls run off the UI thread, so LoadUrl is posted to the view.
                _view.Post(new Java.Lang.Runnable(() =>
                {
                    _view.LoadUrl("file:///android_asset/error.html");
                }));
            }
        }
    }
}
