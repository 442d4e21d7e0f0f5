// Stand-in for .NET MAUI's Android layer (MauiApplication, Platform.CurrentActivity) and the
// Essentials implementations that plain net10.0 lacks (Preferences, Connectivity, Browser,
// SemanticScreenReader, a dispatcher), installed through Essentials' internal setters as the
// Android build would supply them.
using System.Globalization;
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Accessibility;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Hosting;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;
using StandIn;

namespace Microsoft.Maui
{
    public abstract class MauiApplication : Android.App.Application
    {
        protected MauiApplication(IntPtr handle, Android.Runtime.JniHandleOwnership ownership) : base(handle, ownership) { Current = this; }
        public static MauiApplication Current { get; private set; }
        public IServiceProvider Services { get; private set; }
        public IApplication Application { get; private set; }
        protected abstract MauiApp CreateMauiApp();

        public override void OnCreate()
        {
            Services = CreateMauiApp().Services;
            Application = Services.GetRequiredService<IApplication>();
            base.OnCreate();
        }
    }
}

namespace Microsoft.Maui.ApplicationModel
{
    public static class PlatformExtensions
    {
        extension(Platform)
        {
            public static Android.App.Activity CurrentActivity => Device.Current.Top;
        }
    }
}

namespace StandIn
{
    static class Essentials
    {
        public static void Install()
        {
            Set(typeof(Preferences), "SetDefault", new PhonePreferences());
            Set(typeof(Connectivity), "SetCurrent", new PhoneConnectivity());
            Set(typeof(Browser), "SetDefault", new PhoneBrowser());
            Set(typeof(SemanticScreenReader), "SetDefault", new PhoneScreenReader());
            DispatcherProvider.SetCurrent(new PhoneDispatcher());
        }

        static void Set(Type type, string method, object implementation) =>
            type.GetMethod(method, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).Invoke(null, [implementation]);
    }

    class PhonePreferences : IPreferences
    {
        static SharedPreferences Store(string sharedName) => Device.Current.Prefs(sharedName ?? "preferences");
        public bool ContainsKey(string key, string sharedName = null) => Store(sharedName).Values.ContainsKey(key);
        public void Remove(string key, string sharedName = null) => Store(sharedName).Edit(v => v.Remove(key));
        public void Clear(string sharedName = null) => Store(sharedName).Edit(v => v.Clear());
        public void Set<T>(string key, T value, string sharedName = null) =>
            Store(sharedName).Edit(v => { if (value == null) v.Remove(key); else v[key] = Convert.ToString(value, CultureInfo.InvariantCulture); });
        public T Get<T>(string key, T defaultValue, string sharedName = null) =>
            Store(sharedName).Values.TryGetValue(key, out var s) ? (T)Convert.ChangeType(s, typeof(T), CultureInfo.InvariantCulture) : defaultValue;
    }

    class PhoneConnectivity : IConnectivity
    {
        public IEnumerable<ConnectionProfile> ConnectionProfiles => Device.Current.Online ? [ConnectionProfile.WiFi] : [];
        public NetworkAccess NetworkAccess => Device.Current.Online ? NetworkAccess.Internet : NetworkAccess.None;
        /// <summary>
        /// Handlers are discarded, so the event never fires, even when Device.Current.Online
        /// changes; MAUI's Android Connectivity raises it when the network changes.
        /// </summary>
        public event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged { add { } remove { } }
    }

    class PhoneBrowser : IBrowser
    {
        public Task<bool> OpenAsync(Uri uri, BrowserLaunchOptions options)
        {
            Device.Current.Opened.Add("browser " + uri);
            return Task.FromResult(true);
        }
    }

    class PhoneScreenReader : ISemanticScreenReader
    {
        public void Announce(string text) => Device.Current.Log.Add("TalkBack: " + text);
    }

    class PhoneDispatcher : IDispatcherProvider, IDispatcher
    {
        public IDispatcher GetForCurrentThread() => this;
        public bool IsDispatchRequired => false;
        /// <summary>
        /// Runs the action inline on the calling thread and reports that no dispatch is required,
        /// whereas MAUI's dispatcher queues work onto the UI thread.
        /// </summary>
        public bool Dispatch(Action action)
        {
            action();
            return true;
        }
        /// <summary>
        /// Throws here, while MAUI schedules the action after the delay or returns a working timer.
        /// </summary>
        public bool DispatchDelayed(TimeSpan delay, Action action) => throw new NotSupportedException();
        public IDispatcherTimer CreateTimer() => throw new NotSupportedException();
    }
}
