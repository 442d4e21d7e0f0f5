// Stand-in for Mono.Android's Android.App, Android.Content and Android.OS: the application object,
// activities and their lifecycle, intents, dialogs, notifications and preferences, run by the
// stand-in phone (StandIn.Device) on its UI thread.
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using StandIn;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ApplicationAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public string Theme { get; set; }
        public bool NoHistory { get; set; }
        public bool Exported { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ServiceAttribute : Attribute
    {
        public bool Exported { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; }
        public string DataHost { get; set; }
        public bool AutoVerify { get; set; }
        public string[] DataSchemes { get; set; }
        public string DataPathPrefix { get; set; }
        public string[] Categories { get; set; }
    }

    public enum Result { Canceled = 0, Ok = -1 }

    public class Application : ContextWrapper
    {
        public Application(IntPtr handle, Android.Runtime.JniHandleOwnership ownership) { }
        public static Context Context => Device.Current.Application;
        public virtual void OnCreate() { }
    }

    public class Service : ContextWrapper { }

    public class ActionBar : Java.Lang.Object
    {
        public void Hide() { }
    }

    public class Activity : ContextWrapper
    {
        internal readonly List<AlertDialog> Dialogs = new();
        public Intent Intent { get; internal set; }
        public Window Window { get; } = new Window();
        /// <summary>
        /// Always null in this stub, whereas Android gives the activity's action bar when its theme
        /// has one.
        /// </summary>
        public ActionBar ActionBar => null;

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnRestart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }
        public virtual bool OnKeyDown(Keycode keyCode, KeyEvent e) => false;
        public virtual void OnBackPressed() => Finish();

        // Each step runs once for each state change, as the system calls them.
        bool _started, _resumed, _stopped;
        /// <summary>
        /// The saved-state bundle is always null here; Android passes the saved state when it
        /// recreates an activity.
        /// </summary>
        internal void Create() => OnCreate(null);
        internal void Start()
        {
            if (_started) return;
            _started = true;
            if (_stopped) OnRestart();
            OnStart();
        }
        internal void Resume()
        {
            if (!_resumed) OnResume();
            _resumed = true;
        }
        internal void Pause()
        {
            if (_resumed) OnPause();
            _resumed = false;
        }
        internal void Stop()
        {
            if (_started) OnStop();
            _started = false;
            _stopped = true;
        }
        internal void Destroy() => OnDestroy();
        internal void ActivityResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);

        public void SetContentView(int layoutResID) => Window.Content.SetContent(Device.Current.Resources.Inflate(layoutResID, this));
        public View FindViewById(int id) => Window.DecorView.Find(id);
        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);
        public void RunOnUiThread(Action action) => Device.Current.Ui.Run(action);
        public void Finish() => Device.Current.Finish(this);
        public void StartActivityForResult(Intent intent, int requestCode) => Device.Current.StartActivity(intent, this, requestCode);
    }

    public class AlertDialog : Java.Lang.Object
    {
        internal string Title, Message, Icon;
        internal bool Cancelable;
        internal readonly List<(string Text, EventHandler<DialogClickEventArgs> Handler)> Buttons = new();

        public class Builder : Java.Lang.Object
        {
            readonly Context _context;
            readonly AlertDialog _dialog = new AlertDialog();
            public Builder(Context context) { _context = context; }
            public Builder(Context context, int themeResId) : this(context) { }
            static string Text(int resId) => Device.Current.Resources.GetString(resId);
            public Builder SetIcon(int resId) { _dialog.Icon = Device.Current.Resources.Name(resId); return this; }
            public Builder SetTitle(string title) { _dialog.Title = title; return this; }
            public Builder SetTitle(int resId) => SetTitle(Text(resId));
            public Builder SetMessage(string message) { _dialog.Message = message; return this; }
            public Builder SetMessage(int resId) => SetMessage(Text(resId));
            public Builder SetCancelable(bool cancelable) { _dialog.Cancelable = cancelable; return this; }
            /// <summary>
            /// Buttons are appended in call order, so a repeat call adds another one; Android keeps
            /// one positive and one negative slot and a later call replaces it.
            /// </summary>
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { _dialog.Buttons.Add((text, handler)); return this; }
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { _dialog.Buttons.Add((text, handler)); return this; }
            public Builder SetNegativeButton(int resId, EventHandler<DialogClickEventArgs> handler) => SetNegativeButton(Text(resId), handler);
            public AlertDialog Show()
            {
                ((Activity)_context).Dialogs.Add(_dialog);
                return _dialog;
            }
        }
    }

    public class Notification : Java.Lang.Object
    {
        internal string ChannelId, Title, Text;
        internal bool AutoCancel;
        internal PendingIntent ContentIntent;
    }

    public enum NotificationImportance { Default = 3 }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance) { Id = id; }
        public string Id { get; }
        public string Description { get; set; }
    }

    public class NotificationManager : Java.Lang.Object
    {
        public void CreateNotificationChannel(NotificationChannel channel)
        {
            Device.Current.Channels.Add(channel.Id);
            Device.Current.Save("channels", Device.Current.Channels);
        }

        // As on Android 8 and later, a notification shows only on a channel that the app created.
        public void Notify(int id, Notification notification)
        {
            if (Device.Current.Channels.Contains(notification.ChannelId)) Device.Current.Notifications[id] = notification;
        }
    }

    [Flags]
    public enum PendingIntentFlags { OneShot = 0x40000000, Immutable = 0x4000000 }

    public class PendingIntent : Java.Lang.Object
    {
        internal Intent Intent;
        /// <summary>
        /// The request code and flags are ignored, and each call gives a new object; Android may
        /// reuse a matching pending intent and applies the flags.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent { Intent = intent };
    }
}

