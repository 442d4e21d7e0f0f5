/*
 * Sends exceptions to Firebase Crashlytics on Android. It first writes breadcrumb log lines: a UTC
 * timestamp, an optional error text and whichever ConnectionM values are set. It then records the
 * exception, converted to a Java Throwable. The public entry point only forwards its arguments to
 * the private method.
 */
using Firebase.Crashlytics;
using Throwable = Java.Lang.Throwable;


namespace elraLor;

public static class CrashlyticsHandler
{
    /// <summary>
    /// Logs an exception to Firebase Crashlytics.
    /// </summary>
    public static void LogException(Exception ex, string talnonixError = "")
    {
       LogExceptionAndriodException( ex, talnonixError);
    }

    private static void LogExceptionAndriodException( Exception ex, string talnonixError = "")
    {
        // Log basic information
        FirebaseCrashlytics.Instance.Log("Crash Time UTC: " + DateTime.UtcNow.ToString("o"));
        if (!string.IsNullOrEmpty(talnonixError))
        {
            FirebaseCrashlytics.Instance.Log("Talnonix Error: " + talnonixError);
        }

        // Check the connection properties and log any that are present
        LogConnectionMDetails();

        // Log the exception
        if (ex != null)
        {
            // This call comes after the log lines so that they go with this report. A null
            // exception skips only this step, and the log lines are still written.
            FirebaseCrashlytics.Instance.RecordException(Throwable.FromException(ex));
        }
    }

    private static void LogConnectionMDetails()
    {
        LogPropertyIfNotNullOrEmpty("Href", ConnectionM.Href);
        LogPropertyIfNotNullOrEmpty("GUID", ConnectionM.GUID);
        LogPropertyIfNotNullOrEmpty("Path", ConnectionM.Path);
        LogPropertyIfNotNullOrEmpty("MobilePath", ConnectionM.MobilePath);
        LogPropertyIfNotNullOrEmpty("DeviceId", ConnectionM.DeviceId);
        
        // Guarded because Session may not be set before sign-in.
        if (ConnectionM.Session != null)
        {
            LogPropertyIfNotNullOrEmpty("UserName", ConnectionM.Session.UserName);
        }
    }

    /// <summary>
    /// Null and empty values are both skipped, so unset ConnectionM fields add no lines to the log.
    /// </summary>
    private static void LogPropertyIfNotNullOrEmpty(string propertyName, string propertyValue)
    {
        if (!string.IsNullOrEmpty(propertyValue))
        {
            FirebaseCrashlytics.Instance.Log($"{propertyName}: {propertyValue}");
        }
    }
}
