// Stand-in for Mono.Android's Java bindings (Java.Lang, Java.IO, Java.Util, Java.Interop) and
// Android.Runtime: the members that src/ calls, on plain .NET.
namespace Java.Lang
{
    public class Object : IDisposable
    {
        /// <summary>
        /// Does nothing here; in Mono.Android, Dispose releases the object's reference to its Java
        /// peer.
        /// </summary>
        public void Dispose() { }
    }

    public class Throwable : System.Exception
    {
        public Throwable(string message, System.Exception inner = null) : base(message, inner) { }
        public static Throwable FromException(System.Exception e) => e as Throwable ?? new Throwable(e.GetType().FullName + ": " + e.Message, e);
    }

    public class Exception : Throwable
    {
        public Exception(string message) : base(message) { }
    }

    public class RuntimeException : Exception
    {
        public RuntimeException(string message) : base(message) { }
    }

    public class IllegalArgumentException : RuntimeException
    {
        public IllegalArgumentException(string message) : base(message) { }
    }

    public class SecurityException : RuntimeException
    {
        public SecurityException(string message) : base(message) { }
    }

    public interface IRunnable
    {
        void Run();
    }

    public class Runnable : Object, IRunnable
    {
        readonly Action _action;
        public Runnable(Action action) { _action = action; }
        public void Run() => _action();
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path) { AbsolutePath = System.IO.Path.GetFullPath(path); }
        public File(File parent, string child) : this(System.IO.Path.Combine(parent.AbsolutePath, child)) { }
        public string AbsolutePath { get; }
        public bool Exists() => System.IO.File.Exists(AbsolutePath) || Directory.Exists(AbsolutePath);
        /// <summary>
        /// Returns true when the directory already exists, because DirectoryInfo.Exists is read
        /// after CreateDirectory. Java's File.mkdirs returns false in that case and true only when
        /// it created the directory.
        /// </summary>
        public bool Mkdirs() => Directory.CreateDirectory(AbsolutePath).Exists;
    }
}

namespace Java.Util
{
    public enum CalendarField { Year = 1, Month = 2, DayOfMonth = 5, HourOfDay = 11, Minute = 12 }

    public class TimeZone : Java.Lang.Object
    {
        public static TimeZone Default => new TimeZone { ID = TimeZoneInfo.Local.Id };
        public string ID { get; private set; }
    }

    // Like Java's lenient calendar: the fields that are set are combined when the time is read,
    // and the seconds come from the moment the instance was made.
    public class Calendar : Java.Lang.Object
    {
        readonly Dictionary<CalendarField, int> _fields = new();
        readonly DateTime _now = DateTime.Now;

        /// <summary>
        /// The zone argument is ignored, so the fields are combined in the machine's local time,
        /// unlike java.util.Calendar.getInstance, which works in the given zone.
        /// </summary>
        public static Calendar GetInstance(TimeZone zone) => new Calendar();
        public void Set(CalendarField field, int value) => _fields[field] = value;
        int Get(CalendarField field, int now) => _fields.TryGetValue(field, out var v) ? v : now;

        public long TimeInMillis
        {
            get
            {
                var t = new DateTime(Get(CalendarField.Year, _now.Year), 1, 1, 0, 0, 0, DateTimeKind.Local)
                    .AddMonths(Get(CalendarField.Month, _now.Month - 1))
                    .AddDays(Get(CalendarField.DayOfMonth, _now.Day) - 1)
                    .AddHours(Get(CalendarField.HourOfDay, _now.Hour))
                    .AddMinutes(Get(CalendarField.Minute, _now.Minute))
                    .AddSeconds(_now.Second).AddMilliseconds(_now.Millisecond);
                return new DateTimeOffset(t).ToUnixTimeMilliseconds();
            }
        }
    }
}

namespace Java.Interop
{
    [AttributeUsage(AttributeTargets.Method)]
    public class ExportAttribute : Attribute
    {
        public ExportAttribute(string name) { Name = name; }
        public string Name { get; }
    }
}

namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer = 0 }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public class GeneratedEnumAttribute : Attribute { }

    public static class JavaObjectExtensions
    {
        public static T JavaCast<T>(this Java.Lang.Object instance) where T : class => (T)(object)instance;
    }
}
