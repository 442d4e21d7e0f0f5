/*
 * Starts the app's customer lookup and sends the user on to the right screen. The customer GUID
 * comes from a deep link, the saved "Guid" preference or the entry field. OnCreate first runs any
 * Firebase dynamic link, then picks a path: the entry screen when nothing is saved or a link GUID
 * is waiting; for a signed-in session with intent extras, push fields copied into the session and
 * Browser opened; otherwise CheckCustomer with the saved GUID. CheckCustomer fetches the customer,
 * then either auto-logs in to Browser or records the customer and opens FirstPageMultiSignIn. The
 * static _guidFromLink is shared with OnSuccessListner and FirstPageMultiSignIn.
 */
using Android.App;
using Android.Content;
using Android.Gms.Extensions;
using Android.Gms.Tasks;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Firebase.DynamicLinks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Networking;
using Newtonsoft.Json;
using elraLor.Helpers;
using elraLor.Service;
using elraLor.Services;

namespace elraLor
{

    /// <summary>
    /// Lets http/https links under the /OpenApp/ path open this activity; AutoVerify asks Android
    /// to verify them as app links.
    /// </summary>
    [Activity(MainLauncher = false, Exported = true)]
    [IntentFilter(new string[] { Android.Content.Intent.ActionView }, DataHost = "openapp.example" , AutoVerify = true, DataSchemes = new string[] { "http", "https" }, DataPathPrefix ="/OpenApp/", Categories = new[] {Android.Content.Intent.CategoryDefault,Android.Content.Intent.CategoryBrowsable })]
    public class MainActivity : Activity
    {
        public static Android.Content.Context? AndroidContext { get; private set; }
        // Step label included in the exception thrown from OnCreate and in the Crashlytics log in
        // CheckCustomer.
        private string asivoerror = "start";
        // Written by OnSuccessListner and by SetUpButtonsClickView; FirstPageMultiSignIn sets it
        // to null. While it is non-empty, OnCreate always shows the entry screen.
        public static string _guidFromLink = "";
        // Lets the catch in CheckCustomer know whether the entry layout is loaded, so it sets the
        // layout up only when missing.
        public bool contentViewSet = false;
        readonly IConnectivity _connectivity;
        readonly IAutoLoginService _autoLoginService;
        readonly IPreferencesService _preferencesService;
        readonly IGenericService _genericService;
        readonly ICustomerService _customerService;
        // Created in OnCreate before the try, so CheckCustomer and the catch block can use it.
        ProgressBarHandler? progress;

        public MainActivity()
        {
            _connectivity = ServiceHelper.GetService<IConnectivity>();
            _autoLoginService = ServiceHelper.GetService<IAutoLoginService>();
            _preferencesService = ServiceHelper.GetService<IPreferencesService>();
            _genericService = ServiceHelper.GetService<IGenericService>();
            _customerService = ServiceHelper.GetService<ICustomerService>();
        }

        // Loads the entry layout, runs a GUID from a link straight away, and wires the field and
        // button so a typed GUID goes through CheckCustomer with the error label.
        void SetUpButtonsClickView()
        {
            asivoerror = "4";

            SetContentView(Resource.Layout.activity_main);

            contentViewSet = true;

            asivoerror = "6";
            var signInButton = FindViewById<Button>(Resource.Id.button1);
            asivoerror = "7";
            var errorLabel = FindViewById<TextView>(Resource.Id.valLabel);
            asivoerror = "8";
            var inGUIDField = FindViewById<TextView>(Resource.Id.txtPass);
            asivoerror = "9";

            #region GetGuidFromLink
            if (!string.IsNullOrEmpty(_guidFromLink) || Intent.Data != null)
            {
                // Keeps a GUID already stored by the dynamic-link listener; otherwise it reads the
                // "guid" query parameter, so a link ending in ?guid=abc gives "abc".
                _guidFromLink = string.IsNullOrEmpty(_guidFromLink) ? Intent.Data.GetQueryParameter("guid") : _guidFromLink;

                if (!string.IsNullOrEmpty(_guidFromLink))
                {
                    if (_connectivity.NetworkAccess == NetworkAccess.Internet)
                    {
                        // No label is passed, so a failed lookup clears the saved GUID through
                        // deleteset instead of showing the message.
                        CheckCustomer(_guidFromLink.Replace("\n", ""), errorLabel);
                    }
                    else
                    {
                        DialogHandler.ShowConnectionDialog(this);
                    }
                }
            }
            #endregion

            inGUIDField.ImeOptions = Android.Views.InputMethods.ImeAction.Done;
            inGUIDField.EditorAction += delegate (object? sender, TextView.EditorActionEventArgs e)
            {
                if (e.ActionId == Android.Views.InputMethods.ImeAction.Done)
                {
                    signInButton.PerformClick();
                    e.Handled = true;
                }
            };

            // An empty field only shows the validation label. Newlines are stripped before lookup,
            // and passing the label means a failed lookup shows it rather than deleting
            // preferences.
            signInButton.Click += async (sender, e) =>
            {
                errorLabel.Visibility = ViewStates.Gone;
                asivoerror = "10";
                if (inGUIDField.Text.Length == 0)
                {
                    errorLabel.Visibility = ViewStates.Visible;
                }
                else if (_connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    if (inGUIDField.Text.Contains("\n"))
                    {
                        inGUIDField.Text = inGUIDField.Text.Replace("\n", "");
                    }
                    CheckCustomer(inGUIDField.Text, errorLabel);
                }
                else
                {
                    DialogHandler.ShowConnectionDialog(this);
                }
                asivoerror = "11";
            };

            if (!string.IsNullOrEmpty(_guidFromLink))
            {
                inGUIDField.Text = _guidFromLink.Replace("\n", "");
            }
        }

