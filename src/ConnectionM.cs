/*
 * Keeps connection, login and single sign-on settings in static properties that any code in the
 * process can read or overwrite. Nothing here synchronises access or resets values.
 * CrashlyticsHandler reads several of them, including Session, whenever it logs a crash.
 */
using Microsoft.Identity.Client;

namespace elraLor;

public static class ConnectionM
{
    public static string? Href { get; set; }
    public static string? GUID { get; set; }
    public static string? Path { get; set; }
    public static string? token { get; set; }
    public static string? MobilePath { get; set; }
    /// <summary>
    /// This is null until it is assigned, which is why the crash logger checks it before reading
    /// UserName.
    /// </summary>
    public static Alronor? Session { get; set; }
    public static string? GUIDFromLink { get; set; }
    public static bool RestorePassword { get; set; }
    public static bool AutoLogin { get; set; }
    public static string? UserToken { get; set; }
    public static string? AccessTokenSSO { get; set; }
    public static string? DeviceId { get; set; }
    public static bool RememberMe { get; set; }
    public static bool UseSSO { get; set; }
    public static string? ClientId { get; set; }
    public static string? Tenant { get; set; }
    /// <summary>
    /// This MSAL client object is declared non-nullable but has no initializer, so it stays null
    /// until some code assigns it.
    /// </summary>
    public static IPublicClientApplication publicClientApplication { get; set; }
    public static bool UseSSOOnly { get; set; }
    public static bool ConnectingSSO { get; set; }
    public static bool WrongURL { get; set; }
    public static bool AlroNorInfoMissing { get; set; }   
    public static string? AntiForgeryCookie { get; set; } // Store AntiForgeryCookie globally
    public static string? VerificationToken { get; set; } // Store VerificationToken (the one used in requests)
    public static string? NetCore { get; set; }
}
