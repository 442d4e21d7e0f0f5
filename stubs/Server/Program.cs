// Stand-in for the servers the app talks to: the generic service (customers by code, the customer
// list, the minimum app version) and a customer's own server (its services under
// alronor.Mobile.Services and its mobile web portal under each MobileAppPath). Its data is read
// from data.json; passwords, tokens and dates are checked, and what it issues and records is kept
// in issued.json in its storage folder (SERVER_STORAGE, ./server-storage unless set).
using System.Net;
using System.Text;
using System.Text.Json;
using StandIn.Server;

var server = StandInServer.Start(args.SkipWhile(a => a != "--urls").Skip(1).FirstOrDefault() ?? "http://127.0.0.1:5080", Path.Combine(AppContext.BaseDirectory, "data.json"),
    Environment.GetEnvironmentVariable("SERVER_STORAGE") ?? "server-storage");
Console.WriteLine("Stand-in server on " + server.Url);
server.App.WaitForShutdown();

namespace StandIn.Server
{
    public class Sso
    {
        public string clientId { get; set; }
        public string tenant { get; set; }
        public bool useSSO { get; set; }
        public bool useSSOOnly { get; set; }
    }

    public record Customer
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string AppGUID { get; set; }
        public string Href { get; set; }
        public string FriendlyName { get; set; }
        public string WebProtocol { get; set; }
        public string MobileAppPath { get; set; }
        public string NetCore { get; set; }
        public Sso SSO { get; set; }
    }

    public record User(string UserName, string Password, string Customer, int EmployeeId, string GUID, string FirstName, string LastName);
    public record Action(int ActionId, int EmployeeId, string StoreName, int DaysFromToday, string Start, string End, int Days);
    public record MobileToken(User User, string DeviceId, DateTime ValidTo);
    public record CalendarInfo(int ActionId, string CalendarEventId, int EmployeeId, string PhoneModel);

    public class Data
    {
        public string CustomerListGuid { get; set; }
        public string AppVersionGuid { get; set; }
        public int AndroidVersionMin { get; set; }
        public string IOSVersionMin { get; set; }
        public bool UseNewSSO { get; set; }
        public Dictionary<string, string> PrivacyPolicyLinks { get; set; }
        public List<Customer> Customers { get; set; }
        public List<User> Users { get; set; }
        public List<Action> Actions { get; set; }
    }

    // The bearer tokens, mobile tokens, the phones' calendar event ids and push tokens.
    public class Issued
    {
        public Dictionary<string, User> Bearers { get; set; } = new();
        public Dictionary<string, MobileToken> MobileTokens { get; set; } = new();
        public List<CalendarInfo> CalendarIds { get; set; } = new();
        public Dictionary<string, string> PushTokens { get; set; } = new();
    }

    public class StandInServer
    {
        public Data Data { get; private set; }
        public WebApplication App { get; private set; }
        public string Url => App.Urls.First();
        public Dictionary<string, string> PushTokens => _issued.PushTokens;
        public Dictionary<string, MobileToken> MobileTokens => _issued.MobileTokens;
        Issued _issued;
        readonly Dictionary<string, string> _antiforgery = new();
        readonly Dictionary<string, User> _sessions = new();
        const string Services = "/alronor.Mobile.Services/api";

        public static StandInServer Start(string url, string dataFile, string storage)
        {
            var issuedFile = Path.Combine(Directory.CreateDirectory(storage).FullName, "issued.json");
            var server = new StandInServer
            {
                Data = JsonSerializer.Deserialize<Data>(File.ReadAllText(dataFile)),
                _issued = File.Exists(issuedFile) ? JsonSerializer.Deserialize<Issued>(File.ReadAllText(issuedFile)) : new Issued()
            };
            var builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.UseUrls(url);
            server.App = builder.Build();
            server.App.Use(async (context, next) =>
            {
                await next(context);
                lock (server._issued) File.WriteAllText(issuedFile, JsonSerializer.Serialize(server._issued));
            });
            server.Map(server.App);
            server.App.Start();
            return server;
        }

        static string Token() => Convert.ToHexString(Guid.NewGuid().ToByteArray()).ToLowerInvariant();
        Customer CustomerOf(User user) => Data.Customers.First(c => c.AppGUID == user.Customer);
        User UserNamed(string name) => Data.Users.FirstOrDefault(u => string.Equals(u.UserName, name, StringComparison.OrdinalIgnoreCase));
        User Bearer(HttpRequest r) => _issued.Bearers.GetValueOrDefault(r.Headers.Authorization.ToString().Replace("Bearer ", ""));

        static Customer WithHref(Customer c, HttpRequest r) => c with { Href = $"{r.Scheme}://{r.Host}" };

        object UserInfo(User u) => u == null ? new { IsValid = false } : new
        {
            u.UserName, u.GUID, u.FirstName, u.LastName, IsValid = true, u.EmployeeId,
            JWTToken = Issue(u)
        };

        string Issue(User u)
        {
            var token = Token();
            _issued.Bearers[token] = u;
            return token;
        }

        // The antiforgery cookie and its request token, checked together for customers on NetCore.
        bool AntiforgeryOk(HttpRequest r, User u)
        {
            if (u == null || CustomerOf(u).NetCore != "True") return true;
            var cookie = r.Cookies.FirstOrDefault(c => c.Key.StartsWith(".AspNetCore.Antiforgery."));
            var sent = r.HasFormContentType && r.Form.ContainsKey("__RequestVerificationToken") ? r.Form["__RequestVerificationToken"] : r.Headers["__RequestVerificationToken"];
            return cookie.Value != null && _antiforgery.TryGetValue(cookie.Value, out var token) && sent == token;
        }

        static IResult Page(string title, string body = "") => Results.Content(
            $"<!DOCTYPE html><html><head><title>{WebUtility.HtmlEncode(title)}</title></head><body><h1>{WebUtility.HtmlEncode(title)}</h1>{body}</body></html>", "text/html");

        IResult Home(HttpContext http, string path, User u)
        {
            if (u == null) return Page("Sign-in failed");
            if (!AntiforgeryOk(http.Request, u)) return Page("Antiforgery check failed");
            var session = Token();
            _sessions[session] = u;
            http.Response.Cookies.Append("portal", session, new CookieOptions { Path = "/" });
            return HomePage(path, u);
        }

        static IResult HomePage(string path, User u) => Page($"Home - {u.FirstName} {u.LastName}",
            $"<a href=\"/{path}/Home/Index\">Home</a> <a href=\"tel:+4687000000\">Call the office</a> <a href=\"sms:+4687000000\">Text the office</a>"
            + $" <a href=\"mailto:office@company.example\">Mail the office</a> <a href=\"/{path}/Home/calendar\">Add my shifts to the calendar</a>"
            + $" <a href=\"/{path}/Home/LocationReload404\">Reload</a> <a href=\"/{path}/Account/LogOff\">Sign out</a>"
            + $"<form method=\"post\" action=\"/{path}/Home/Upload\" enctype=\"multipart/form-data\"><input type=\"file\" name=\"file\"></form>");

        User Session(HttpRequest r) => _sessions.GetValueOrDefault(r.Cookies["portal"] ?? "");

        List<object> ActionsOf(User u, string phoneModel) => Data.Actions.Where(a => a.EmployeeId == u.EmployeeId).Select(a =>
        {
            var day = DateTime.Today.AddDays(a.DaysFromToday);
            return (object)new
            {
                a.ActionId, ActionDate = day + TimeSpan.Parse(a.Start), StartTime = day + TimeSpan.Parse(a.Start), EndTime = day + TimeSpan.Parse(a.End),
                a.StoreName, CalendarEventId = _issued.CalendarIds.FirstOrDefault(i => i.EmployeeId == u.EmployeeId && i.PhoneModel == phoneModel && i.ActionId == a.ActionId)?.CalendarEventId, a.Days
            };
        }).ToList();

        void Map(WebApplication app)
        {
            var generic = "/alronor.Mobile.GenericService/api";
            app.MapGet(generic + "/Customers", (string guid, HttpRequest r) =>
                Data.Customers.FirstOrDefault(c => c.AppGUID == guid) is { } c ? Results.Json(WithHref(c, r)) : Results.NotFound());
            app.MapGet(generic + "/Cust", (string guid, HttpRequest r) =>
                guid == Data.CustomerListGuid ? Results.Json(Data.Customers.Select(c => WithHref(c, r))) : Results.NotFound());
            app.MapGet(generic + "/MobileAppVersion", (string guid) =>
                guid == Data.AppVersionGuid ? Results.Json(new { Data.AndroidVersionMin, Data.IOSVersionMin }) : Results.NotFound());

            // The user name and password come in the form body.
            app.MapPost(Services + "/Uc", (string uG, HttpRequest r) =>
                Results.Json(UserInfo(UserNamed(r.Form["uU"]) is { } u && u.Customer == uG && u.Password != null && u.Password == r.Form["uS"] ? u : null)));
            app.MapPost(Services + "/Uc/useSSO", (string uG, HttpRequest r) =>
                Results.Json(UserInfo(UserNamed(r.Form["uU"]) is { } u && u.Customer == uG && CustomerOf(u).SSO?.clientId == r.Form["uS"] ? u : null)));
            app.MapGet(Services + "/Uc/useNewSSO", () => Data.UseNewSSO ? "true" : "false");
            app.MapGet(Services + "/SSO", (string uG) =>
                Data.Customers.FirstOrDefault(c => c.AppGUID == uG) is { } c ? Results.Json(c.SSO ?? new Sso()) : Results.NotFound());
            app.MapGet(Services + "/Calendar", (int employeeId, string phoneModel, HttpRequest r) =>
                Bearer(r) is { } u && u.EmployeeId == employeeId ? Results.Json(ActionsOf(u, phoneModel)) : Results.Unauthorized());
            app.MapGet(Services + "/Calendar/GetSSO", (string userName, string phoneModel, HttpRequest r) =>
                Bearer(r) is { } u && string.Equals(u.UserName, userName, StringComparison.OrdinalIgnoreCase) ? Results.Json(ActionsOf(u, phoneModel)) : Results.Unauthorized());
            // The phone's event id for each action it added; an id with no action was removed.
            app.MapPost(Services + "/Calendar", (List<CalendarInfo> infos, HttpRequest r) =>
            {
                if (Bearer(r) is not { } u) return Results.Unauthorized();
                foreach (var info in infos.Where(i => i.EmployeeId == u.EmployeeId))
                {
                    _issued.CalendarIds.RemoveAll(i => i.EmployeeId == u.EmployeeId && i.PhoneModel == info.PhoneModel
                        && (info.ActionId != 0 ? i.ActionId == info.ActionId : i.CalendarEventId == info.CalendarEventId));
                    if (info.ActionId != 0) _issued.CalendarIds.Add(info);
                }
                return Results.Ok();
            });
            app.MapGet(Services + "/LogU", (string deviceType, string tokenStr, string uG, HttpRequest r) =>
            {
                if (Bearer(r) is not { } u || u.GUID != uG) return Results.Unauthorized();
                PushTokens[uG] = tokenStr;
                return Results.Ok();
            });

            var web = app.MapGroup("/{path}").AddEndpointFilter(async (context, next) =>
                Data.Customers.Any(c => c.MobileAppPath == (string)context.HttpContext.Request.RouteValues["path"]) ? await next(context) : Results.NotFound());
            web.MapGet("/Account/WarmUp", () => "OK");
            web.MapGet("/Account/GetPrivacyPolicyLink", (string path) =>
                Data.PrivacyPolicyLinks.TryGetValue(path, out var link) ? Results.Json(new { PrivacyPolicyLink = link }) : Results.NotFound());
            web.MapGet("/Account/LoginToken", (HttpContext http) =>
            {
                string cookie = Token(), token = Token();
                _antiforgery[cookie] = token;
                http.Response.Cookies.Append(".AspNetCore.Antiforgery." + Token()[..11], cookie, new CookieOptions { Path = "/", HttpOnly = true });
                return Page("Sign in", $"<form method=\"post\"><input name=\"__RequestVerificationToken\" type=\"hidden\" value=\"{token}\" /></form>");
            });
            web.MapGet("/Account/LogOff", (HttpContext http) =>
            {
                _sessions.Remove(http.Request.Cookies["portal"] ?? "");
                http.Response.Cookies.Delete("portal", new CookieOptions { Path = "/" });
                return Page("Signed out");
            });
            web.MapPost("/Account/CreateMobileToken", (string uS, string dId, bool delete, HttpRequest r) =>
            {
                var u = UserNamed(uS);
                if (u == null || !AntiforgeryOk(r, u)) return Results.BadRequest();
                foreach (var old in MobileTokens.Where(t => t.Value.User == u && t.Value.DeviceId == dId).ToList()) MobileTokens.Remove(old.Key);
                if (delete) return Results.Ok();
                var token = new MobileToken(u, dId, DateTime.Today.AddDays(30));
                var key = Token();
                MobileTokens[key] = token;
                return Results.Json(new { UserId = u.GUID, ValidTo = token.ValidTo.ToString("yyyy-MM-ddTHH:mm:ss"), Token = key, DeviceId = dId, u.UserName });
            });
            web.MapGet("/Account/MobileIsValid", (string uS, string tk, string dId) =>
            {
                if (!MobileTokens.TryGetValue(tk ?? "", out var t) || t.User != UserNamed(uS) || t.DeviceId != dId || t.ValidTo < DateTime.Today)
                    return Results.Json(new { IsValid = false });
                return Results.Json(new { t.User.UserName, t.User.GUID, IsValid = true, t.User.EmployeeId, DeviceId = dId, Token = tk, ValidTo = t.ValidTo.ToString("yyyy-MM-ddTHH:mm:ss"), UserId = t.User.GUID });
            });
            web.MapPost("/Account/LoginApp", (string path, HttpContext http) =>
                Home(http, path, UserNamed(http.Request.Form["userN"]) is { } u && u.Password != null && u.Password == http.Request.Form["userP"] ? u : null));
            web.MapGet("/Account/LoginApp2", (string path, string uS, string tk, string dId, HttpContext http) =>
                Home(http, path, MobileTokens.TryGetValue(tk ?? "", out var t) && t.User == UserNamed(uS) && t.DeviceId == dId && t.ValidTo >= DateTime.Today ? t.User : null));
            // The identity platform's token names the account and the client id it was issued for.
            web.MapGet("/Account/LoginAppSSO", (string path, string tk, HttpContext http) =>
            {
                var claims = Encoding.UTF8.GetString(Convert.FromBase64String(tk ?? "")).Split('|');
                var u = UserNamed(claims[0]);
                return Home(http, path, claims.Length == 2 && u != null && CustomerOf(u).SSO?.clientId == claims[1] ? u : null);
            });
            web.MapGet("/Home/Index", (string path, HttpRequest r) =>
                Session(r) is not { } u ? Page("Not signed in") : AntiforgeryOk(r, u) ? HomePage(path, u) : Page("Antiforgery check failed"));
            web.MapPost("/Home/Upload", (string path, HttpRequest r) =>
            {
                if (Session(r) is null) return Page("Not signed in");
                var file = r.Form.Files["file"];
                return Page($"Uploaded {file.FileName} ({file.Length} bytes)", $"<a href=\"/{path}/Home/Index\">Home</a>");
            }).DisableAntiforgery();
            app.MapGet("/Login/Restore", (string mobilePath) =>
                Page("Restore password", $"<p>A link to choose a new password is sent to your e-mail.</p><a href=\"{WebUtility.HtmlEncode(mobilePath)}/Account/Login\">Back to sign-in</a>"));
        }
    }
}
