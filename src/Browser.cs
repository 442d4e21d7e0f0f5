/*
 * Hosts the signed-in web portal in a WebView and connects it to device features. OnCreate reads
 * the shared ConnectionM state, prepares cookies and a verification header, and opens a restore,
 * SSO, auto-login or posted-login page. From then on, TalnonixWebViewClient intercepts every
 * navigation: it hands phone, SMS, mail, calendar and log-off links to native code and adds the
 * header only for portal hosts. CusWebChromeClient checks permissions, then calls back into the
 * activity, which opens a camera-or-gallery chooser and returns the pick through OnActivityResult.
 * The static startUrl, startHeaders and _web let InactivityRefresh reload the home page after a
 * pause, and InitAddEvent syncs server actions into the device calendar.
 */
using Android.App;
using Android.OS;
using Android.Webkit;
using Android.Content.PM;
using Android.Runtime;
using Android.Views;
using Android.Content;
using System;
using System.Collections.Generic;
using Android.Net;
using Android.Widget;
using System.Net;
using elraLor.Services;
using elraLor.Helpers;
using Android.Database;
using Android.Provider;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using Firebase.Messaging;
using System.Net.Http;
using Newtonsoft.Json;
using Android.Graphics;
using Android.Gms.Extensions;
using elraLor.Service;
namespace elraLor
{
    /// <summary>
    /// Listing orientation and screen size in ConfigurationChanges means those changes do not
    /// recreate the activity, so the WebView and its loaded page survive. The screen is also locked
    /// to portrait.
    /// </summary>
    [Activity(NoHistory = false,ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize, ScreenOrientation = ScreenOrientation.Portrait)]
    public class Browser : Activity
    {

        public static long DISCONNECT_TIMEOUT = 300000; // 300,000 ms = 5 minutes
        internal static readonly string CHANNEL_ID = "alronor_notification_channel";
        internal static readonly int NOTIFICATION_ID = 100;
        /// <summary>
        /// Request codes distinguish permission and activity results. Calendar permission uses 1
        /// and the file chooser uses 2, both for permission requests and for the chooser activity
        /// result. The notification request in AskPermission uses the literal 99.
        /// </summary>
        internal static int CalendarRequestCode = 1;
        internal static int FileChooserRequestCode = 2;
        public ProgressBarHandler progress;
        /// <summary>
        /// Static so that InactivityRefresh, which has no instance, can reload it. Each login
        /// branch first loads a login URL and then overwrites this with the home page URL, so a
        /// later refresh returns to the home page rather than repeating the login.
        /// </summary>
        private static string startUrl;
        public static WebView _web;
        /// <summary>
        /// Carries the verification token as a request header. It is static because
        /// TalnonixWebViewClient and InactivityRefresh attach it to portal loads.
        /// </summary>
        private static Dictionary<string, string> startHeaders;
        /// <summary>
        /// Read by OnResume and InactivityRefresh; InactivityRefresh clears it after each check,
        /// whether or not it reloaded.
        /// </summary>
        public static bool ShouldRefresh;
        /// <summary>
        /// Static holder for the WebView's pending file-chooser callback. The chooser lambda sets
        /// it, and OnActivityResult completes it and resets it to null.
        /// </summary>
        public static IValueCallback mUploadMessage;
        /// <summary>
        /// URI of the file the camera is told to write to. OnActivityResult falls back to it when
        /// the result intent carries no data, as with a camera capture.
        /// </summary>
        private Android.Net.Uri mCapturedImageURI;
        private IToken _token;
        private IPreferencesService _preferencesService;
        private IUserService _userService;
        private ISSOService _SSOService;
        /// <summary>
        /// Breadcrumb of the last step reached. OnCreate and InitAddEvent overwrite it before risky
        /// calls, so their catch blocks can report where the failure happened.
        /// </summary>
        private string talnonixError = "BrowserStart";
        /// <summary>
        /// Resolves the four services from ServiceHelper at construction. This also runs for any
        /// Browser created with new rather than by the system, so such an instance still has
        /// working services.
        /// </summary>
        public Browser()
        {
            _token = ServiceHelper.GetService<IToken>();
            _preferencesService = ServiceHelper.GetService<IPreferencesService>();
            _userService = ServiceHelper.GetService<IUserService>();
            _SSOService = ServiceHelper.GetService<ISSOService>();
        }

