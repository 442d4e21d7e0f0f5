/*
 * Turns each incoming Firebase message into a local notification. OnMessageReceived passes the
 * notification body and the data dictionary to SendNotification, which picks the screen that a tap
 * opens. With a signed-in ConnectionM.Session, it copies the body, menu and title onto that
 * session and targets Browser; otherwise it targets MainActivity. The notification uses Browser's
 * channel and a random id, so several can be shown at once.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Media;
using AndroidX.Core.App;
using Firebase.Messaging;
using Android.OS;
using Android.Util;

namespace elraLor
{
    // Firebase hands new tokens to this service too; AlronorFirebaseIDDService keeps them.
    [Service(Exported = false), IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class AlronorFirebaseMessagingService : AlronorFirebaseIDDService
    {
        const string TAG = "AlronorFirebaseMessagingService";
        public override void OnMessageReceived(RemoteMessage message)
        {
            Log.Debug(TAG, "From: " + message.From);
            Log.Debug(TAG, "Notification Message Body: " + message.GetNotification()?.Body);
            // GetNotification returns null for data-only messages, and the body passed on is then
            // null.
            SendNotification(message.GetNotification()?.Body, message.Data);
        }

        // A key that the message lacks leaves its value null.
        void SendNotification(string message, IDictionary<string, string> data)
        {
            var random = new Random();
            Intent intent = null;

            // Push fields go only onto a session that exists and is signed in; the other branch
            // touches no session state.
            if (ConnectionM.Session != null && ConnectionM.Session.IsSignIn)
            {
                ConnectionM.Session.PushMessage = message;
                ConnectionM.Session.PushMeny = data.TryGetValue("Menu", out var menu) ? menu : null;
                ConnectionM.Session.PushTitle = data.TryGetValue("AlronorTitle", out var title) ? title : null;

                // With no notification body, the "ObneTiaessage" data value is used as the text.
                message = string.IsNullOrEmpty(message) && data.TryGetValue("ObneTiaessage", out var text) ? text : message;
                intent = new Intent(this, typeof(Browser));
                // ClearTop closes any activities above an existing Browser instance instead of
                // starting a copy on top of them.
                intent.AddFlags(ActivityFlags.ClearTop);
            }
            else
            {
                intent = new Intent(this, typeof(MainActivity));
                intent.AddFlags(ActivityFlags.ResetTaskIfNeeded);
            }

            // Android 12 (S) and later require a mutability flag, so Immutable is chosen there and
            // older versions get OneShot.
            PendingIntent pendingIntent = PendingIntent.GetActivity(this, 100, intent, Build.VERSION.SdkInt >= BuildVersionCodes.S ? PendingIntentFlags.Immutable : PendingIntentFlags.OneShot);
            var defaultSoundUri = RingtoneManager.GetDefaultUri(RingtoneType.Notification);
            var notifcationBuilder = new NotificationCompat.Builder(this, Browser.CHANNEL_ID)
                .SetSmallIcon(Resource.Drawable.notification_icon)
                .SetContentTitle("Alronor")
                .SetContentText(message)
                .SetAutoCancel(true)
                .SetContentIntent(pendingIntent);

            var notification = notifcationBuilder.Build();

            var notificationManager = GetSystemService(Context.NotificationService) as NotificationManager;
            // random.Next() gives a non-negative id; an equal id would replace the earlier
            // notification.
            notificationManager.Notify(random.Next(), notification);
        }
    }
}
