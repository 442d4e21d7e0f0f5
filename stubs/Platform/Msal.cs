// Stand-in for MSAL's Android sign-in (Microsoft.Identity.Client), whose served package is the
// net8.0 build without it. Interactive sign-in asks the phone, where the person types the account
// to sign in as or cancels; the phone hands the answer back to the parent activity's
// OnActivityResult, which passes it on through AuthenticationContinuationHelper. Accounts stay in
// the phone's storage per client id. The access token carries the account and the client id.
using Android.App;
using Android.Content;
using StandIn;

namespace Microsoft.Identity.Client
{
    public interface IAccount
    {
        string Username { get; }
    }

    public class MsalException : Exception
    {
        public MsalException(string errorCode, string message) : base(message) { ErrorCode = errorCode; }
        public string ErrorCode { get; }
    }

    public class MsalUiRequiredException : MsalException
    {
        public MsalUiRequiredException(string errorCode, string message) : base(errorCode, message) { }
    }

    public class MsalClientException : MsalException
    {
        public MsalClientException(string errorCode, string message) : base(errorCode, message) { }
    }

    public class AuthenticationResult
    {
        public AuthenticationResult(string accessToken, IAccount account)
        {
            AccessToken = accessToken;
            Account = account;
        }
        public string AccessToken { get; }
        public IAccount Account { get; }
    }

    record Account(string Username) : IAccount;

    public interface IPublicClientApplication
    {
        Task<IEnumerable<IAccount>> GetAccountsAsync();
        AcquireTokenSilentParameterBuilder AcquireTokenSilent(IEnumerable<string> scopes, IAccount account);
        AcquireTokenInteractiveParameterBuilder AcquireTokenInteractive(IEnumerable<string> scopes);
        Task RemoveAsync(IAccount account);
    }

    public class PublicClientApplicationBuilder
    {
        string _clientId;
        PublicClientApplicationBuilder(string clientId) { _clientId = clientId; }
        public static PublicClientApplicationBuilder Create(string clientId) => new(clientId);
        /// <summary>
        /// The tenant and redirect uri are ignored here; MSAL uses them to choose the authority and
        /// the reply address for sign-in.
        /// </summary>
        public PublicClientApplicationBuilder WithTenantId(string tenantId) => this;
        public PublicClientApplicationBuilder WithRedirectUri(string redirectUri) => this;
        public PublicClientApplicationBuilder WithClientId(string clientId) { _clientId = clientId; return this; }
        public IPublicClientApplication Build() => new PublicClientApplication(_clientId);
    }

    class PublicClientApplication : IPublicClientApplication
    {
        readonly string _clientId;
        public PublicClientApplication(string clientId) { _clientId = clientId; }
        List<string> Accounts => Device.Current.Accounts.TryGetValue(_clientId, out var a) ? a : Device.Current.Accounts[_clientId] = new();

        internal AuthenticationResult SignedIn(string account)
        {
            if (!Accounts.Contains(account)) Accounts.Add(account);
            Device.Current.SaveAccounts();
            var token = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(account + "|" + _clientId));
            return new AuthenticationResult(token, new Account(account));
        }

        public Task<IEnumerable<IAccount>> GetAccountsAsync() => Task.FromResult<IEnumerable<IAccount>>(Accounts.Select(a => new Account(a)).ToList());
        public AcquireTokenSilentParameterBuilder AcquireTokenSilent(IEnumerable<string> scopes, IAccount account) => new(this, account);
        public AcquireTokenInteractiveParameterBuilder AcquireTokenInteractive(IEnumerable<string> scopes) => new(this);
        public Task RemoveAsync(IAccount account)
        {
            Accounts.Remove(account.Username);
            Device.Current.SaveAccounts();
            return Task.CompletedTask;
        }
    }

    public class AcquireTokenSilentParameterBuilder
    {
        readonly PublicClientApplication _app;
        readonly IAccount _account;
        internal AcquireTokenSilentParameterBuilder(PublicClientApplication app, IAccount account) { _app = app; _account = account; }
        /// <summary>
        /// Any non-null account succeeds here, and SignedIn adds it if it isn't stored yet; the
        /// scopes are ignored too. MSAL instead needs a cached or refreshable token for that
        /// account and throws MsalUiRequiredException without one.
        /// </summary>
        public Task<AuthenticationResult> ExecuteAsync() => _account == null
            ? Task.FromException<AuthenticationResult>(new MsalUiRequiredException("user_null", "No account or login hint was passed to the AcquireTokenSilent call."))
            : Task.FromResult(_app.SignedIn(_account.Username));
    }

    public class AcquireTokenInteractiveParameterBuilder
    {
        readonly PublicClientApplication _app;
        Activity _parent;
        internal AcquireTokenInteractiveParameterBuilder(PublicClientApplication app) { _app = app; }
        /// <summary>
        /// Ignored here; MSAL uses this flag to choose between the embedded web view and the system
        /// browser.
        /// </summary>
        public AcquireTokenInteractiveParameterBuilder WithUseEmbeddedWebView(bool useEmbeddedWebView) => this;
        public AcquireTokenInteractiveParameterBuilder WithParentActivityOrWindow(Activity activity) { _parent = activity; return this; }
        public Task<AuthenticationResult> ExecuteAsync()
        {
            AuthenticationContinuationHelper.Pending = new TaskCompletionSource<AuthenticationResult>();
            AuthenticationContinuationHelper.App = _app;
            Device.Current.AskSignIn(_parent, AuthenticationContinuationHelper.RequestCode);
            return AuthenticationContinuationHelper.Pending.Task;
        }
    }

    public static class AuthenticationContinuationHelper
    {
        internal const int RequestCode = 1001;
        internal static TaskCompletionSource<AuthenticationResult> Pending;
        internal static PublicClientApplication App;

        public static bool SetAuthenticationContinuationEventArgs(int requestCode, Result resultCode, Intent data)
        {
            if (requestCode != RequestCode || Pending == null) return false;
            var pending = Pending;
            Pending = null;
            if (resultCode == Result.Ok) pending.SetResult(App.SignedIn(data.Extras.GetString("account")));
            else pending.SetException(new MsalClientException("authentication_canceled", "User canceled authentication."));
            return true;
        }
    }
}
