// Stand-in for Mono.Android's Android.Views, Android.Widget and Android.Webkit: views inflated from
// the app's layout XML, and a WebView that fetches its pages over HTTP with CookieManager's cookies.
using System.Net;
using System.Text.RegularExpressions;
using Android.Content;
using Android.Views;
using StandIn;

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

    public enum WindowFeatures { NoTitle = 1 }

    public enum Keycode { Back = 4 }

    [Flags]
    public enum GravityFlags { Center = 17 }

    public class KeyEvent : Java.Lang.Object { }

    public class View : Java.Lang.Object
    {
        public View(Context context) { Context = context; }
        public Context Context { get; }
        public int Id { get; set; }
        public ViewStates Visibility { get; set; }
        public ViewGroup Parent { get; internal set; }
        public View RootView => Parent?.RootView ?? this;
        public event EventHandler Click;
        public virtual bool PerformClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
            return Click != null;
        }
        public bool Post(Java.Lang.IRunnable action)
        {
            Device.Current.Ui.Post(action.Run);
            return true;
        }
        internal bool Shown => Visibility == ViewStates.Visible && (Parent == null || Parent.Shown);
        internal virtual View Find(int id) => Id == id ? this : null;
    }

    public class ViewGroup : View
    {
        internal readonly List<View> Children = new();
        public ViewGroup(Context context) : base(context) { }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public LayoutParams(int width, int height) { }
        }

        public void AddView(View child)
        {
            // A child that already has a parent is added again without error; Android throws
            // IllegalStateException.
            child.Parent = this;
            Children.Add(child);
        }
        public void AddView(View child, LayoutParams layoutParams) => AddView(child);
        internal void SetContent(View content)
        {
            Children.Clear();
            AddView(content);
        }
        internal override View Find(int id) => base.Find(id) ?? Children.Select(c => c.Find(id)).FirstOrDefault(v => v != null);
    }

    public class Window : Java.Lang.Object
    {
        internal readonly ViewGroup Content;
        public Window()
        {
            DecorView = new ViewGroup(null);
            Content = new ViewGroup(null) { Id = Android.Resource.Id.Content };
            DecorView.AddView(Content);
        }
        public ViewGroup DecorView { get; }
        /// <summary>
        /// Always true and otherwise ignored; Android throws when a feature is requested after
        /// content is added.
        /// </summary>
        public bool RequestFeature(WindowFeatures feature) => true;
        public void SetStatusBarColor(Android.Graphics.Color color) { }
    }
}

namespace Android.Views.InputMethods
{
    public enum ImeAction { Done = 6 }
}

namespace Android.Widget
{
    using Android.Views.InputMethods;

    public class TextView : View
    {
        public TextView(Context context) : base(context) { }
        public string Text { get; set; } = "";
        public ImeAction ImeOptions { get; set; }
        public event EventHandler<EditorActionEventArgs> EditorAction;

        public class EditorActionEventArgs : EventArgs
        {
            public EditorActionEventArgs(ImeAction actionId) { ActionId = actionId; }
            public ImeAction ActionId { get; }
            public bool Handled { get; set; }
        }

        internal void OnEditorAction(ImeAction action) => EditorAction?.Invoke(this, new EditorActionEventArgs(action));
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
    }

    public class CheckBox : Button
    {
        public CheckBox(Context context) : base(context) { }
        public bool Checked { get; set; }
        public override bool PerformClick()
        {
            Checked = !Checked;
            return base.PerformClick();
        }
    }