        public static Context AndroidContext { get; private set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            // The no-title feature must be requested before base.OnCreate and SetContentView,
            // because Android rejects window feature requests once content has been added.
            talnonixError = "WindowFeature";
            Window.RequestFeature(WindowFeatures.NoTitle);
            talnonixError = "OnCreate";
            base.OnCreate(savedInstanceState);
            // The progress indicator is shown before any page loads. TalnonixWebViewClient hides
            // it on each intercepted navigation, and the restore branch and the catch block hide
            // it directly.
            progress = new ProgressBarHandler(this);
            talnonixError = "ProgressBarHandler";
            progress.show();
            talnonixError = "progress.show()";
            try
            {
                // With no session, only the AlroNorInfoMissing flag is set on ConnectionM, and no
                // page is loaded into a WebView.
                if (ConnectionM.Session == null)
                {
                    Intent intent = new Intent(this, typeof(MainActivity));
                    intent.AddFlags(ActivityFlags.ResetTaskIfNeeded);
                    ConnectionM.AlroNorInfoMissing = true;
                }
                else
                {
                    talnonixError = "B1";
                    TalnonixWebViewClient wvc = new TalnonixWebViewClient(progress, this, this, _preferencesService, _SSOService);
                    if (ConnectionM.Session != null)
                    {
                        SetContentView(Resource.Layout.mainbrowserEmployee);
                    }
                    talnonixError = "B3";
                    // The WebView is looked up after SetContentView has inflated the employee
                    // layout; before that, FindViewById has no layout to search.
                    WebView web = FindViewById<WebView>(Resource.Id.webkit);
                    talnonixError = "B3b";
                    StatusBarHandler.SetStatusBar(Window, Android.Graphics.Color.ParseColor("#517196"), "Light");
                    talnonixError = "B3c";
                    web.Settings.JavaScriptEnabled = true;
                    talnonixError = "B3d";
                    web.Settings.DomStorageEnabled = true;
                    talnonixError = "B4";
                    // The page stays hidden until TalnonixWebViewClient.OnPageFinished makes it
                    // visible, so partially rendered login redirects are not shown.
                    web.Visibility = ViewStates.Invisible;
                    talnonixError = "B5";
                    web.Settings.CacheMode = CacheModes.NoCache;
                    talnonixError = "B6";
                    // Exposes the JavascriptInterface object to page scripts under the name
                    // android.
                    web.AddJavascriptInterface(new JavascriptInterface(web), "android");
                    talnonixError = "B7";
                    web.SetWebViewClient(wvc);
                    talnonixError = "B8";
                    // The lambda is the native half of file upload. CusWebChromeClient invokes it
                    // only once permissions are granted. It stores the WebView callback, prepares
                    // a camera capture target, and starts a chooser that offers the image picker
                    // plus the camera.
                    web.SetWebChromeClient(new CusWebChromeClient((uploadMsg, acceptType, capture) =>
                    {
                        mUploadMessage = uploadMsg;

                        Intent i = new Intent(MediaStore.ActionImageCapture);
                        Java.IO.File imageStorageDir;
                        // From Android 10 (Q) the camera target is the app's own external
                        // DCIM/Camera folder. Older versions use the shared public DCIM/Camera
                        // folder.
                        if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.Q)
                        {
                            imageStorageDir = new Java.IO.File(
                                    Android.App.Application.Context.GetExternalFilesDir(Android.OS.Environment.DirectoryDcim),
                                    "Camera");
                        }
                        else
                        {
                            imageStorageDir = new Java.IO.File(
                                Android.OS.Environment.GetExternalStoragePublicDirectory(
                                    Android.OS.Environment.DirectoryDcim),
                                "Camera");
                        }

                        // Earlier photos are cleared only from the app's own folder, never from the
                        // phone's public camera folder.
                        if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.Q && imageStorageDir.Exists())
                        {
                            System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(imageStorageDir.AbsolutePath);

                            foreach (System.IO.FileInfo existingFile in di.GetFiles())
                            {
                                existingFile.Delete();
                            }
                        }

                        if (!imageStorageDir.Exists())
                        {
                            imageStorageDir.Mkdirs();
                        }
                        DateTime timestamp = DateTime.Now;

                        // The name comes from the local time. For example, a capture at 09:05:07
                        // produces a name ending in _090507.jpg.
                        String imageFileName = timestamp.ToString("yyyyMMdd_HHmmss") + ".jpg";
                        Java.IO.File file = new Java.IO.File(imageStorageDir, imageFileName);
                        // The camera app needs a content URI granted through the FileProvider
                        // rather than a file path. The authority is the package name followed by
                        // .fileProvider.
                        mCapturedImageURI = FileProvider.GetUriForFile(Android.App.Application.Context, this.PackageName + ".fileProvider", file);
                        i.PutExtra(MediaStore.ExtraOutput, mCapturedImageURI);

                        Intent filePickerIntent = null;
                        if (Android.OS.Build.VERSION.SdkInt < BuildVersionCodes.Kitkat)
                        {
                            filePickerIntent = new Intent(Intent.ActionGetContent);
                        }
                        else
                        {
                            filePickerIntent = new Intent(Intent.ActionOpenDocument);
                            filePickerIntent.AddCategory(Intent.CategoryOpenable);
                        }
                        filePickerIntent.SetType("image/*");

                        Intent chooserIntent = Intent.CreateChooser(filePickerIntent, StringExtension.GetString(Resource.String.file_chooser));
                        // The camera intent becomes an extra initial choice alongside the image
                        // picker, so the user can take a photo or pick one.
                        chooserIntent.PutExtra(Intent.ExtraInitialIntents, new Android.OS.IParcelable[] { i });

                        StartActivityForResult(chooserIntent, FileChooserRequestCode);

                    }, this, this));
                    talnonixError = "B9";
                    // startHeaders is built just below from ConnectionM.VerificationToken, after
                    // SetAntiForgeryToken has run.
                    _token.SetAntiForgeryToken();

                    startHeaders = new Dictionary<string, string> { { "__RequestVerificationToken", ConnectionM.VerificationToken } };
                    // All existing cookies are cleared before the anti-forgery cookie is set for
                    // the portal address. Each session starts with only that cookie, paired with
                    // the header token.
                    CookieManager.Instance.RemoveAllCookie();
                    CookieManager.Instance.SetCookie(ConnectionM.Href, ConnectionM.AntiForgeryCookie);
                    CookieManager.Instance.SetAcceptThirdPartyCookies(web, true);

                    talnonixError = "B10";
                    // In password-restore mode, for a user who is not signed in, the restore page
                    // is loaded without the verification header. The current culture name and the
                    // mobile path are passed in the query string.
                    if (ConnectionM.RestorePassword && !(ConnectionM.Session.IsSignIn))
                    {
                        talnonixError = "StatusBarHandler.SetLightStatusBar(ActionBar, Window);";
                        StatusBarHandler.SetLightStatusBar(ActionBar, Window);
                        talnonixError = "System.Globalization.CultureInfo.CurrentCulture";
                        System.Globalization.CultureInfo lang = System.Globalization.CultureInfo.CurrentCulture;

                        string url = ConnectionM.Href + "/Login/Restore?culture=" + lang.Name + "&mobilePath=" + ConnectionM.Href + "/" + ConnectionM.MobilePath;

                        // Load the dialog into our webview
                        talnonixError = "ConnectionM.RestorePassword && !ConnectionM.Session.IsSignIn web.LoadUrl(url);";
                        web.LoadUrl(url);
                        talnonixError = "progress.hide1";
                        this.progress.hide();
                    }
                    else if (ConnectionM.UseSSO && ConnectionM.ConnectingSSO && ConnectionM.MobilePath == "alronor.Mobile.EmployeeAppV2")
                    {
                        talnonixError = "ConnectionM.UserDevice";
                        ConnectionM.DeviceId = Settings.Secure.GetString(Android.App.Application.Context.ContentResolver, Settings.Secure.AndroidId);
                        startUrl = ConnectionM.Href + "/" + ConnectionM.MobilePath + "/Account/LoginAppSSO?tk=" + ConnectionM.AccessTokenSSO;
                        talnonixError = "ConnectionM.UserDevice";
                        web.LoadUrl(startUrl, startHeaders);
                        _web = web;
                        startUrl = ConnectionM.Href + "/" + ConnectionM.MobilePath + "/Home/Index";
                        if (isPlayServiceAvailableFCM())
                        {
                            CreateNotificationChannel();
                            setUserTokenFirebase();
                        }

                    }
                    else if (ConnectionM.Session.IsSignIn)
                    {
                        // Backward compatibility for 2 step signin, remember AfterLogin
                        if (ConnectionM.RememberMe && ConnectionM.MobilePath == "alronor.Mobile.EmployeeAppV2")
                        {
                            _userService.RememberMe();
                        }

                        // Auto-login passes the user name and stored user token URL-encoded in the
                        // query, with the device id. Otherwise the credentials are posted in the
                        // form body.
                        if (ConnectionM.AutoLogin)
                        {
                            startUrl = ConnectionM.Href + "/" + ConnectionM.MobilePath + "/Account/LoginApp2?uS=" + WebUtility.UrlEncode(ConnectionM.Session.UserName) + "&tk=" + WebUtility.UrlEncode(ConnectionM.UserToken) + "&dId=" + ConnectionM.DeviceId;
                            talnonixError = "ConnectionM.AutoLogin web.LoadUrl(startUrl);";
                            web.LoadUrl(startUrl, startHeaders);
                            _web = web;
                            startUrl = ConnectionM.Href + "/" + ConnectionM.MobilePath + "/Home/Index";
                        }
                        else
                        {
                            talnonixError = "web.LoadUrl3";
                            // The password goes in the form body, with the verification token that a
                            // post carries instead of the header.
                            web.PostUrl(ConnectionM.Href + "/" + ConnectionM.MobilePath + "/Account/LoginApp", System.Text.Encoding.UTF8.GetBytes("userN=" + WebUtility.UrlEncode(ConnectionM.Session.UserName)
                                + "&userP=" + WebUtility.UrlEncode(ConnectionM.Session.Password) + "&__RequestVerificationToken=" + WebUtility.UrlEncode(ConnectionM.VerificationToken)));
                            _web = web;
                            startUrl = ConnectionM.Href + "/" + ConnectionM.MobilePath + "/Home/Index";
                        }

                        talnonixError = "B11";
                        if (isPlayServiceAvailableFCM())
                        {
                            CreateNotificationChannel();
                            setUserTokenFirebase();
                        }

                    }
                    else
                    {
                        // With a session that is neither signed in nor restoring, the user is sent
                        // to FirstPageMultiSignIn instead of loading a page.
                        Intent intent = new Intent(this, typeof(FirstPageMultiSignIn));
                        this.StartActivity(intent);
                        talnonixError = "B12";
                    }

                    // The notification permission is requested after every branch that did not
                    // throw, including the redirect to FirstPageMultiSignIn.
                    AskPermission();
                }
            }
            catch (Exception ex)
            {
                // The failure is logged with the breadcrumb and then rethrown as an
                // ArgumentException. The breadcrumb appears in both the message and the parameter
                // name, and the original inner exception text is appended to the latter.
                this.progress.hide();
                var exceptionError = new ArgumentException("Browser.OnCreate felrad = " + talnonixError, "Browser.OnCreate felrad " + talnonixError + " " + ex.InnerException?.ToString());
                CrashlyticsHandler.LogException(ex, talnonixError);
                throw exceptionError;
            }


        }

        /// <summary>
        /// Asks for POST_NOTIFICATIONS under request code 99 if it is not yet granted. It returns
        /// true in every case, so the result carries no information.
        /// </summary>
        private bool AskPermission()
        {
            if (ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.PostNotifications) != (int)Android.Content.PM.Permission.Granted)
            {
                ActivityCompat.RequestPermissions(this, new String[] { Android.Manifest.Permission.PostNotifications }, 99);
            }
            return true;
        }

        /// <summary>
        /// Dispatches on request code. A granted file-chooser request and any code-99 result do
        /// nothing. A granted calendar request runs InitAddEvent on the current WebView. Every
        /// other outcome, including a denied file-chooser request, shows the permission-denied
        /// dialog.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            if (requestCode == FileChooserRequestCode && HasAllPermissionsGranted(grantResults))
            {
                //nothing to be done
            }
            else if (requestCode == 99)
            {
                //nothing to be done
            }
            else
            {
                if (requestCode == CalendarRequestCode && HasAllPermissionsGranted(grantResults))
                {
                    InitAddEvent(FindViewById<WebView>(Resource.Id.webkit),this);
                }
                else
                {
                    var permissionText = StringExtension.GetString(Resource.String.app_inactivityInfoText);
                    var permissionDenyText = StringExtension.GetString(Resource.String.permissionDenyText);
                    DialogHandler.ShowPushDialog(this, permissionText, permissionDenyText);
                }
            }
        }

        /// <summary>
        /// Static so it can be called from code that has no Browser instance. The reload is posted
        /// to the UI thread because WebView calls must run there.
        /// </summary>
        public static void InactivityRefresh(Activity a, WebView view)
        {
            if (ShouldRefresh == true)
            {
                a.RunOnUiThread(delegate
                {
                    view.LoadUrl(startUrl, startHeaders);
                });
            }
            ShouldRefresh = false;
        }
        /// <summary>
        /// Returns false as soon as any entry is Denied. An empty array, which Android can report
        /// when a request is interrupted, counts as all granted.
        /// </summary>
        public bool HasAllPermissionsGranted(Android.Content.PM.Permission[] grantResults)
        {
            foreach (var r in grantResults)
            {
                if (r == Android.Content.PM.Permission.Denied)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returning true for Back consumes the key. Every other key goes to the base handler.
        /// </summary>
        public override bool OnKeyDown(Android.Views.Keycode keyCode, KeyEvent e)
        {
            //No back button to go to MainActivity whilst logged in
            return keyCode == Android.Views.Keycode.Back || base.OnKeyDown(keyCode, e);
        }

        /// <summary>
        /// Notification channels exist only from Android 8 (O), so earlier versions return early.
        /// Calling this again with the same CHANNEL_ID updates the channel rather than adding a
        /// second one.
        /// </summary>
        private void CreateNotificationChannel()
        {
            if (Android.OS.Build.VERSION.SdkInt < BuildVersionCodes.O)
            {
                return;
            }

            var channel = new NotificationChannel(CHANNEL_ID, "FCM Notifications", NotificationImportance.Default)
            {
                Description = "Firebase Cloud Messages appear in this channel"
            };

            var notificationManager = (NotificationManager)GetSystemService(Android.Content.Context.NotificationService);
            notificationManager.CreateNotificationChannel(channel);
        }
        /// <summary>
        /// True only when Google Play services reports Success. Both sign-in branches use it to
        /// decide whether to create the channel and register a Firebase token.
        /// </summary>
        public bool isPlayServiceAvailableFCM()
        {
            if (Android.Gms.Common.GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(this) != Android.Gms.Common.ConnectionResult.Success)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Registers the push token against the user GUID. A missing GUID is filled from the stored
        /// UserId preference, or set to an empty string. A non-empty cached ConnectionM.token is
        /// saved as is; a null or empty one is replaced by a fresh token from FirebaseMessaging.
        /// </summary>
        async void setUserTokenFirebase()
        {
            if (string.IsNullOrEmpty(ConnectionM.Session.UserGUID))
            {
                var UserGUIDTemp = Microsoft.Maui.Storage.Preferences.Get("UserId", null);
                ConnectionM.Session.UserGUID = string.IsNullOrEmpty(UserGUIDTemp) ? "" : UserGUIDTemp;
            }
            if (ConnectionM.token != null)
            {
                if (ConnectionM.token != "")
                {

                    _token.saveTokenAlronor(ConnectionM.token, ConnectionM.Session.UserGUID);
                }
                else
                {
                    var t = await FirebaseMessaging.Instance.GetToken();
                    _token.saveTokenAlronor(t.ToString(), ConnectionM.Session.UserGUID);
                }
            }
            else
            {
                var t = await FirebaseMessaging.Instance.GetToken();
                _token.saveTokenAlronor(t.ToString(), ConnectionM.Session.UserGUID);
            }
        }
        /// <summary>
        /// Syncs the employee's actions from the server into the device calendar. It then posts the
        /// created or removed event ids back to the same Calendar API and shows a result dialog on
        /// Context c.
        /// </summary>
        public async void InitAddEvent(WebView view, Context c)
        {
            try
            {
                var request = "";
                List<CalendarInfo> calendarInfo = new List<CalendarInfo>();
                string phoneModel = Android.OS.Build.Model;
                // A zero EmployeeId is first refilled from the stored preferences object. The SSO
                // endpoint, keyed by user name, is used only when SSO is on and the id is still
                // zero.
                if (ConnectionM.Session.EmployeeId == 0)
                {
                    var alronor = _preferencesService.RetrieveAlroNorObject();
                    ConnectionM.Session.EmployeeId = alronor.EmployeeId;
                }
                if (ConnectionM.UseSSO && ConnectionM.Session.EmployeeId == 0)
                {
                    request = $"{ConnectionM.Href}/alronor.Mobile.Services/api/Calendar/GetSSO?userName={WebUtility.UrlEncode(ConnectionM.Session.UserName)}&phoneModel={phoneModel}";
                }
                else
                {
                    request = ConnectionM.Href + "/alronor.Mobile.Services/api/Calendar?employeeId=" + ConnectionM.Session.EmployeeId.ToString() + "&phoneModel=" + phoneModel;
                }
                string eventId = "";

                HttpClient pclient = HttpClientHelper.GetClient();
                // The JWT is set as the default Authorization header on the shared client. It
                // therefore applies to both the GET here and the POST of results below.
                pclient.DefaultRequestHeaders.Authorization =
                new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", ConnectionM.Session.JWTToken);


                HttpResponseMessage hResponse = await pclient.GetAsync(request);
                talnonixError = "cal. response: " + hResponse.StatusCode.ToString();
                string content = await hResponse.Content.ReadAsStringAsync();
                // The raw body is compared with the literal [] to detect an empty list. An empty
                // list skips deserialisation and shows the added_to_calendar_empty message.
                if (content != "[]")
                {
                    talnonixError = "cal.1";
                    IList<ActionMDL> result = JsonConvert.DeserializeObject<IList<ActionMDL>>(content);
                    talnonixError = "cal.2";
                    foreach (ActionMDL element in result)
                    {

                        // An action whose date has passed has its device event deleted, if it has
                        // one. It is reported back with ActionId 0 and the old event id. Past
                        // actions without an event id are skipped entirely.
                        if (element.ActionDate < DateTime.Now)
                        {
                            if (element.CalendarEventId != null)
                            {
                                Android.Net.Uri eventUriDel = ContentUris.WithAppendedId(CalendarContract.Events.ContentUri, long.Parse(element.CalendarEventId));
                                if (eventUriDel != null)
                                {
                                    view.Context.ContentResolver.Delete(eventUriDel, null, null);
                                }
                                calendarInfo.Add(new CalendarInfo { ActionId = 0, CalendarEventId = element.CalendarEventId, EmployeeId = ConnectionM.Session.EmployeeId, PhoneModel = phoneModel });
                                talnonixError = "cal.3";
                            }
                        }
                        else
                        {
                            // The Instances table is searched from now until now plus
                            // element.Days, at minute precision. For example, Days 7 looks for an
                            // occurrence of the stored event id within the next week.
                            DateTime timestampDays = DateTime.Now.AddDays(element.Days);
                            var startMS = GetDateTimeMS(element.StartTime.Year, element.StartTime.Month, element.StartTime.Day, element.StartTime.Hour, element.StartTime.Minute);
                            var endMS = GetDateTimeMS(element.EndTime.Year, element.EndTime.Month, element.EndTime.Day, element.EndTime.Hour, element.EndTime.Minute);
                            var startMSDays = GetDateTimeMS(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Hour, DateTime.Now.Minute);
                            var endMSDays = GetDateTimeMS(timestampDays.Year, timestampDays.Month, timestampDays.Day, timestampDays.Hour, timestampDays.Minute);

                            string[] proj = new string[] { CalendarContract.Instances.EventId, CalendarContract.Instances.InterfaceConsts.Title };
                            ContentResolver cr = view.Context.ContentResolver;
                            Android.Net.Uri.Builder builder = CalendarContract.Instances.ContentUri.BuildUpon();
                            ContentUris.AppendId(builder, startMSDays);
                            ContentUris.AppendId(builder, endMSDays);
                            Android.Net.Uri eventsUri = builder.Build();
                            talnonixError = "cal.4";
                            string selection = "((" + CalendarContract.Instances.InterfaceConsts.EventId + " = ? ))";
                            // A null event id is queried with an empty string. The cursor is then
                            // expected to be empty, and the event-id check below also guards the
                            // update path.
                            String[] selectionArgs = new String[] { element.CalendarEventId ?? "" };
                            ICursor cursor = cr.Query(eventsUri, proj, selection, selectionArgs, "begin ASC");
                            talnonixError = "cal.5";
                            // A matching occurrence only has its start, end and time zone
                            // rewritten. If the update touches zero rows the event is deleted, and
                            // nothing is added to calendarInfo in either case.
                            if (cursor.Count > 0)
                            {
                                if (element.CalendarEventId != null)
                                {
                                    ContentValues eventValue = new ContentValues();
                                    Android.Net.Uri eventUri = null;

                                    eventValue.Put(CalendarContract.Events.InterfaceConsts.Dtstart, startMS);
                                    eventValue.Put(CalendarContract.Events.InterfaceConsts.Dtend, endMS);
                                    eventValue.Put(CalendarContract.Events.InterfaceConsts.EventTimezone, Java.Util.TimeZone.Default.ID);

                                    eventUri = ContentUris.WithAppendedId(CalendarContract.Events.ContentUri, long.Parse(element.CalendarEventId));

                                    int rows = view.Context.ContentResolver.Update(eventUri, eventValue, null, null);
                                    talnonixError = "cal.6";
                                    if (rows == 0)
                                    {
                                        view.Context.ContentResolver.Delete(eventUri, null, null);
                                        talnonixError = "cal.7";
                                    }
                                }
                            }
                            else
                            {

                                // With no occurrence in the window, a new event is inserted into
                                // calendar id 1, titled with the store name. Its new id, taken
                                // from the last path segment of the returned URI, is reported back
                                // with the real ActionId.
                                ContentValues eventValue = new ContentValues();
                                Android.Net.Uri eventUri = null;
                                eventValue.Put(CalendarContract.Events.InterfaceConsts.CalendarId, 1);
                                eventValue.Put(CalendarContract.Events.InterfaceConsts.Title, element.StoreName);
                                eventValue.Put(CalendarContract.Events.InterfaceConsts.Description, "This is an event created from AlroNor");
                                eventValue.Put(CalendarContract.Events.InterfaceConsts.Dtstart, startMS);
                                eventValue.Put(CalendarContract.Events.InterfaceConsts.Dtend, endMS);
                                eventValue.Put(CalendarContract.Events.InterfaceConsts.EventTimezone, Java.Util.TimeZone.Default.ID);

                                eventUri = view.Context.ContentResolver.Insert(CalendarContract.Events.ContentUri, eventValue);
                                talnonixError = "cal.8";

                                eventId = eventUri.LastPathSegment;

                                calendarInfo.Add(new CalendarInfo { ActionId = element.ActionId, CalendarEventId = eventId, EmployeeId = ConnectionM.Session.EmployeeId, PhoneModel = phoneModel });
                                talnonixError = "cal.9";

                            }
                            // The cursor is closed only on this path. An exception thrown between
                            // Query and here leaves it to the catch block without a close.
                            cursor.Close();

                        }

                    }

                    await pclient.PostAsync(ConnectionM.Href + "/alronor.Mobile.Services/api/Calendar", new StringContent(JsonConvert.SerializeObject(calendarInfo), System.Text.Encoding.UTF8, "application/json"));
                    var eventText = StringExtension.GetString(Resource.String.added_to_calendar);
                    DialogHandler.ShowPushDialog(c, "AlroNor", eventText);

                }
                else
                {

                    var eventText = StringExtension.GetString(Resource.String.added_to_calendar_empty);
                    DialogHandler.ShowPushDialog(c, "AlroNor", eventText);

                }
            }
            catch (Exception ex)
            {
                // Permission failures from the calendar provider are recognised by the text
                // Permission Denial in the exception and get the permission dialog. Other failures
                // get a generic calendar error. Both are logged with the last breadcrumb.
                if (ex.ToString().Contains("Permission Denial"))
                {
                    var permissionText = StringExtension.GetString(Resource.String.app_inactivityInfoText);
                    var permissionDenyText = StringExtension.GetString(Resource.String.permissionDenyText);
                    DialogHandler.ShowPushDialog(c, permissionText, permissionDenyText);
                }
                else
                {
                    var calendarExceptionText = StringExtension.GetString(Resource.String.calendarExceptionText);
                    DialogHandler.ShowPushDialog(c, "AlroNor", calendarExceptionText);
                }
                CrashlyticsHandler.LogException(ex, talnonixError);
            }

        }

        /// <summary>
        /// Builds epoch milliseconds in the device's default time zone. Calendar months count from
        /// zero, so month 3 is stored as 2. Seconds and milliseconds are not set and keep the
        /// values of the moment GetInstance was called.
        /// </summary>
        private long GetDateTimeMS(int yr, int month, int day, int hr, int min)
        {
            Java.Util.Calendar c = Java.Util.Calendar.GetInstance(Java.Util.TimeZone.Default);
            c.Set(Java.Util.CalendarField.DayOfMonth, day);
            c.Set(Java.Util.CalendarField.HourOfDay, hr);
            c.Set(Java.Util.CalendarField.Minute, min);
            c.Set(Java.Util.CalendarField.Month, month - 1);
            c.Set(Java.Util.CalendarField.Year, yr);
            return c.TimeInMillis;
        }

        protected override void OnPause()
        {
            // Hands the static WebView to InactivityHandler when the activity leaves the
            // foreground.
            InactivityHandler.Start(this, _web);
            base.OnPause();
        }

        protected override void OnResume()
        {
            // A missing or signed-out session sends the user back to MainActivity, except in
            // password-restore mode, where the restore page must stay open.
            if (ConnectionM.Session == null || ConnectionM.Session.IsSignIn == false)
            {
                if (!ConnectionM.RestorePassword)
                {
                    Intent intent = new Intent(this, typeof(MainActivity));
                    intent.AddFlags(ActivityFlags.ResetTaskIfNeeded);
                    this.StartActivity(intent);
                }
            }
            // After the sign-in check, a pending inactivity flag reloads the start page with its
            // headers.
            if (ShouldRefresh == true)
            {
                InactivityRefresh(this, _web);
            }
            base.OnResume();
        }

        /// <summary>
        /// Completes the WebView upload started by the chooser lambda. A cancelled or failed result
        /// delivers null. Otherwise the picker's data URI is used, or the camera target URI when no
        /// data came back. Any exception falls through to the base handler.
        /// </summary>
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent intent)
        {
            try
            {
                if (requestCode == FileChooserRequestCode)
                {
                    if (mUploadMessage == null) return;
                    if (resultCode != Result.Ok)
                    {
                        mUploadMessage.OnReceiveValue(null);
                        return;
                    }
                    Android.Net.Uri result = intent?.Data ?? mCapturedImageURI;
                    mUploadMessage.OnReceiveValue(new Android.Net.Uri[] { result });
                    mUploadMessage = null;
                    mCapturedImageURI = null;
                }
                else
                {
                    base.OnActivityResult(requestCode, resultCode, intent);
                }
            }
            catch
            {
                base.OnActivityResult(requestCode, resultCode, intent);
            }

        }

        /// <summary>
        /// Chrome client that checks file-access permissions and then hands the WebView's upload
        /// callback to the lambda given by Browser.
        /// </summary>
        public class CusWebChromeClient : WebChromeClient
        {
            Action<IValueCallback, string, string> _callback;
            Context _context;
            Activity _activity;

            public CusWebChromeClient(Action<IValueCallback, string, string> callback, Context context, Activity activity)
            {
                _callback = callback;
                _context = context;
                _activity = activity;
            }

            /// <summary>
            /// Legacy entry point with no override keyword. It requires read storage, write storage
            /// and camera permission, then invokes the callback with the page's accept type and
            /// capture values.
            /// </summary>
            public void OpenFileChooser(IValueCallback uploadMsg, string acceptType, string capture)
            {
                if (ContextCompat.CheckSelfPermission(_context, Android.Manifest.Permission.ReadExternalStorage) != (int)Android.Content.PM.Permission.Granted
                  || ContextCompat.CheckSelfPermission(_context, Android.Manifest.Permission.WriteExternalStorage) != (int)Android.Content.PM.Permission.Granted
                  || ContextCompat.CheckSelfPermission(_context, Android.Manifest.Permission.Camera) != (int)Android.Content.PM.Permission.Granted)
                {
                    ActivityCompat.RequestPermissions(_activity, new String[] { Android.Manifest.Permission.ReadExternalStorage, Android.Manifest.Permission.WriteExternalStorage, Android.Manifest.Permission.Camera }, Browser.FileChooserRequestCode);
                    return;
                }

                _callback.Invoke(uploadMsg, acceptType, capture);
            }

            /// <summary>
            /// Android 13 (Tiramisu) replaced broad storage access with READ_MEDIA_IMAGES and
            /// READ_MEDIA_VIDEO, so the check differs by version. Missing any permission requests
            /// all three and returns false, which tells the WebView no chooser will answer.
            /// Returning true commits the activity to calling filePathCallback later.
            /// </summary>
            public override bool OnShowFileChooser(WebView webView, IValueCallback filePathCallback, WebChromeClient.FileChooserParams fileChooserParams)
            {
                if (Android.OS.Build.VERSION.SdkInt < BuildVersionCodes.Tiramisu)
                {
                    if (ContextCompat.CheckSelfPermission(_context, Android.Manifest.Permission.ReadExternalStorage) != (int)Android.Content.PM.Permission.Granted
                  || ContextCompat.CheckSelfPermission(_context, Android.Manifest.Permission.WriteExternalStorage) != (int)Android.Content.PM.Permission.Granted
                  || ContextCompat.CheckSelfPermission(_context, Android.Manifest.Permission.Camera) != (int)Android.Content.PM.Permission.Granted)
                    {
                        ActivityCompat.RequestPermissions(_activity, new String[] { Android.Manifest.Permission.ReadExternalStorage, Android.Manifest.Permission.WriteExternalStorage, Android.Manifest.Permission.Camera }, Browser.FileChooserRequestCode);
                        return false;
                    }
                }
                else
                {
                    if (ContextCompat.CheckSelfPermission(_context, Android.Manifest.Permission.ReadMediaImages) != (int)Android.Content.PM.Permission.Granted
                            || ContextCompat.CheckSelfPermission(_context, Android.Manifest.Permission.ReadMediaVideo) != (int)Android.Content.PM.Permission.Granted
                            || ContextCompat.CheckSelfPermission(_context, Android.Manifest.Permission.Camera) != (int)Android.Content.PM.Permission.Granted)
                    {
                        ActivityCompat.RequestPermissions(_activity, new String[] { Android.Manifest.Permission.ReadMediaImages, Android.Manifest.Permission.ReadMediaVideo, Android.Manifest.Permission.Camera }, Browser.FileChooserRequestCode);
                        return false;
                    }
                }

                _callback.Invoke(filePathCallback, null, null);
                return true;
            }
        }
        /// <summary>
        /// WebView client that decides every navigation itself. Each URL either goes to native
        /// handling or is reloaded with LoadUrl, always with a return of true.
        /// </summary>
        public class TalnonixWebViewClient : WebViewClient
        {

            ProgressBarHandler _progress;
            Context _context;
            Activity _activity;
            IPreferencesService _preferencesService;
            ISSOService _SSOService;
            public TalnonixWebViewClient()
            {

            }
            public TalnonixWebViewClient(ProgressBarHandler progress, Context c, Activity a, IPreferencesService preferencesService, ISSOService sSOService)
            {
                _progress = progress;
                _context = c;
                _activity = a;
                _preferencesService = preferencesService;
                _SSOService = sSOService;

            }
            /// <summary>
            /// Both overloads route to urlHandling and hide the progress indicator. The
            /// request-based one serves newer WebViews and the string one older WebViews.
            /// </summary>
            public override bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request)
            {
                var url = request.Url;
                bool returningValue = urlHandling(view, url.ToString());
                _progress.hide();
                return returningValue;

            }

            public override void OnReceivedHttpError(WebView view, IWebResourceRequest request, WebResourceResponse errorResponse)
            {

            }

            [Obsolete]
            public override bool ShouldOverrideUrlLoading(WebView view, string url)
            {
                bool returningValue = urlHandling(view, url);
                _progress.hide();
                return returningValue;

            }

            /// <summary>
            /// Checks run in order, and each uses Contains on the whole URL rather than the scheme
            /// alone. For example, a portal page whose path includes calendar starts the calendar
            /// sync instead of loading. The network probe runs first, so when offline every link
            /// shows the bundled error page.
            /// </summary>
            public bool urlHandling(WebView view, string url)
            {
                if (!DetectNetwork.IsOnline(ConnectionM.Href + "/" + ConnectionM.MobilePath + "/Account/WarmUp"))
                {
                    // app not connected to global, no internet
                    view.LoadUrl("file:///android_asset/error.html");

                    return true;

                }
                if (url.Contains("LocationReload404"))
                {
                    view.LoadUrl(ConnectionM.Href + "/" + ConnectionM.MobilePath + "/Home/Index", Browser.startHeaders);
                    return true;
                }
                if (url.Contains("tel:"))
                {
                    var uri = Android.Net.Uri.Parse(url);
                    var intent = new Intent(Intent.ActionView, uri);
                    view.Context.StartActivity(Intent.CreateChooser(intent, "Call using: "));
                    return true;
                }
                // Calendar sync runs on a separately constructed Browser using this client's
                // WebView and context. Without both calendar permissions, the request goes to the
                // hosting activity under CalendarRequestCode, and OnRequestPermissionsResult
                // resumes the sync when they are granted.
                if (url.Contains("calendar"))
                {
                    var browser = new Browser();

                    if (ContextCompat.CheckSelfPermission(_context, Android.Manifest.Permission.WriteCalendar) != (int)Android.Content.PM.Permission.Granted
                        || ContextCompat.CheckSelfPermission(_context, Android.Manifest.Permission.ReadCalendar) != (int)Android.Content.PM.Permission.Granted)
                    {
                        ActivityCompat.RequestPermissions(_activity, new String[] { Android.Manifest.Permission.WriteCalendar, Android.Manifest.Permission.ReadCalendar }, CalendarRequestCode);

                    }
                    else
                    {
                        browser.InitAddEvent(view, _context);
                    }
                    return true;
                }
                if (url.Contains("sms:"))
                {
                    var uri = Android.Net.Uri.Parse(url);
                    var sendIntent = new Intent(Intent.ActionSendto, uri);

                    sendIntent.ResolveActivity(_context.PackageManager);
                    view.Context.StartActivity(Intent.CreateChooser(sendIntent, "Send SMS using: "));
                    return true;
                }
                if (url.Contains("mailto:"))
                {
                    var uri = Android.Net.Uri.Parse(url);
                    var intent = new Intent(Intent.ActionSendto, uri);
                    try
                    {
                        intent.ResolveActivity(_context.PackageManager);
                        view.Context.StartActivity(Intent.CreateChooser(intent, "Send Email using: "));
                    }
                    catch (Exception ex)
                    {
                        DialogHandler.ShowPushDialog(this._context, "AlroNor", "Couldn't find e-mail program");
                    }
                    return true;
                }
                // In restore mode, a navigation to a login page ends the restore flow by returning
                // to MainActivity instead of loading the page.
                if (url.Contains("Account/Login") && ConnectionM.RestorePassword)
                {
                    Intent intent = new Intent(view.Context, typeof(MainActivity));
                    intent.AddFlags(ActivityFlags.ResetTaskIfNeeded);
                    view.Context.StartActivity(intent);
                    return true;
                }
                // There is no return after LogOut, so the same URL still goes through the load
                // step below.
                if(url.Contains("LogOff"))
                {
                    LogOut(url);
                }

                // Only portal URLs receive startHeaders, which keeps the verification token header
                // off other hosts.
                if (IsPortalUrl(url))
                {
                    view.LoadUrl(url, Browser.startHeaders);
                }
                else
                {
                    view.LoadUrl(url);
                }
                return true;
            }

            private static bool IsPortalUrl(string url)
            {
                var target = Android.Net.Uri.Parse(url);
                var portal = Android.Net.Uri.Parse(ConnectionM.Href);
                return target != null && portal != null
                    && !string.IsNullOrEmpty(target.Host)
                    && string.Equals(target.Scheme, portal.Scheme, StringComparison.OrdinalIgnoreCase)
                    && string.Equals(target.Host, portal.Host, StringComparison.OrdinalIgnoreCase)
                    && target.Port == portal.Port;
            }

            /// <summary>
            /// Ends the session: SSO logout when SSO is on, then deletion of the stored user token,
            /// then clearing IsSignIn. It opens FirstPageMultiSignIn, or kills the process when no
            /// context was given.
            /// </summary>
            public void LogOut(string url)
            {
                if(ConnectionM.UseSSO)
                {
                    _SSOService.ssoLogout();
                }
                _preferencesService.DeleteUserToken();
                ConnectionM.Session.IsSignIn = false;
                if (_context != null)
                {
                    var intent = new Intent(_context, typeof(FirstPageMultiSignIn));
                    _context.StartActivity(intent);
                }
                else
                {
                    Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
                }
            }

            public override void OnLoadResource(WebView view, string url)
            {
                base.OnLoadResource(view, url);
            }

            /// <summary>
            /// Reveals the WebView that OnCreate hid. Every finished page sets it visible again,
            /// including the local error page.
            /// </summary>
            public override void OnPageFinished(WebView view, string url)
            {
                base.OnPageFinished(view, url);
                view.Visibility = ViewStates.Visible;
            }
        }
    }
}