        // RequestFeature must run before content is set; the progress bar is created outside the
        // try so the catch can hide it.
        protected override async void OnCreate(Bundle bundle)
        {
            asivoerror = "-1";

            Window.RequestFeature(WindowFeatures.NoTitle);

            asivoerror = "ProgressBarHandler";
            progress = new ProgressBarHandler(this);

            try
            {
                asivoerror = "SetLightStatusBar";
                StatusBarHandler.SetLightStatusBar(ActionBar, Window);

                asivoerror = $"base.OnCreate(bundle);";
                base.OnCreate(bundle);

                #region FirebaseDynamicLinks
                asivoerror = "Intent.Data";
                if (Intent.Data != null)
                {
                    asivoerror = "FirebaseDynamicLinks.Instance";
                    // Attaches the success and failure listeners to the lookup; on success
                    // OnSuccessListner may store a GUID in _guidFromLink.
                    await FirebaseDynamicLinks.Instance.GetDynamicLink(Intent.Data)
                         .AddOnSuccessListener(this, new OnSuccessListner(this))
                         .AddOnFailureListener(this, new OnFailureListener(this));
                }
                #endregion

                asivoerror = "retrieveset";
                // Null when no customer has been saved yet.
                var GUIDCookie = Preferences.Get("Guid", null);

                asivoerror = "3";
                // The entry screen is shown when no customer is saved or when a link GUID is
                // waiting.
                if (GUIDCookie == null || !string.IsNullOrEmpty(_guidFromLink))
                {
                    SetUpButtonsClickView();
                }
                else if (Intent.Extras != null )
                {

                    // Extras are compared case-insensitively, so a key "MENU" matches "Menu";
                    // values are copied only into a signed-in session.
                    foreach (string key in Intent.Extras.KeySet())
                    {
                        var value = Intent.Extras.GetString(key);
                        Log.Debug("MainAct", "Key: {0} Value: {1}", key, value);
                        if (ConnectionM.Session != null && ConnectionM.Session.IsSignIn)
                        {
                            if (key.ToLower() == "Menu".ToLower())
                            {
                                ConnectionM.Session.PushMeny = value;
                            }
                            if (key.ToLower() == "AlronorTitle".ToLower())
                            {
                                ConnectionM.Session.PushTitle = value;
                            }
                            if (key.ToLower() == "ObneTiaessage".ToLower())
                            {
                                ConnectionM.Session.PushMessage = value;
                            }
                        }
                    }

                    // A signed-in session goes straight to Browser with the push fields set;
                    // otherwise the saved GUID is checked again.
                    if (ConnectionM.Session != null && ConnectionM.Session.IsSignIn)
                    {
                        Intent intent = new Intent(this, typeof(Browser));
                        StartActivity(intent);
                    }
                    else
                    {
                        if (_connectivity.NetworkAccess == NetworkAccess.Internet)
                        {
                            CheckCustomer(GUIDCookie);
                        }
                        else
                        {
                            DialogHandler.ShowConnectionDialog(this);
                        }
                    }
                }
                else
                {
                    asivoerror = "12";
                    if (_connectivity.NetworkAccess == NetworkAccess.Internet)
                    {
                        CheckCustomer(GUIDCookie);
                    }
                    else
                    {
                        DialogHandler.ShowConnectionDialog(this);
                    }
                    asivoerror = "13";
                }
            }
            catch (Exception e)
            {
                // Clears the stored user token before throwing, so the next launch does not reuse
                // it.
                progress.hide();
                _preferencesService.DeleteUserToken();
                throw new ArgumentException("MainActivity.OnCreate felrad = " + asivoerror, "MainActivity.OnCreate felrad = " + asivoerror + " " + e.InnerException);
            }
        }

