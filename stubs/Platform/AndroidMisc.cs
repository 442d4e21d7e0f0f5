// Stand-in for Mono.Android's Android.Net, Android.Util, Android.Provider (settings, the calendar
// provider, MediaStore), Android.Database, Android.Graphics, Android.Media, Android.Manifest and
// the framework's Android.Resource numbers.
using Android.Content;
using Android.Database;
using StandIn;

namespace Android.Net
{
    public class Uri : Java.Lang.Object, Android.OS.IParcelable
    {
        readonly string _text;
        readonly System.Uri _uri;
        Uri(string text)
        {
            _text = text;
            // Only absolute addresses parse, so a relative one leaves scheme, host and path null,
            // unlike Android.
            System.Uri.TryCreate(text, UriKind.Absolute, out _uri);
        }

        /// <summary>
        /// A null string gives null here, while Android's Uri.parse throws NullPointerException.
        /// </summary>
        public static Uri Parse(string uriString) => uriString == null ? null : new Uri(uriString);
        public string Scheme => _uri?.Scheme;
        public string Host => _uri?.Host;
        public int Port => _uri == null || _uri.IsDefaultPort ? -1 : _uri.Port;
        /// <summary>
        /// AbsolutePath stays percent-encoded, while Android's getPath decodes it.
        /// </summary>
        public string Path => _uri?.AbsolutePath;
        public string LastPathSegment => Path?.Split('/', StringSplitOptions.RemoveEmptyEntries).LastOrDefault();
        public string GetQueryParameter(string key) => Query().GetValueOrDefault(key);
        public override string ToString() => _text;
        public Builder BuildUpon() => new Builder(_text);

        internal Dictionary<string, string> Query()
        {
            var query = new Dictionary<string, string>();
            foreach (var pair in (_uri?.Query.TrimStart('?') ?? "").Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                var kv = pair.Split('=', 2);
                query.TryAdd(System.Uri.UnescapeDataString(kv[0]), kv.Length > 1 ? System.Uri.UnescapeDataString(kv[1].Replace('+', ' ')) : "");
            }
            return query;
        }

        public class Builder : Java.Lang.Object
        {
            string _text;
            public Builder(string text) { _text = text; }
            /// <summary>
            /// The segment goes at the end of the whole text, after any query, while Android
            /// appends it to the path.
            /// </summary>
            public Builder AppendEncodedPath(string segment) { _text = _text.TrimEnd('/') + "/" + segment; return this; }
            public Uri Build() => Parse(_text);
        }
    }
}

namespace Android.Util
{
    public interface IAttributeSet { }

    public static class Log
    {
        public static int Debug(string tag, string msg) => Write("D", tag, msg);
        public static int Debug(string tag, string format, params object[] args) => Write("D", tag, string.Format(format, args));
        /// <summary>
        /// A null throwable throws here, and only its message is logged; Android logs the stack
        /// trace and accepts null.
        /// </summary>
        public static int Error(string tag, string msg, Java.Lang.Throwable tr) => Write("E", tag, msg + ": " + tr.Message);
        static int Write(string level, string tag, string msg)
        {
            Device.Current.Log.Add($"{level}/{tag}: {msg}");
            // Android returns the number of bytes written; this always returns 0.
            return 0;
        }
    }
}

namespace Android.Database
{
    public interface ICursor
    {
        int Count { get; }
        void Close();
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public static class Secure
        {
            public const string AndroidId = "android_id";
            public static string GetString(ContentResolver resolver, string name) => name == AndroidId ? Device.Current.AndroidId : null;
        }
    }

    public static class MediaStore
    {
        public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE";
        public const string ExtraOutput = "output";
    }

    public static class CalendarContract
    {
        public static class Events
        {
            public static Android.Net.Uri ContentUri => Android.Net.Uri.Parse("content://com.android.calendar/events");
            public static class InterfaceConsts
            {
                public const string CalendarId = "calendar_id";
                public const string Title = "title";
                public const string Description = "description";
                public const string Dtstart = "dtstart";
                public const string Dtend = "dtend";
                public const string EventTimezone = "eventTimezone";
            }
        }

        public static class Instances
        {
            public const string EventId = "event_id";
            public static Android.Net.Uri ContentUri => Android.Net.Uri.Parse("content://com.android.calendar/instances/when");
            public static class InterfaceConsts
            {
                public const string Title = "title";
                public const string EventId = "event_id";
            }
        }
    }
}

