// The stand-in phone: the part of Android that runs an app. It starts the app's process (the
// [Application] class, then the launcher activity), runs activities and their lifecycle on one UI
// thread, inflates layouts from the app's resources, keeps preferences, permissions, the calendar,
// notifications and accounts in its storage folder, asks the person at the prompts, and does for
// each typed command what a person does on the phone.
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Views;
using Android.Webkit;
using Android.Widget;

namespace StandIn
{
    public sealed class Device
    {
        const string MessagingEvent = "com.google.firebase.MESSAGING_EVENT";
        public static Device Current { get; private set; }
        public string Storage { get; }
        public Looper Ui { get; } = new();
        public Resources Resources { get; }
        public PackageManager Packages { get; } = new();
        public ContentResolver Resolver { get; } = new();
        public NotificationManager NotificationManager { get; } = new();
        public CookieManager Cookies { get; } = new();
        public Application Application { get; private set; }
        public List<Activity> Stack { get; } = new();
        public Activity Top => Stack.LastOrDefault();
        public List<string> Opened { get; } = new();
        public List<string> Log { get; } = new();
        public HashSet<string> Channels { get; }
        public Dictionary<int, Notification> Notifications { get; } = new();
        public HashSet<string> Granted { get; }
        public List<Dictionary<string, object>> Calendar { get; }
        public Dictionary<string, List<string>> Accounts { get; }
        public string AndroidId { get; }
        public string PushToken { get; }
        public string FileProviderAuthority { get; }
        public bool Online { get; set; } = true;
        public string Stopped { get; private set; }
        readonly Assembly _app;
        static Dictionary<FieldInfo, object> s_initialStatics;
        readonly Dictionary<string, SharedPreferences> _prefs = new();
        readonly List<Prompt> _prompts = new();
        record Prompt(string Kind, string Text, Action<string> Answer);

        static Device()
        {
            // The phone's network: while it is offline every request of the app fails to connect.
            HttpClient.DefaultProxy = WebRequest.DefaultWebProxy = new Network();
        }

        Device(string storage, Assembly app)
        {
            Storage = Directory.CreateDirectory(storage).FullName;
            _app = app;
            Resources = new Resources();
            var manifest = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml")).Root;
            XNamespace android = "http://schemas.android.com/apk/res/android";
            Packages.Package = (string)manifest.Attribute("package");
            Packages.VersionCode = (int)manifest.Attribute(android + "versionCode");
            FileProviderAuthority = (string)manifest.Descendants("provider").Single().Attribute(android + "authorities");
            Granted = Load<HashSet<string>>("permissions");
            Channels = Load<HashSet<string>>("channels");
            Accounts = Load<Dictionary<string, List<string>>>("accounts");
            Calendar = Load<List<Dictionary<string, JsonElement>>>("calendar")
                .Select(e => e.ToDictionary(v => v.Key, v => v.Value.ValueKind == JsonValueKind.Number ? (object)v.Value.GetInt64() : v.Value.GetString())).ToList();
            var ids = Load<Dictionary<string, string>>("device");
            AndroidId = ids.TryGetValue("android_id", out var id) ? id : ids["android_id"] = Guid.NewGuid().ToString("N")[..16];
            PushToken = ids.TryGetValue("push_token", out var token) ? token : ids["push_token"] = Guid.NewGuid().ToString("N");
            Save("device", ids);
        }

        // Turns the phone on with its storage folder and starts the app, as the launcher does.
        public static Device Start(string storage, Assembly app, bool online = true)
        {
            Current = new Device(storage, app) { Online = online };
            Current.Launch();
            return Current;
        }

        T Load<T>(string name) where T : new()
        {
            var file = Path.Combine(Storage, name + ".json");
            return File.Exists(file) ? JsonSerializer.Deserialize<T>(File.ReadAllText(file)) : new T();
        }

