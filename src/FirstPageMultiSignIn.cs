/*
 * Shows the sign-in screen for a customer and sends a successful login on to the Browser activity.
 * OnCreate clears the static login flags in ConnectionM and loads the saved session to decide
 * admin status. An admin gets a customer picker; anyone else gets SSO and/or username-and-password
 * controls, depending on ConnectionM.UseSSO and UseSSOOnly. Choosing a picker entry copies that
 * customer's fields into the static ConnectionM, which SSOSettings and checkUser read later. Both
 * password and SSO logins end in checkUser, which asks the user service and opens Browser on
 * success. talnonixError holds the label of the last step reached and is reported when OnCreate
 * fails.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Identity.Client;
using Microsoft.Maui.Networking;
using System.Net.Http;
using elraLor.Helpers;
using elraLor.Service;
using elraLor.Services;

namespace elraLor
{
    [Activity(Label = "")]
    public class FirstPageMultiSignIn : Activity
    {

        /// <summary>
        /// Set in the constructor, so it always refers to the most recently constructed instance.
        /// </summary>
        public static Context Context;
        /// <summary>
        /// Assigned only in spinner_ItemSelected and passed to the user service by checkUser, so it
        /// stays null on the non-admin path.
        /// </summary>
        Customer _cust;
        /// <summary>
        /// Scopes requested from SignInSSOAsync.
        /// </summary>
        readonly string[] Scopes = { "openid" };
        /// <summary>
        /// Filled by loadListOfCustomer; index i here matches picker position i + 1.
        /// </summary>
        List<Customer> pickerCustomers = new List<Customer>();
        /// <summary>
        /// Passed to the user service by checkUser; set to true only in the admin branch of
        /// OnCreate.
        /// </summary>
        bool isAdmin;
        /// <summary>
        /// Step label, overwritten as OnCreate and the setup methods progress; the catch in
        /// OnCreate reports whichever label was set last.
        /// </summary>
        private string talnonixError = "FirstPageMultiStart";
        public IPublicClientApplication publicClientApplication;
        readonly ISSOService _SSOService;
        readonly IUserService _userService;
        readonly IConnectivity _connectivity;
        readonly IPrivacyPolicyService _privacyPolicyService;
        readonly IPreferencesService _preferencesService;
        readonly ICustomerService _customerService;

        /// <summary>
        /// Resolves every service through ServiceHelper when Android creates the activity, before
        /// OnCreate runs.
        /// </summary>
        public FirstPageMultiSignIn()
        {
            Context = this;
            _SSOService = ServiceHelper.GetService<ISSOService>();
            _preferencesService = ServiceHelper.GetService<IPreferencesService>();
            _userService = ServiceHelper.GetService<IUserService>();
            _connectivity = ServiceHelper.GetService<IConnectivity>();
            _privacyPolicyService = ServiceHelper.GetService<IPrivacyPolicyService>();
            _customerService = ServiceHelper.GetService<ICustomerService>();
        }

        protected override async void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                // Android requires the window feature to be requested before any content view is
                // set, so this stays ahead of SetContentView.
                talnonixError = @"Window.RequestFeature(WindowFeatures.NoTitle);";
                Window.RequestFeature(WindowFeatures.NoTitle);

                // Resets the static mode flags to false each time this screen is created;
                // RestorePassword_Click sets one of them again before opening Browser.
                ConnectionM.ConnectingSSO = false;
                ConnectionM.RestorePassword = false;
                ConnectionM.AutoLogin = false;

                talnonixError = @"SetLightStatusBar(ActionBar, Window);";
                StatusBarHandler.SetLightStatusBar(ActionBar, Window);

                talnonixError = @"base.OnCreate(savedInstanceState);";
                base.OnCreate(savedInstanceState);

                // Set to null so that on a later visit MainActivity uses the saved "Guid"
                // preference instead of reusing a link GUID; its checks use IsNullOrEmpty, so null
                // counts as empty there.
                MainActivity._guidFromLink = null;

                talnonixError = @"RetrieveAlroNorObject";
                // May be null when nothing is saved; the check below guards that case.
                var savedAlronor = _preferencesService.RetrieveAlroNorObject();

                talnonixError = @"ConnectionM.Session ??= new Alronor();";
                // Makes sure ConnectionM.Session exists before the IsAdmin checks and assignments
                // below.
                ConnectionM.Session ??= new Alronor();

                // The && binds first, so this reads (savedAlronor != null && savedAlronor.IsAdmin) || isAdmin.
                if (savedAlronor != null && savedAlronor.IsAdmin || isAdmin)
                {
                    ConnectionM.Session.IsAdmin = true;
                }

                talnonixError = @"Resource.Layout.FirstPageMultiSignIn";
                SetContentView(Resource.Layout.FirstPageMultiSignIn);

                talnonixError = @"FindViewById<Button>(Resource.Id.goBackToGuid);";
                Button goBackButton = FindViewById<Button>(Resource.Id.goBackToGuid);

                talnonixError = @"GoBackButton";
                goBackButton.Click += new System.EventHandler(showAlertDialog);

                talnonixError = @"ConnectionM.UseSSO";

                // One-shot flag: it is cleared before the dialog is shown, so the message appears
                // only once.
                if (ConnectionM.AlroNorInfoMissing)
                {
                    ConnectionM.AlroNorInfoMissing = false;
                    DialogHandler.ShowPushDialog(Context, "Login Error", "Can't find user info, please try logging in again.");
                }

                if (ConnectionM.Session.IsAdmin)
                {
                    SetUpViewButtonsAndInputs();

                    if (ConnectionM.Session.IsAdmin)
                    {
                        // Recorded so that later checkUser calls pass admin status to the user
                        // service.
                        isAdmin = true;
                        talnonixError = @"F5";
                        var spinner = FindViewById<Spinner>(Resource.Id.spinner);
                        talnonixError = @"spinner.ItemSelected +=";

                        // Fills pickerCustomers and returns the picker labels. spinner_ItemSelected
                        // reads pickerCustomers[position - 1], so picker position 0 selects no
                        // customer.
                        string[] items = _customerService.loadListOfCustomer(pickerCustomers);

                        // When the list is empty the spinner gets no adapter, but the handler is
                        // still attached and the spinner is still made visible.
                        if (items.Length > 0)
                        {
                            var adapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleSpinnerItem, items);
                            adapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
                            spinner.Adapter = adapter;
                        }
                        talnonixError = @"F6";
                        spinner.ItemSelected += new EventHandler<AdapterView.ItemSelectedEventArgs>(spinner_ItemSelected);

                        spinner.Visibility = ViewStates.Visible;
                    }
                }
                else
                {
                    // SSOConfig is called only when a customer Href is already known.
                    if (!string.IsNullOrEmpty(ConnectionM.Href))
                    {
                        _SSOService.SSOConfig();
                    }

                    if (ConnectionM.UseSSO)
                    {
                        talnonixError = @"await SSOSettings();";
                        // Passes !UseSSOOnly as AcquireTokenOnly, so an SSO-only customer requests
                        // a full sign-in (false). The await finishes before the SSO button is
                        // shown.
                        await SSOSettings(!ConnectionM.UseSSOOnly);

                        talnonixError = @"Setupimagebutton sso";
                        var SSObtn = FindViewById<ImageButton>(Resource.Id.btnSSO);
                        SSObtn.Visibility = ViewStates.Visible;
                        // Removing the handler before adding it keeps a single subscription if
                        // this code runs again.
                        SSObtn.Click -= SSObtnClick;
                        SSObtn.Click += SSObtnClick;

                        talnonixError = @"ConnectionM.UseSSOOnly - SetUpViewButtonsAndInputs ";
                        if(!ConnectionM.UseSSOOnly)
                        {
                            SetUpViewButtonsAndInputs();
                        }
                        else
                        {
                            // SSO-only customers get only the SSO button; the password controls
                            // are never set up.
                            return;
                        }
                    }
                    else
                    {
                        SetUpViewButtonsAndInputs();
                    }
                }
            }
            catch (Exception e)
            {
                // The original exception goes to Crashlytics with the step label. The thrown
                // ArgumentException carries that label in its message and the original's
                // InnerException text in its parameter name.
                ArgumentException exception = new ArgumentException("FirstPageMulti.OnCreate felrad = " + talnonixError, "FirstPageMulti.OnCreate felrad " + talnonixError + " " + e.InnerException);
                CrashlyticsHandler.LogException(e, talnonixError);
                throw exception;
            }
        }

        /// <summary>
        /// Shows the username and password controls, wires their handlers and pre-fills the
        /// username from the saved login. restorePassLabel is made invisible here because checkUser
        /// uses it as the wrong-credentials message.
        /// </summary>
        private void SetUpViewButtonsAndInputs()
        {
            talnonixError = "retrieveset";

            LoginUser loginusercookie = _preferencesService.retrievesLogin();

            talnonixError = @"SetUpViewButtonsAndInput";

            LinearLayout rememberMeLayout = FindViewById<LinearLayout>(Resource.Id.linear);
            EditText passwordText = FindViewById<EditText>(Resource.Id.txtPass);
            EditText userNameText = FindViewById<EditText>(Resource.Id.txtUser);
            TextView restorePassLabel = FindViewById<TextView>(Resource.Id.restorePassLabel);
            TextView RestorePasswdLink = FindViewById<TextView>(Resource.Id.RestorePasswdLink);
            TextView PrivacyPolicyLink = FindViewById<TextView>(Resource.Id.PrivacyPolicyLink);
            Button signInButton = FindViewById<Button>(Resource.Id.button1);

            talnonixError = @"SetUpVisibility";

            RestorePasswdLink.Visibility = ViewStates.Visible;
            restorePassLabel.Visibility = ViewStates.Invisible;
            passwordText.Visibility = ViewStates.Visible;
            userNameText.Visibility = ViewStates.Visible;
            // Pressing Done in the password field goes to HandleEditorAction, which clicks the
            // sign-in button.
            passwordText.ImeOptions = Android.Views.InputMethods.ImeAction.Done;
            passwordText.EditorAction += HandleEditorAction;
            rememberMeLayout.Visibility = ViewStates.Visible;
            PrivacyPolicyLink.Visibility = ViewStates.Visible;
            signInButton.Visibility = ViewStates.Visible;

            talnonixError = @"SetUpClick";
            signInButton.Click += signInBt;
            RestorePasswdLink.Click += RestorePassword_Click;
            PrivacyPolicyLink.Click += PrivacyPolicy_Click;
            talnonixError = @"setusername to loginusername";
            // Leaves the username field untouched when no name was saved.
            if (!string.IsNullOrEmpty(loginusercookie.UserName))
                userNameText.Text = loginusercookie.UserName;
        }

        /// <summary>
        /// The flag is in ConnectionM before Browser starts; OnCreate sets it back to false the
        /// next time this screen is created.
        /// </summary>
        private void RestorePassword_Click(object sender, System.EventArgs e)
        {
            ConnectionM.RestorePassword = true;
            var browser = new Intent(this, typeof(Browser));
            StartActivity(browser);
        }

        /// <summary>
        /// Handled starts false so other editor actions keep their default behavior. Done triggers
        /// button1's click, which runs signInBt. Any exception here is swallowed.
        /// </summary>
        void HandleEditorAction(object sender, TextView.EditorActionEventArgs e)
        {
            e.Handled = false;
            try
            {
                if (e.ActionId == Android.Views.InputMethods.ImeAction.Done)
                {
                    var button1 = FindViewById<Button>(Resource.Id.button1);
                    button1.PerformClick();
                    e.Handled = true;
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Hands the result to MSAL's continuation helper so an interactive sign-in started from
        /// this activity can complete.
        /// </summary>
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            AuthenticationContinuationHelper.SetAuthenticationContinuationEventArgs(requestCode, resultCode, data);
        }

        /// <summary>
        /// Configures the SSO service and signs in. A null result does nothing. Otherwise the
        /// server is asked whether it supports the new SSO: if it does, checkUser runs with the
        /// account name, using ConnectionM.ClientId in the password slot and useSSO true; if not,
        /// Browser opens and this activity finishes.
        /// </summary>
        private async Task SSOSettings(bool AcquireTokenOnly = false)
        {

            _SSOService.SSOSettings();
            

            var authResult = await _SSOService.SignInSSOAsync(Scopes, AcquireTokenOnly);

            if (authResult != null)
            {
                // The URL is built from ConnectionM.Href, so it relies on the customer fields
                // being set beforehand.
                if (await DoesUrlExistAsync($"{ConnectionM.Href}/alronor.Mobile.Services/api/Uc/useNewSSO?exists=true"))
                {
                    checkUser(authResult.Account.Username, ConnectionM.ClientId, true);
                }
                else
                {
                    var browser = new Intent(this, typeof(Browser));
                    StartActivity(browser);
                    // Finish removes this sign-in screen, so going back does not return to it.
                    Finish();
                }
            }
        }
        /// <summary>
        /// Returns true only when the body is "true" in any letter case, for example "True". A
        /// failed, timed out or cancelled request gives false.
        /// </summary>
        public async Task<bool> DoesUrlExistAsync(string url)
        {
            try
            {
                // The status code is not checked; only the body text decides the result, so an
                // error page whose body is not "true" gives false.
                var client = HttpClientHelper.GetClient();
                var response = await client.GetAsync(url);
                var content = await response.Content.ReadAsStringAsync();
                var results = content.ToLower() == "true";
                return results;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Position 0 is ignored. For example, position 3 loads pickerCustomers[2] into ConnectionM
        /// and then sets up SSO and the login controls for that customer.
        /// </summary>
        private async void spinner_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {

            // Position 0 is the placeholder entry; this guard also stops pickerCustomers[-1] from
            // being read.
            if (e.Position > 0)
            {
                int j = e.Position - 1;
                Customer cust = pickerCustomers[j];

                // These static fields are what SSOSettings (through Href) and the user service see
                // for the chosen customer.
                ConnectionM.Href = cust.Href;
                ConnectionM.GUID = cust.AppGUID;
                ConnectionM.Path = cust.Name;
                ConnectionM.MobilePath = cust.MobileAppPath;
                ConnectionM.NetCore = cust.NetCore;
                _cust = cust;
                // Stored under "Guid", the key MainActivity reads at startup and goBackToGuid
                // removes.
                Preferences.Set(@"Guid", ConnectionM.GUID);

                if (!string.IsNullOrEmpty(ConnectionM.Href))
                {
                    _SSOService.SSOConfig();
                }

                if (ConnectionM.UseSSO)
                {
                    await SSOSettings(!ConnectionM.UseSSOOnly);
                    var SSObtn = FindViewById<ImageButton>(Resource.Id.btnSSO);
                    SSObtn.Visibility = ViewStates.Visible;
                    SSObtn.Click -= SSObtnClick;
                    SSObtn.Click += SSObtnClick;
                }

                // The saved name is used only if it was saved for this same customer: signInBt
                // stores ConnectionM.Path as App. For example, a saved App "A" with customer Name
                // "B" takes the else branch, which shows the Remember-me checkbox and hides the
                // restore link.
                LoginUser userinfo = _preferencesService.retrievesLogin();
                if (userinfo != null && userinfo.UserName != null && userinfo.App != null && userinfo.App == ConnectionM.Path)
                {

                    FindViewById<TextView>(Resource.Id.restorePassLabel).Visibility = ViewStates.Invisible;
                    EditText userNameText = FindViewById<EditText>(Resource.Id.txtUser);
                    userNameText.Visibility = ViewStates.Visible;
                    userNameText.Text = userinfo.UserName;

                    FindViewById<EditText>(Resource.Id.txtPass).Visibility = ViewStates.Visible;
                    FindViewById<Button>(Resource.Id.button1).Visibility = ViewStates.Visible;
                }
                else
                {
                    talnonixError = @"spinner_ItemSelected";
                    FindViewById<CheckBox>(Resource.Id.checkBox2).Visibility = ViewStates.Visible;

                    FindViewById<TextView>(Resource.Id.restorePassLabel).Visibility = ViewStates.Invisible;
                    FindViewById<TextView>(Resource.Id.RestorePasswdLink).Visibility = ViewStates.Invisible;

                    FindViewById<EditText>(Resource.Id.txtUser).Visibility = ViewStates.Visible;
                    FindViewById<EditText>(Resource.Id.txtPass).Visibility = ViewStates.Visible;
                    FindViewById<Button>(Resource.Id.button1).Visibility = ViewStates.Visible;
                }

                // Only this mobile path gets the restore-password link back after the else branch
                // hid it.
                if (ConnectionM.MobilePath == "alronor.Mobile.EmployeeAppV2")
                {
                    var restorePasswdLink = FindViewById<TextView>(Resource.Id.RestorePasswdLink);
                    restorePasswdLink.Visibility = ViewStates.Visible;
                    restorePasswdLink.Click -= RestorePassword_Click;
                    restorePasswdLink.Click += RestorePassword_Click;
                }

                var privacyPolicyLink = FindViewById<TextView>(Resource.Id.PrivacyPolicyLink);
                privacyPolicyLink.Visibility = ViewStates.Visible;
                // Removing before adding keeps one subscription when the user changes the picker
                // selection several times.
                privacyPolicyLink.Click -= PrivacyPolicy_Click;
                privacyPolicyLink.Click += PrivacyPolicy_Click;
            }
        }

        /// <summary>
        /// The SSO button always asks for a full sign-in, unlike the automatic call in OnCreate.
        /// </summary>
        private async void SSObtnClick(object sender, EventArgs e)
        {
            await SSOSettings(AcquireTokenOnly: false);
        }

        /// <summary>
        /// Trims both inputs, so " user1 " is sent as "user1". With Remember-me checked, the
        /// username is saved together with the current customer's Path; spinner_ItemSelected later
        /// compares against that Path.
        /// </summary>
        void signInBt(object sender, EventArgs e)
        {
            EditText userNameText = FindViewById<EditText>(Resource.Id.txtUser);
            EditText passWordText = FindViewById<EditText>(Resource.Id.txtPass);

            CheckBox rememberMe = FindViewById<CheckBox>(Resource.Id.checkBox2);
            String userName = userNameText.Text.Trim();
            String password = passWordText.Text.Trim();
            talnonixError = "signInBt";
            if (rememberMe.Checked == true)
            {
                ConnectionM.RememberMe = true;
                _preferencesService.saveLogin(userName, ConnectionM.Path);
                talnonixError = "signInBt saveLogin";
            }
            else
            {
                ConnectionM.RememberMe = false;
            }

            checkUser(userName, password);
        }

        /// <summary>
        /// Offline, only the connection dialog is shown and the user service is never called.
        /// Online, the service call runs synchronously on the UI thread. Success opens Browser
        /// without finishing this activity; failure shows the wrong-credentials label.
        /// </summary>
        private void checkUser(string userName, string password, bool useSSO = false)
        {
            if (_connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                TextView wrongMessageLabel = FindViewById<TextView>(Resource.Id.restorePassLabel);
                wrongMessageLabel.Visibility = ViewStates.Invisible;
                if (_userService.checkUser(userName, password, _cust, isAdmin, useSSO))
                {
                    Intent intent = new Intent(this, typeof(Browser));
                    StartActivity(intent);
                }
                else
                {
                    wrongMessageLabel.Visibility = ViewStates.Visible;
                }
            }
            else
            {
                DialogHandler.ShowConnectionDialog(this);
            }
        }

        /// <summary>
        /// Confirmation before leaving this customer. OK clears the saved customer through
        /// goBackToGuid; Cancel only disposes the builder.
        /// </summary>
        private void showAlertDialog(object sender, EventArgs e)
        {
            Android.App.AlertDialog.Builder builder = new Android.App.AlertDialog.Builder(this);

            builder.SetTitle(Resource.String.alronor_app_needs_correct_URL_new);
            builder.SetMessage(Resource.String.alronor_app_needs_correct_URL_new_sub);
            builder.SetCancelable(true);
            builder.SetPositiveButton("OK", delegate { goBackToGuid(sender, e); });
            builder.SetNegativeButton(Resource.String.Cancel, delegate { builder.Dispose(); });
            builder.SetIcon(Resource.Drawable.Icon);
            builder.Show();
        }

        /// <summary>
        /// With "Guid" removed, MainActivity.OnCreate reads a null saved GUID and shows the GUID
        /// entry screen. Removing "IsAdmin" clears the saved admin status as well.
        /// </summary>
        private void goBackToGuid(object sender, EventArgs e)
        {
            Preferences.Remove("Guid");
            Preferences.Remove("IsAdmin");
            var intent = new Intent(this, typeof(MainActivity));
            StartActivity(intent);
            Finish();
        }

        private void PrivacyPolicy_Click(object sender, EventArgs e)
        {
            _privacyPolicyService.GetPrivacyPolicyLink();
        }

    }
}
