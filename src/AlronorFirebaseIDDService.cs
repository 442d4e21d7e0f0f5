/*
 * Handles Firebase token refreshes: each new token is logged at debug level and then kept in the
 * static ConnectionM.token field.
 */
using Android.App;
using Android.Util;
using Firebase.Messaging;

namespace elraLor
{
    [Service(Exported = false), IntentFilter(new[] { "com.google.firebase.INSTANCE_ID_EVENT" })]
    public class AlronorFirebaseIDDService : FirebaseMessagingService
    {
        const string TAG = "AlronorFirebaseIDDService";

        public override void OnNewToken(string token)
        {
            Log.Debug(TAG, "Refreshed token: " + token);
            SendRegistrationToServer(token);
        }

        void SendRegistrationToServer(string token)
        {
            // Only shared static state is updated here, and a later token overwrites the earlier
            // one.
            ConnectionM.token = token;
        }
    }
}
