// Stand-ins for the Android-only libraries that src/ calls: AndroidX.Core (App, Content, View,
// SplashScreen), Firebase Messaging, Crashlytics and Dynamic Links, and Google Play services
// (Tasks, awaiting a Task, Common). Each does its part on the stand-in phone (StandIn.Device).
using System.Runtime.CompilerServices;
using Android.App;
using Android.Content;
using StandIn;

namespace AndroidX.Core.App
{
    public static class ActivityCompat
    {
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode) => Device.Current.RequestPermissions(activity, permissions, requestCode);
    }

    public static class NotificationCompat
    {
        public class Builder : Java.Lang.Object
        {
            readonly Notification _notification = new();
            public Builder(Context context, string channelId) { _notification.ChannelId = channelId; }
            /// <summary>
            /// The icon is dropped here, whereas NotificationCompat.Builder keeps it on the
            /// notification it builds.
            /// </summary>
            public Builder SetSmallIcon(int icon) => this;
            public Builder SetContentTitle(string title) { _notification.Title = title; return this; }
            public Builder SetContentText(string text) { _notification.Text = text; return this; }
            public Builder SetAutoCancel(bool autoCancel) { _notification.AutoCancel = autoCancel; return this; }
            public Builder SetContentIntent(PendingIntent intent) { _notification.ContentIntent = intent; return this; }
            public Notification Build() => _notification;
        }
    }
}

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        public static int CheckSelfPermission(Context context, string permission) =>
            (int)(Device.Current.Granted.Contains(permission) ? Android.Content.PM.Permission.Granted : Android.Content.PM.Permission.Denied);
    }

    public class FileProvider : Java.Lang.Object
    {
        // Only the authority that the manifest's provider declares hands out content uris.
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file)
        {
            if (authority != Device.Current.FileProviderAuthority) throw new ArgumentException("Couldn't find meta-data for provider with authority " + authority);
            return Android.Net.Uri.Parse("content://" + authority + file.AbsolutePath);
        }
    }
}

namespace AndroidX.Core.View
{
    public class WindowInsetsControllerCompat : Java.Lang.Object
    {
        public WindowInsetsControllerCompat(Android.Views.Window window, Android.Views.View view) { }
        public bool AppearanceLightStatusBars { get; set; }
    }
}

namespace AndroidX.Core.SplashScreen
{
    public class SplashScreen : Java.Lang.Object
    {
        /// <summary>
        /// Returns a new object without touching the activity, whereas the AndroidX call installs
        /// the splash screen on it.
        /// </summary>
        public static SplashScreen InstallSplashScreen(Activity activity) => new SplashScreen();
    }
}

namespace Android.Gms.Tasks
{
    public interface IOnSuccessListener
    {
        void OnSuccess(Java.Lang.Object result);
    }

    public interface IOnFailureListener
    {
        void OnFailure(Java.Lang.Exception e);
    }

    // A task that the stand-ins complete successfully before handing it out.
    public class Task : Java.Lang.Object
    {
        internal Java.Lang.Object Result;
        public Task AddOnSuccessListener(Activity activity, IOnSuccessListener listener)
        {
            // The listener runs at once on the calling thread, even when Result is null, whereas
            // Play services delivers success on the main thread once the task completes.
            listener.OnSuccess(Result);
            return this;
        }
        public Task AddOnFailureListener(Activity activity, IOnFailureListener listener) => this;
    }
}

namespace Android.Gms.Extensions
{
    public static class TasksExtensions
    {
        public static TaskAwaiter<Java.Lang.Object> GetAwaiter(this Android.Gms.Tasks.Task task) =>
            System.Threading.Tasks.Task.FromResult(task.Result).GetAwaiter();
    }
}

namespace Android.Gms.Common
{
    public static class ConnectionResult
    {
        public const int Success = 0;
    }

    public class GoogleApiAvailability : Java.Lang.Object
    {
        public static GoogleApiAvailability Instance { get; } = new();
        /// <summary>
        /// Always reports success here; the real call checks the Google Play services installed on
        /// the phone and can return an error code.
        /// </summary>
        public int IsGooglePlayServicesAvailable(Context context) => ConnectionResult.Success;
    }
}

namespace Firebase.Messaging
{
    public class FirebaseMessaging : Java.Lang.Object
    {
        public static FirebaseMessaging Instance { get; } = new();
        public Android.Gms.Tasks.Task GetToken() => new Android.Gms.Tasks.Task { Result = new JavaValue(Device.Current.PushToken) };
    }

    public class FirebaseMessagingService : Service
    {
        public virtual void OnMessageReceived(RemoteMessage message) { }
        public virtual void OnNewToken(string token) { }
    }

    public class RemoteMessage : Java.Lang.Object
    {
        readonly Notification _notification;
        public RemoteMessage(string body, IDictionary<string, string> data)
        {
            _notification = body == null ? null : new Notification { Body = body };
            Data = data;
        }
        /// <summary>
        /// A fixed topic here, whereas Firebase reports the actual sender or topic of each message.
        /// </summary>
        public string From => "/topics/alronor";
        public IDictionary<string, string> Data { get; }
        public Notification GetNotification() => _notification;

        public class Notification : Java.Lang.Object
        {
            public string Body { get; init; }
        }
    }
}

namespace Firebase.Crashlytics
{
    public class FirebaseCrashlytics : Java.Lang.Object
    {
        public static FirebaseCrashlytics Instance { get; } = new();
        public void Log(string message) => Device.Current.Log.Add("Crashlytics: " + message);
        public void RecordException(Java.Lang.Throwable throwable) => Device.Current.Log.Add("Crashlytics non-fatal: " + throwable.Message);
    }
}

namespace Firebase.DynamicLinks
{
    public class PendingDynamicLinkData : Java.Lang.Object
    {
        public Android.OS.Bundle UtmParameters { get; } = new();
        public Android.Net.Uri Link { get; internal set; }
    }

    // A long dynamic link carries its target in `link` and its campaign in the utm_ parameters;
    // any other link resolves to no data.
    public class FirebaseDynamicLinks : Java.Lang.Object
    {
        public static FirebaseDynamicLinks Instance { get; } = new();
        public Android.Gms.Tasks.Task GetDynamicLink(Android.Net.Uri uri)
        {
            var query = uri.Query();
            if (!query.Keys.Any(k => k == "link" || k.StartsWith("utm_")))
                return new Android.Gms.Tasks.Task();
            var data = new PendingDynamicLinkData { Link = Android.Net.Uri.Parse(query.GetValueOrDefault("link")) };
            foreach (var utm in query.Where(q => q.Key.StartsWith("utm_"))) data.UtmParameters.PutString(utm.Key, utm.Value);
            return new Android.Gms.Tasks.Task { Result = data };
        }
    }
}