        internal void Save(string name, object value) => File.WriteAllText(Path.Combine(Storage, name + ".json"), JsonSerializer.Serialize(value));
        internal void SaveCalendar() => Save("calendar", Calendar);
        internal void SaveAccounts() => Save("accounts", Accounts);
        internal SharedPreferences Prefs(string name) => _prefs.TryGetValue(name, out var p) ? p : _prefs[name] = new SharedPreferences(this, "prefs-" + name, Load<Dictionary<string, string>>("prefs-" + name));

        // A new process of the app: its static state starts afresh, Application.OnCreate runs, and
        // Firebase hands a new token to the app's messaging service.
        void StartProcess()
        {
            // A new Android process gives every static field its initializer value again; here
            // each settable static is set back to the value read at the first start, so an object
            // held by such a field keeps whatever changes were made to it, and readonly statics
            // are never reset.
            s_initialStatics ??= _app.GetTypes().Where(t => !t.IsGenericTypeDefinition)
                .SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                .Where(f => !f.IsLiteral && !f.IsInitOnly).ToDictionary(f => f, f => f.GetValue(null));
            foreach (var (field, value) in s_initialStatics) field.SetValue(null, value);
            Stopped = null;
            Essentials.Install();
            var application = _app.GetTypes().Single(t => t.IsDefined(typeof(ApplicationAttribute)));
            Application = (Application)Activator.CreateInstance(application, IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer);
            Application.OnCreate();
            var tokens = Load<List<string>>("delivered-tokens");
            if (!tokens.Contains(PushToken) && Service(MessagingEvent) is Firebase.Messaging.FirebaseMessagingService service)
            {
                service.OnNewToken(PushToken);
                Save("delivered-tokens", new List<string> { PushToken });
            }
        }

        /// <summary>
        /// Each call makes a fresh instance and never calls its OnCreate, whereas Android creates a
        /// running service once, calls onCreate, and hands it each message; state kept in the
        /// service's fields does not carry over between pushes here.
        /// </summary>
        Java.Lang.Object Service(string action) => _app.GetTypes()
            .Where(t => t.IsDefined(typeof(ServiceAttribute)) && t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(action)))
            .Select(t => (Java.Lang.Object)Activator.CreateInstance(t)).FirstOrDefault();

        void EnsureProcess()
        {
            if (Application == null || Stopped != null) StartProcess();
        }

        // The launcher icon: starts the process when needed and the launcher activity.
        public void Launch() => Do(() =>
        {
            EnsureProcess();
            var launcher = _app.GetTypes().Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            StartActivity(new Intent(Application, launcher), null);
        });

        public void Crash(Exception e)
        {
            Stopped = e == null ? "process killed" : e.Message;
            if (e != null) Log.Add("Crashlytics fatal: " + e.GetType().Name + ": " + e.Message);
            Stack.Clear();
            _prompts.Clear();
        }

        public void StartActivity(Intent intent, Activity from, int requestCode = -1)
        {
            var type = intent.Component ?? Handler(intent);
            if (type != null) Ui.Post(() => Open(type, intent));
            else if (intent.Action == Intent.ActionChooser && requestCode >= 0) AskFile(from, requestCode, intent);
            else Opened.Add(intent.ToString());
        }

        Type Handler(Intent intent) => intent.Data == null ? null : _app.GetTypes().FirstOrDefault(t => t.GetCustomAttributes<IntentFilterAttribute>().Any(f =>
            f.Actions.Contains(intent.Action) && f.DataSchemes?.Contains(intent.Data.Scheme) == true && f.DataHost == intent.Data.Host
            && intent.Data.Path.StartsWith(f.DataPathPrefix ?? "")));