namespace Android.Content
{
    public enum FileCreationMode { Private = 0 }

    [Flags]
    public enum ActivityFlags { ClearTop = 0x4000000, ResetTaskIfNeeded = 0x200000 }

    public class Context : Java.Lang.Object
    {
        public const string NotificationService = "notification";
        public ContentResolver ContentResolver => Device.Current.Resolver;
        public PackageManager PackageManager => Device.Current.Packages;
        public string PackageName => Device.Current.Packages.Package;
        public string GetString(int resId) => Device.Current.Resources.GetString(resId);
        public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => Device.Current.Prefs(name);
        /// <summary>
        /// A null type makes Path.Combine throw here, while Android returns the root of the app's
        /// external files directory.
        /// </summary>
        public Java.IO.File GetExternalFilesDir(string type) => new Java.IO.File(System.IO.Path.Combine(Device.Current.Storage, "files", type));
        /// <summary>
        /// Any service name other than notification gives null here, while Android returns the
        /// matching system service.
        /// </summary>
        public Java.Lang.Object GetSystemService(string name) => name == NotificationService ? Device.Current.NotificationManager : null;
        public virtual void StartActivity(Intent intent) => Device.Current.StartActivity(intent, this as Android.App.Activity);
    }

    public class ContextWrapper : Context { }

    public interface ISharedPreferences
    {
        string GetString(string key, string defValue);
    }

    public class ActivityNotFoundException : Java.Lang.RuntimeException
    {
        public ActivityNotFoundException(string message) : base(message) { }
    }

    public class ComponentName : Java.Lang.Object { }

    public class DialogClickEventArgs : EventArgs { }

    public class Intent : Java.Lang.Object, IParcelable
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionSendto = "android.intent.action.SENDTO";
        public const string ActionGetContent = "android.intent.action.GET_CONTENT";
        public const string ActionOpenDocument = "android.intent.action.OPEN_DOCUMENT";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
        public const string CategoryOpenable = "android.intent.category.OPENABLE";
        public const string ExtraInitialIntents = "android.intent.extra.INITIAL_INTENTS";
        public const string ExtraIntent = "android.intent.extra.INTENT";
        public const string ExtraTitle = "android.intent.extra.TITLE";

        public Intent() { }
        public Intent(string action) { Action = action; }
        public Intent(string action, Android.Net.Uri data) : this(action) { Data = data; }
        public Intent(Context context, Type type) { Component = type; }