namespace Android.Content
{
    // The calendar provider: events kept by the phone, read and written with the calendar
    // permissions as Android checks them.
    public class ContentResolver : Java.Lang.Object
    {
        const string Events = "content://com.android.calendar/events";
        static List<Dictionary<string, object>> Calendar => Device.Current.Calendar;

        static void Check(string permission)
        {
            if (!Device.Current.Granted.Contains(permission))
                throw new Java.Lang.SecurityException("Permission Denial: requires " + permission);
        }

        static Dictionary<string, object> Event(Android.Net.Uri uri) =>
            uri.ToString().StartsWith(Events + "/") ? Calendar.FirstOrDefault(e => e["_id"].ToString() == uri.LastPathSegment) : null;

        public Android.Net.Uri Insert(Android.Net.Uri uri, ContentValues values)
        {
            Check(Android.Manifest.Permission.WriteCalendar);
            var id = Calendar.Select(e => Convert.ToInt64(e["_id"])).DefaultIfEmpty(0).Max() + 1;
            Calendar.Add(new Dictionary<string, object>(values.Values) { ["_id"] = id });
            Device.Current.SaveCalendar();
            return ContentUris.WithAppendedId(uri, id);
        }

        public int Update(Android.Net.Uri uri, ContentValues values, string where, string[] selectionArgs)
        {
            Check(Android.Manifest.Permission.WriteCalendar);
            var e = Event(uri);
            if (e == null) return 0;
            foreach (var v in values.Values) e[v.Key] = v.Value;
            Device.Current.SaveCalendar();
            return 1;
        }

        public int Delete(Android.Net.Uri uri, string where, string[] selectionArgs)
        {
            Check(Android.Manifest.Permission.WriteCalendar);
            var rows = Calendar.RemoveAll(e => e == Event(uri));
            Device.Current.SaveCalendar();
            return rows;
        }

        // Instances between the begin and end times appended to the uri, of the event whose id is
        // the selection's argument.
        public ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
        {
            Check(Android.Manifest.Permission.ReadCalendar);
            if (selectionArgs?.Contains(null) == true) throw new Java.Lang.IllegalArgumentException("the bind value at index " + (Array.IndexOf(selectionArgs, null) + 1) + " is null");
            var range = uri.Path.Split('/').TakeLast(2).Select(long.Parse).ToArray();
            // The projection, selection text and sort order are ignored, and the cursor carries
            // only a count, with no rows.
            return new Cursor(Calendar.Count(e => e["_id"].ToString() == selectionArgs?[0]
                && Convert.ToInt64(e["dtstart"]) < range[1] && Convert.ToInt64(e["dtend"]) > range[0]));
        }

        record Cursor(int Count) : ICursor
        {
            public void Close() { }
        }
    }
}

namespace Android.Graphics
{
    public struct Color
    {
        public int Argb;
        public static Color White => new Color { Argb = -1 };
        /// <summary>
        /// The alpha is always forced to opaque, so an eight-digit #AARRGGBB loses its alpha, and
        /// color names throw; Android honors both.
        /// </summary>
        public static Color ParseColor(string colorString) => new Color { Argb = Convert.ToInt32(colorString.TrimStart('#'), 16) | unchecked((int)0xff000000) };
    }
}

namespace Android.Media
{
    public enum RingtoneType { Notification = 2 }

    public static class RingtoneManager
    {
        public static Android.Net.Uri GetDefaultUri(RingtoneType type) => Android.Net.Uri.Parse("content://settings/system/notification_sound");
    }
}

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string Camera = "android.permission.CAMERA";
            public const string PostNotifications = "android.permission.POST_NOTIFICATIONS";
            public const string ReadCalendar = "android.permission.READ_CALENDAR";
            public const string WriteCalendar = "android.permission.WRITE_CALENDAR";
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
            public const string ReadMediaImages = "android.permission.READ_MEDIA_IMAGES";
            public const string ReadMediaVideo = "android.permission.READ_MEDIA_VIDEO";
        }
    }

    public static class Resource
    {
        public static class Attribute
        {
            public const int ProgressBarStyleLarge = 16842874;
        }
        public static class Id
        {
            public const int Content = 16908290;
        }
        public static class Layout
        {
            public const int SimpleSpinnerItem = 17367048;
            public const int SimpleSpinnerDropDownItem = 17367049;
        }
        public static class Style
        {
            public const int ThemeOverlayMaterialDialogAlert = 16974551;
        }
    }
}