        void Open(Type type, Intent intent)
        {
            if (Stopped != null) return;
            var index = intent.Flags.HasFlag(ActivityFlags.ClearTop) ? Stack.FindLastIndex(a => a.GetType() == type) : -1;
            if (index >= 0)
            {
                Top.Pause();
                Top.Stop();
                foreach (var cleared in Stack.Skip(index).Reverse().ToList()) Remove(cleared);
            }
            var below = Top;
            below?.Pause();
            var activity = (Activity)Activator.CreateInstance(type);
            activity.Intent = intent;
            Stack.Add(activity);
            activity.Create();
            activity.Start();
            activity.Resume();
            if (below == null || !Stack.Contains(below)) return;
            below.Stop();
            if (below.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true) Remove(below);
        }

        void Remove(Activity activity)
        {
            if (Stack.Remove(activity)) activity.Destroy();
        }

        public void Finish(Activity activity) => Ui.Post(() =>
        {
            if (activity != Top)
            {
                Remove(activity);
                return;
            }
            activity.Pause();
            Stack.Remove(activity);
            Top?.Start();
            Top?.Resume();
            activity.Stop();
            activity.Destroy();
        });

        internal void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            void Answer() => Ui.Post(() => activity.OnRequestPermissionsResult(requestCode, permissions,
                permissions.Select(p => Granted.Contains(p) ? Permission.Granted : Permission.Denied).ToArray()));
            var missing = permissions.Where(p => !Granted.Contains(p)).ToList();
            if (missing.Count == 0) Answer();
            else _prompts.Add(new Prompt("permission", "Allow the app to use " + string.Join(", ", missing.Select(p => p.Split('.').Last())) + "? (allow / deny)", answer =>
            {
                if (answer == "allow") Granted.UnionWith(missing);
                Save("permissions", Granted);
                Answer();
            }));
        }

        void AskFile(Activity activity, int requestCode, Intent chooser) => _prompts.Add(new Prompt("chooser", "Choose a file: file PATH, camera or cancel", answer =>
        {
            if (answer == "cancel") activity.ActivityResult(requestCode, Result.Canceled, null);
            else if (answer != "camera") activity.ActivityResult(requestCode, Result.Ok, new Intent { Data = Android.Net.Uri.Parse(new Uri(Path.GetFullPath(answer)).ToString()) });
            else
            {
                var camera = ((Android.OS.IParcelable[])chooser.Values[Intent.ExtraInitialIntents]).Cast<Intent>().Single();
                File.WriteAllBytes(PathOf((Android.Net.Uri)camera.Values[Android.Provider.MediaStore.ExtraOutput]), [0xFF, 0xD8, 0xFF, 0xD9]);
                // The camera writes the photo where it was asked to and answers with an empty intent.
                activity.ActivityResult(requestCode, Result.Ok, new Intent());
            }
        }));

        internal void AskSignIn(Activity parent, int requestCode) => _prompts.Add(new Prompt("signin", "Sign in with your work account: signin ACCOUNT or cancel", answer =>
            parent.ActivityResult(requestCode, answer == "cancel" ? Result.Canceled : Result.Ok, answer == "cancel" ? null : new Intent().PutExtra("account", answer))));

        // The file behind a file: uri or one that the app's FileProvider handed out.
        internal string PathOf(Android.Net.Uri uri) => uri.Scheme == "content" && uri.Host == FileProviderAuthority.ToLowerInvariant() || uri.Scheme == "file"
            ? Uri.UnescapeDataString(uri.Path) : throw new FileNotFoundException(uri.ToString());

        // What the person does; each waits until the app is idle or waiting for the person.
        public void Do(Action action)
        {
            Ui.Post(action);
            WaitIdle();
        }

        void WaitIdle() => Ui.WaitIdle(() => _prompts.Count > 0);

        // A prompt covers the screen until it is answered.
        Activity TopUncovered => _prompts.FirstOrDefault() is { } prompt ? throw new ArgumentException("The phone asks: " + prompt.Text) : Top;
        View View(string id) => TopUncovered?.FindViewById(Resources.Id(id)) ?? throw new ArgumentException("No view " + id + " on this screen");
        WebView Page => PageOf(TopUncovered);
        static WebView PageOf(Activity activity) => activity?.Window.DecorView.All().OfType<WebView>().FirstOrDefault() ?? throw new ArgumentException("No web page on this screen");

        public void Type(string id, string text)
        {
            var view = (TextView)View(id);
            Do(() => view.Text = text);
        }

        public void Done(string id)
        {
            var view = (TextView)View(id);
            Do(() => view.OnEditorAction(Android.Views.InputMethods.ImeAction.Done));
        }

        public void Pick(string id, int position)
        {
            var spinner = (Spinner)View(id);
            if (position < 0 || position >= spinner.Adapter?.Items.Count) throw new ArgumentException("No item " + position);
            Do(() => spinner.SetSelection(position));
        }

        // Back at a prompt turns it down, as it does on the dialog or screen that asks.
        public void Back()
        {
            if (_prompts.FirstOrDefault() is { } prompt) Answer(prompt.Kind, prompt.Kind == "permission" ? "deny" : "cancel");
            else Do(BackKey);
        }

        void BackKey()
        {
            var dialog = Top?.Dialogs.LastOrDefault();
            if (dialog != null)
            {
                if (dialog.Cancelable) Top.Dialogs.Remove(dialog);
            }
            else if (Top != null && !Top.OnKeyDown(Keycode.Back, new KeyEvent())) Top.OnBackPressed();
        }

        // A dialog's button, else a view by its id, else a link on the page by its text.
        public void Tap(string target)
        {
            var dialog = TopUncovered?.Dialogs.LastOrDefault();
            var button = dialog?.Buttons.FirstOrDefault(b => b.Text == target);
            if (button?.Text != null) Do(() =>
            {
                Top.Dialogs.Remove(dialog);
                button.Value.Handler?.Invoke(dialog, new DialogClickEventArgs());
            });
            else if (Resources.Id(target) != 0)
            {
                var view = View(target);
                Do(() => view.PerformClick());
            }
            else
            {
                var page = Page;
                var link = page.Links.FirstOrDefault(l => l.Text == target).Href ?? throw new ArgumentException("Nothing to tap called " + target);
                Do(() => page.TapLink(link));
            }
        }

        public void Background() => Do(() =>
        {
            Top?.Pause();
            Top?.Stop();
        });

        public void Foreground() => Do(() =>
        {
            Top?.Start();
            Top?.Resume();
        });

        public void OpenUrl(string url) => Do(() =>
        {
            EnsureProcess();
            StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(url)), null);
        });

        public void Push(string body, IDictionary<string, string> data) => Do(() =>
        {
            EnsureProcess();
            ((Firebase.Messaging.FirebaseMessagingService)Service(MessagingEvent)).OnMessageReceived(new Firebase.Messaging.RemoteMessage(body, data));
        });

        public void TapNotification(int number)
        {
            var (id, notification) = Notifications.ElementAtOrDefault(number - 1);
            if (notification == null) throw new ArgumentException("No notification " + number);
            Do(() =>
            {
                if (notification.AutoCancel) Notifications.Remove(id);
                EnsureProcess();
                StartActivity(notification.ContentIntent.Intent, null);
            });
        }

        // The page itself calls, under a prompt too, on a thread of its own as Android's bridge does.
        public void CallJavascript(string method)
        {
            PageOf(Top).CallJavascript("android", method);
            WaitIdle();
        }

        public void ChooseFile()
        {
            var page = Page;
            Do(() => page.ChooseFile());
        }

        public void Answer(string kind, string answer)
        {
            var prompt = _prompts.FirstOrDefault() ?? throw new ArgumentException("Nothing asks");
            if (prompt.Kind != kind) throw new ArgumentException("The phone asks: " + prompt.Text);
            _prompts.Remove(prompt);
            Do(() => prompt.Answer(answer));
        }

        public string Screen()
        {
            var s = new StringBuilder();
            if (Stopped != null) s.AppendLine("The app has stopped: " + Stopped);
            else if (Top == null) s.AppendLine("Home screen");
            else
            {
                s.AppendLine("[" + Top.GetType().Name + "]");
                foreach (var view in Top.Window.DecorView.All().Where(v => v.Shown))
                {
                    var name = Resources.Name(view.Id);
                    switch (view)
                    {
                        case WebView web:
                            s.AppendLine($"  {name} page \"{web.Title}\" {web.Url}");
                            foreach (var link in web.Links) s.AppendLine($"    link \"{link.Text}\" {link.Href}");
                            break;
                        case Spinner spinner:
                            s.AppendLine($"  {name} Spinner: " + string.Join(" | ", spinner.Adapter?.Items.Select((t, i) => (i == spinner.SelectedItemPosition ? "*" : "") + i + " " + t) ?? []));
                            break;
                        case ProgressBar:
                            s.AppendLine("  (loading)");
                            break;
                        case TextView text when name != null || text.Text != "":
                            s.AppendLine($"  {name ?? "-"} {view.GetType().Name}{(view is CheckBox c ? c.Checked ? " [x]" : " [ ]" : "")} \"{text.Text}\"");
                            break;
                        case ImageButton:
                            s.AppendLine($"  {name} ImageButton");
                            break;
                    }
                }
                foreach (var dialog in Top.Dialogs)
                    s.AppendLine($"  dialog ({dialog.Icon}) \"{dialog.Title}\": {dialog.Message} " + string.Join(" ", dialog.Buttons.Select(b => "[" + b.Text + "]")));
            }
            foreach (var prompt in _prompts.Take(1)) s.AppendLine("Phone asks: " + prompt.Text);
            foreach (var (n, i) in Notifications.Values.Select((n, i) => (n, i + 1))) s.AppendLine($"Notification {i}: {n.Title}: {n.Text}");
            foreach (var opened in Opened) s.AppendLine("Opened: " + opened);
            return s.ToString();
        }

        class Network : IWebProxy
        {
            public ICredentials Credentials { get; set; }
            public Uri GetProxy(Uri destination) => new("http://127.0.0.1:9");
            public bool IsBypassed(Uri host) => Current?.Online != false;
        }
    }

    public class SharedPreferences : Java.Lang.Object, ISharedPreferences
    {
        readonly Device _device;
        readonly string _name;
        internal SharedPreferences(Device device, string name, Dictionary<string, string> values)
        {
            _device = device;
            _name = name;
            Values = values;
        }
        internal Dictionary<string, string> Values { get; }
        internal void Edit(Action<Dictionary<string, string>> change)
        {
            change(Values);
            _device.Save(_name, Values);
        }
        public string GetString(string key, string defValue) => Values.GetValueOrDefault(key, defValue);
    }

    class JavaValue : Java.Lang.Object
    {
        readonly string _value;
        public JavaValue(string value) { _value = value; }
        public override string ToString() => _value;
    }

    // The app's resources: its strings and layouts under Resources/, by the numbers that the
    // resource designer gives them.
    public class Resources
    {
        readonly Dictionary<int, string> _names = new();
        readonly Dictionary<string, int> _ids = new();
        readonly Dictionary<string, string> _strings;
        static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";

        public Resources()
        {
            foreach (var kind in typeof(_Microsoft.Android.Resource.Designer.ResourceConstant).GetNestedTypes())
                foreach (var field in kind.GetFields())
                {
                    _names[(int)field.GetValue(null)] = field.Name;
                    if (kind.Name == "Id") _ids[field.Name] = (int)field.GetValue(null);
                }
            _strings = XDocument.Load(File("values", "strings")).Root.Elements("string").ToDictionary(e => (string)e.Attribute("name"), e => Unescape(e.Value));
        }

        // As Android's resource compiler does: \n is a new line, and a backslash before any other
        // character (\' \" \@) gives that character.
        static string Unescape(string value) =>
            System.Text.RegularExpressions.Regex.Replace(value, @"\\(.)", m => m.Groups[1].Value == "n" ? "\n" : m.Groups[1].Value);

        static string File(string folder, string name) => Path.Combine(AppContext.BaseDirectory, "Resources", folder, name + ".xml");
        /// <summary>
        /// An id with no resource name gives null here, where Android's getResourceEntryName throws
        /// Resources.NotFoundException.
        /// </summary>
        public string Name(int id) => _names.GetValueOrDefault(id);
        public int Id(string name) => _ids.GetValueOrDefault(name);
        /// <summary>
        /// An unknown id or string name throws KeyNotFoundException here, not the
        /// Resources.NotFoundException that Android's getString throws.
        /// </summary>
        public string GetString(int id) => _strings[_names[id]];
        string Text(string value) => value?.StartsWith("@string/") == true ? _strings[value[8..]] : value ?? "";

        public View Inflate(int layout, Context context) => Build(XDocument.Load(File("layout", _names[layout])).Root, context);

        View Build(XElement element, Context context)
        {
            var tag = element.Name.LocalName;
            // The tag must match a type in the View assembly by full name or under Android.Widget;
            // an unknown tag throws InvalidOperationException from First, not Android's
            // InflateException.
            var type = typeof(View).Assembly.GetTypes().First(t => t.FullName.Equals(tag, StringComparison.OrdinalIgnoreCase) || t.FullName == "Android.Widget." + tag);
            // Views are built with the context alone and never get the layout attributes, as
            // Android's inflater passes them; only id, visibility and text are read below, and
            // every other attribute in the layout is ignored.
            var view = (View)Activator.CreateInstance(type, context);
            var id = (string)element.Attribute(AndroidNs + "id");
            if (id != null) view.Id = _ids[id.Split('/')[1]];
            view.Visibility = Enum.Parse<ViewStates>((string)element.Attribute(AndroidNs + "visibility") ?? "visible", true);
            if (view is TextView text) text.Text = Text((string)element.Attribute(AndroidNs + "text"));
            foreach (var child in element.Elements()) ((ViewGroup)view).AddView(Build(child, context));
            return view;
        }
    }

    // The UI thread: a queue of work run in order, with a synchronization context so that awaits
    // come back to it. Idle when nothing is queued or running and no async method is pending, or
    // when the app waits for the person.
    public sealed class Looper : SynchronizationContext
    {
        readonly System.Collections.Concurrent.BlockingCollection<Action> _queue = new();
        readonly Thread _thread;
        int _busy;
        int _operations;

        public Looper()
        {
            _thread = new Thread(() =>
            {
                SetSynchronizationContext(this);
                foreach (var work in _queue.GetConsumingEnumerable())
                {
                    try { work(); }
                    catch (Exception e) { Device.Current.Crash(e is TargetInvocationException t ? t.InnerException : e); }
                    finally { Interlocked.Decrement(ref _busy); }
                }
            }) { IsBackground = true, Name = "main" };
            _thread.Start();
        }

        public override void Post(SendOrPostCallback d, object state) => Post(() => d(state));
        public void Post(Action work)
        {
            Interlocked.Increment(ref _busy);
            _queue.Add(work);
        }
        public void Run(Action work)
        {
            if (Thread.CurrentThread == _thread) work();
            else Post(work);
        }
        public override void OperationStarted() => Interlocked.Increment(ref _operations);
        public override void OperationCompleted() => Interlocked.Decrement(ref _operations);
        public override SynchronizationContext CreateCopy() => this;

        public void WaitIdle(Func<bool> waitingForPerson)
        {
            var until = DateTime.Now.AddSeconds(30);
            while (DateTime.Now < until && (_busy > 0 || (_operations > 0 && !waitingForPerson()))) Thread.Sleep(5);
        }
    }

    static class ViewTree
    {
        public static IEnumerable<View> All(this View view) => view is ViewGroup g ? g.Children.SelectMany(All).Prepend(view) : [view];
    }
}