        public Type Component { get; }
        public string Action { get; }
        public Android.Net.Uri Data { get; set; }
        public string Type { get; private set; }
        public ActivityFlags Flags { get; private set; }
        public Bundle Extras { get; private set; }
        internal readonly Dictionary<string, object> Values = new();

        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
        public Intent AddCategory(string category) => this;
        public Intent SetType(string type) { Type = type; return this; }
        public Intent PutExtra(string name, string value) => Put(name, value);
        public Intent PutExtra(string name, IParcelable value) => Put(name, value);
        public Intent PutExtra(string name, IParcelable[] value) => Put(name, value);
        Intent Put(string name, object value)
        {
            Values[name] = value;
            (Extras ??= new Bundle()).PutString(name, value as string);
            return this;
        }
        /// <summary>
        /// Always null here, as if no app could handle the intent; Android returns the matching
        /// component when one exists.
        /// </summary>
        public ComponentName ResolveActivity(PackageManager pm) => null;
        public static Intent CreateChooser(Intent target, string title) => new Intent(ActionChooser).Put(ExtraIntent, target).Put(ExtraTitle, title);
        /// <summary>
        /// Not Android's Intent { act=... } format: a chooser prints its title and target, and
        /// other intents print their action, data and type.
        /// </summary>
        public override string ToString() => Action == ActionChooser ? $"{Values[ExtraTitle]} {Values[ExtraIntent]}" : $"{Action} {Data} {Type}".Trim();
    }

    public class ContentValues : Java.Lang.Object
    {
        internal readonly Dictionary<string, object> Values = new();
        public void Put(string key, string value) => Values[key] = value;
        /// <summary>
        /// An int is stored as a long here, while Android keeps it as an Integer.
        /// </summary>
        public void Put(string key, int value) => Values[key] = (long)value;
        public void Put(string key, long value) => Values[key] = value;
    }

    public static class ContentUris
    {
        public static Android.Net.Uri WithAppendedId(Android.Net.Uri contentUri, long id) => Android.Net.Uri.Parse(contentUri + "/" + id);
        public static Android.Net.Uri.Builder AppendId(Android.Net.Uri.Builder builder, long id) => builder.AppendEncodedPath(id.ToString());
    }
}

namespace Android.Content.Res
{
    public class ColorStateList : Java.Lang.Object
    {
        public static ColorStateList ValueOf(Android.Graphics.Color color) => new ColorStateList();
    }
}

namespace Android.Content.PM
{
    public enum Permission { Granted = 0, Denied = -1 }

    [Flags]
    public enum ConfigChanges { Orientation = 0x80, ScreenSize = 0x400 }

    public enum ScreenOrientation { Portrait = 1 }

    public class PackageInfo : Java.Lang.Object
    {
        public int VersionCode { get; internal set; }
    }

    // The app's package and versionCode, read from src/AndroidManifest.xml.
    public class PackageManager : Java.Lang.Object
    {
        internal string Package;
        internal int VersionCode;

        public class NameNotFoundException : Java.Lang.Exception
        {
            public NameNotFoundException(string name) : base(name) { }
        }

        public PackageInfo GetPackageInfo(string packageName, int flags)
        {
            if (packageName != Package) throw new NameNotFoundException(packageName);
            return new PackageInfo { VersionCode = VersionCode };
        }
    }
}

namespace Android.OS
{
    public interface IParcelable { }

    public class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, string> _values = new();
        public ICollection<string> KeySet() => _values.Keys;
        public string GetString(string key) => _values.GetValueOrDefault(key);
        public void PutString(string key, string value) => _values[key] = value;
    }

    public enum BuildVersionCodes { Kitkat = 19, M = 23, O = 26, Q = 29, S = 31, Tiramisu = 33, UpsideDownCake = 34 }

    public static class Build
    {
        /// <summary>
        /// The model and SDK level are fixed here, whatever device runs the app; Android reports
        /// the real device's values.
        /// </summary>
        public static string Model => "Pixel 8";
        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => BuildVersionCodes.UpsideDownCake;
        }
    }

    public static class Environment
    {
        public const string DirectoryDcim = "DCIM";
        public static Java.IO.File GetExternalStoragePublicDirectory(string type) => new Java.IO.File(System.IO.Path.Combine(Device.Current.Storage, "sdcard", type));
    }

    public static class Process
    {
        public static int MyPid() => System.Environment.ProcessId;
        /// <summary>
        /// The pid is ignored; Android kills the process with that id.
        /// </summary>
        public static void KillProcess(int pid) => Device.Current.Crash(null);
    }
}