    public class ImageButton : View
    {
        public ImageButton(Context context) : base(context) { }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context) { }
        public new class LayoutParams : ViewGroup.LayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
        }
        public void SetGravity(GravityFlags gravity) { }
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context) : base(context) { }
        public ProgressBar(Context context, Android.Util.IAttributeSet attrs, int defStyleAttr) : base(context) { }
        public Android.Content.Res.ColorStateList IndeterminateTintList { get; set; }
        public bool Indeterminate { get; set; }
    }

    public interface ISpinnerAdapter
    {
        IList<string> Items { get; }
    }

    public class ArrayAdapter<T> : Java.Lang.Object, ISpinnerAdapter
    {
        public ArrayAdapter(Context context, int resource, T[] objects) { Items = objects.Select(o => o.ToString()).ToList(); }
        public IList<string> Items { get; }
        public void SetDropDownViewResource(int resource) { }
    }

    public class AdapterView : ViewGroup
    {
        public AdapterView(Context context) : base(context) { }

        public class ItemSelectedEventArgs : EventArgs
        {
            public ItemSelectedEventArgs(int position) { Position = position; }
            public int Position { get; }
        }
    }

    public class Spinner : AdapterView
    {
        public Spinner(Context context) : base(context) { }
        public ISpinnerAdapter Adapter { get; set; }
        public int SelectedItemPosition { get; private set; }
        public event EventHandler<ItemSelectedEventArgs> ItemSelected;
        /// <summary>
        /// Listeners hear only changes, so the first item is never reported at start; Android's
        /// spinner reports its initial selection.
        /// </summary>
        internal void SetSelection(int position)
        {
            if (position == SelectedItemPosition) return;
            SelectedItemPosition = position;
            ItemSelected?.Invoke(this, new ItemSelectedEventArgs(position));
        }
    }
}

namespace Android.Webkit
{
    [AttributeUsage(AttributeTargets.Method)]
    public class JavascriptInterfaceAttribute : Attribute { }

    public enum CacheModes { NoCache = 2 }

    public class WebSettings : Java.Lang.Object
    {
        public bool JavaScriptEnabled { get; set; }
        public bool DomStorageEnabled { get; set; }
        public CacheModes CacheMode { get; set; }
    }

    public interface IValueCallback
    {
        void OnReceiveValue(object value);
    }

    public interface IWebResourceRequest
    {
        Android.Net.Uri Url { get; }
    }

