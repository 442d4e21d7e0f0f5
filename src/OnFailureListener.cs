/*
 * Failure callback for a Google Play services task; it only logs the exception at error level,
 * with a dynamic-link message.
 */
using System;
using Android.Content;
using Android.Gms.Tasks;
using Android.Util;
using Java.Lang;

namespace elraLor
{
    public class OnFailureListener : Java.Lang.Object, IOnFailureListener
    {
        Context _c;

        public OnFailureListener(Context c)
        {
            _c = c;
        }

        public void OnFailure(Java.Lang.Exception e)
        {
            Log.Error("OnFailure", "getDynamicLink:onFailure", e);
        }
    }
}