        // Blocks on the response body with GetAwaiter().GetResult(), so the whole lookup runs
        // synchronously on the calling thread.
        private void CheckCustomer(string inputGuidStr, TextView? valLabel = null)
        {
            progress.show();
            try
            {
                bool letTheViewBeChanged = true;
                Customer? customer;
                User currentUser;

                if (valLabel != null)
                {
                    valLabel.Visibility = ViewStates.Gone;
                }

                var httpClientRequestResult = _genericService.FetchCustomer(inputGuidStr);

                if (httpClientRequestResult.IsSuccessStatusCode)
                {
                    customer = JsonConvert.DeserializeObject<Customer>(httpClientRequestResult.Content.ReadAsStringAsync().GetAwaiter().GetResult());

                    // The AppGUID must be longer than 8 characters; an 8-character value counts as
                    // not found and falls through to the failure handling.
                    if (customer != null && customer.AppGUID != null && customer.AppGUID.Length > 8)
                    {
                        currentUser = _preferencesService.RetrieveUserTokenLogin();

                        // When UpdateModel accepts the saved user, the sign-in page is skipped and
                        // Browser opens directly.
                        if (_autoLoginService.UpdateModel(customer, currentUser))
                        {
                            Intent intent = new Intent(this, typeof(Browser));
                            StartActivity(intent);
                            progress.hide();
                            Finish();
                            return;
                        }

                        _customerService.setCustomerType(customer, inputGuidStr);

                        var intentResult = new Intent(this, typeof(FirstPageMultiSignIn));
                        // ClearTop removes any activities above an existing FirstPageMultiSignIn
                        // instead of stacking a second one.
                        intentResult.SetFlags(ActivityFlags.ClearTop);
                        StartActivity(intentResult);
                        progress.hide();
                        Finish();
                        letTheViewBeChanged = false;
                    }
                }

                // Still true whenever no valid customer was found. With a label (typed GUID) the
                // message is shown; without one (saved GUID) deleteset clears it, and the
                // restarted MainActivity shows the entry screen.
                if (letTheViewBeChanged)
                {
                    if (valLabel != null)
                    {
                        valLabel.Visibility = ViewStates.Visible;
                    }
                    else
                    {
                        deleteset();
                    }
                    progress.hide();
                }
            }
            catch (Exception ex)
            {
                // Loads the entry screen if it is missing, so the user can retry after the error
                // dialog.
                if (!contentViewSet)
                {
                    SetUpButtonsClickView();
                }
                
                progress.hide();
                CrashlyticsHandler.LogException(ex, asivoerror);
                DialogHandler.ShowPushDialog(this, "Error", "Something went wrong. Please Try again");

            }

        }

        // Starts a new MainActivity without finishing this one.
        protected void deleteset()
        {
            Preferences.Remove("Guid");
            Intent intent = new Intent(this, typeof(MainActivity));
            StartActivity(intent);
        }

        protected override void OnStart()
        {
            base.OnStart();
        }

        protected override void OnResume()
        {
            base.OnResume();
        }

        protected override void OnStop()
        {
            base.OnStop();
        }

    }

    /// <summary>
    /// Success listener for the dynamic-link lookup; it keeps the context it was given.
    /// </summary>
    public class OnSuccessListner : Java.Lang.Object, IOnSuccessListener
    {
        Context _c;

        public OnSuccessListner(Context c)
        {
            _c = c;
        }

        void IOnSuccessListener.OnSuccess(Java.Lang.Object result)
        {
            try
            {
                // The result arrives as a plain Java object and is cast to the dynamic-link data.
                PendingDynamicLinkData data = result.JavaCast<PendingDynamicLinkData>();
                Android.Net.Uri? deepLink = null;
                if (data != null)
                {
                    // A non-empty utm_campaign value is treated as the customer GUID; an empty one
                    // leaves _guidFromLink unchanged.
                    string? campaignVal = data.UtmParameters.GetString("utm_campaign");
                    if (!string.IsNullOrEmpty(campaignVal))
                    {
                        MainActivity._guidFromLink = campaignVal;
                    }
                    Android.Util.Log.Debug("OnSuccess", "Link: {0} Value: {1}", "link", "notnull");
                    deepLink = data.Link;
                    Android.Util.Log.Debug("OnSuccess", $"{deepLink}");
                }
            }
            catch (Exception e)
            {
                // Failures are logged only; the app continues without a link GUID.
                CrashlyticsHandler.LogException(e, "OnSuccessListner.OnSuccess");
            }
        }
    }

}