    public class WebResourceResponse : Java.Lang.Object { }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request) => false;
        [Obsolete]
        public virtual bool ShouldOverrideUrlLoading(WebView view, string url) => false;
        public virtual void OnReceivedHttpError(WebView view, IWebResourceRequest request, WebResourceResponse errorResponse) { }
        public virtual void OnLoadResource(WebView view, string url) { }
        public virtual void OnPageFinished(WebView view, string url) { }
    }

    public class WebChromeClient : Java.Lang.Object
    {
        public class FileChooserParams : Java.Lang.Object { }
        public virtual bool OnShowFileChooser(WebView webView, IValueCallback filePathCallback, FileChooserParams fileChooserParams) => false;
    }

    public class CookieManager : Java.Lang.Object
    {
        readonly Dictionary<string, Dictionary<string, string>> _cookies = new();
        public static CookieManager Instance => Device.Current.Cookies;
        static string Site(string url) => new Uri(url).GetLeftPart(UriPartial.Authority);

        public void RemoveAllCookie() => _cookies.Clear();
        public void SetAcceptThirdPartyCookies(WebView webView, bool accept) { }
        public void SetCookie(string url, string value)
        {
            // Only name=value is kept. Path, domain, expiry and the Secure flag are dropped, and
            // cookies are keyed by scheme, host and port rather than by Android's domain and path
            // rules. An empty value deletes the cookie.
            var pair = value.Split(';')[0].Split('=', 2);
            if (pair.Length < 2) return;
            var site = _cookies.TryGetValue(Site(url), out var s) ? s : _cookies[Site(url)] = new();
            if (pair[1].Trim() == "") site.Remove(pair[0].Trim());
            else site[pair[0].Trim()] = pair[1].Trim();
        }
        /// <summary>
        /// A site whose cookies were all removed gives an empty string, where Android gives null.
        /// </summary>
        public string GetCookie(string url) => _cookies.TryGetValue(Site(url), out var s) ? string.Join("; ", s.Select(c => c.Key + "=" + c.Value)) : null;
    }

    public class WebView : ViewGroup
    {
        static readonly HttpClient Http = new(new HttpClientHandler { UseCookies = false });
        readonly Dictionary<string, Java.Lang.Object> _interfaces = new();
        WebViewClient _client = new();
        WebChromeClient _chrome = new();

        public WebView(Context context) : base(context) { }
        public WebSettings Settings { get; } = new();
        public string Url { get; private set; }
        public string Title { get; private set; }
        public string Html { get; private set; } = "";
        public IReadOnlyList<(string Text, string Href)> Links =>
            Regex.Matches(Html, "<a [^>]*href=\"([^\"]*)\"[^>]*>(.*?)</a>").Select(m => (m.Groups[2].Value, new Uri(new Uri(Url), WebUtility.HtmlDecode(m.Groups[1].Value)).ToString())).ToList();

        public void AddJavascriptInterface(Java.Lang.Object obj, string name) => _interfaces[name] = obj;
        public void SetWebViewClient(WebViewClient client) => _client = client;
        public void SetWebChromeClient(WebChromeClient client) => _chrome = client;
        public void LoadUrl(string url) => LoadUrl(url, null);
        public void LoadUrl(string url, IDictionary<string, string> additionalHttpHeaders)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, url);
            foreach (var header in additionalHttpHeaders ?? new Dictionary<string, string>())
                request.Headers.TryAddWithoutValidation(header.Key, header.Value);
            Load(request);
        }

        // A form post, as a browser submits one.
        public void PostUrl(string url, byte[] postData) => Load(new HttpRequestMessage(HttpMethod.Post, url)
        {
            Content = new ByteArrayContent(postData) { Headers = { ContentType = new("application/x-www-form-urlencoded") } }
        });

        void Load(HttpRequestMessage request)
        {
            var url = request.RequestUri.ToString();
            try
            {
                if (url.StartsWith("file:///android_asset/"))
                    Html = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Assets", url["file:///android_asset/".Length..]));
                else
                {
                    var cookie = CookieManager.Instance.GetCookie(url);
                    if (cookie != null) request.Headers.Add("Cookie", cookie);
                    // The request runs synchronously on the caller, and HttpClient follows
                    // redirects itself, so Url keeps the requested address and
                    // ShouldOverrideUrlLoading is not asked; Android loads asynchronously.
                    var response = Http.Send(request);
                    foreach (var set in response.Headers.TryGetValues("Set-Cookie", out var v) ? v : [])
                        CookieManager.Instance.SetCookie(url, set);
                    Html = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                }
            }
            catch (Exception e) when (e is HttpRequestException or IOException)
            {
                // HTTP error statuses are shown as normal pages, and network failures give this
                // fixed page; OnReceivedHttpError is never called.
                Html = "<title>Webpage not available</title>";
            }
            Url = url;
            Title = WebUtility.HtmlDecode(Regex.Match(Html, "<title>(.*?)</title>").Groups[1].Value);
            Post(new Java.Lang.Runnable(() => _client.OnPageFinished(this, url)));
        }

        // What a person does on the page: tap a link, call a method of an object the app added,
        // tap the page's file input.
        internal void TapLink(string href)
        {
            if (!_client.ShouldOverrideUrlLoading(this, new Request(Android.Net.Uri.Parse(href)))) LoadUrl(href);
        }

        internal void CallJavascript(string name, string method)
        {
            var target = _interfaces[name];
            // Methods are found by their Export name, without the JavascriptInterface check that
            // Android applies, and are called with no arguments.
            var m = target.GetType().GetMethods().First(m => m.GetCustomAttributes(typeof(Java.Interop.ExportAttribute), false).Cast<Java.Interop.ExportAttribute>().Any(a => a.Name == method));
            m.Invoke(target, null);
        }

        internal bool ChooseFile() => Regex.IsMatch(Html, "<input[^>]*type=\"file\"") && _chrome.OnShowFileChooser(this, new Upload(this), new WebChromeClient.FileChooserParams());

        class Request : IWebResourceRequest
        {
            public Request(Android.Net.Uri url) { Url = url; }
            public Android.Net.Uri Url { get; }
        }

        // The page's form gets the picked files, as a browser submits a file input.
        class Upload : IValueCallback
        {
            readonly WebView _view;
            public Upload(WebView view) { _view = view; }
            public void OnReceiveValue(object value)
            {
                if (value is not Android.Net.Uri[] files) return;
                var form = Regex.Match(_view.Html, "<form[^>]*action=\"([^\"]*)\"");
                var content = new MultipartFormDataContent();
                foreach (var file in files)
                    content.Add(new ByteArrayContent(File.ReadAllBytes(Device.Current.PathOf(file))), "file", Path.GetFileName(file.Path));
                // The files are posted at once to the form's action, while a browser only fills
                // the input until the form is submitted.
                _view.Load(new HttpRequestMessage(HttpMethod.Post, new Uri(new Uri(_view.Url), form.Groups[1].Value)) { Content = content });
            }
        }
    }
}
