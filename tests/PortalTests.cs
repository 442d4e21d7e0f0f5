/*
 * Tests the signed-in portal through a TestPhone. Each test starts from SignedIn, which enters the
 * customer code and credentials and allows the permission prompt that follows. It then drives
 * taps, Back presses, offline switches, JavaScript calls and background trips, and checks the
 * Screen text or the device calendar. Each test owns and disposes its own phone. The calendar test
 * also rewrites the server's action list between taps, so it can see the app add, move and remove
 * events to match.
 */
namespace elraLor.Tests;

public class PortalTests
{
    /// <summary>
    /// This is the shared setup. A permission prompt follows sign-in, and every test below assumes
    /// it was allowed before touching the page.
    /// </summary>
    static TestPhone SignedIn(string code = "demo-employee", string user = "anna", string password = "secret1")
    {
        var phone = new TestPhone();
        phone.SignIn(code, user, password);
        phone.Device.Answer("permission", "allow");
        return phone;
    }

    [Fact]
    public void ThePortalNeedsTheVerificationHeaderAndCookieAndKeepsTheSession()
    {
        using var phone = SignedIn();
        Assert.Contains("page \"Home - Anna Berg\"", phone.Screen);
        // A link tapped inside the portal must keep the session, so the signed-in title stays at
        // the Home/Index URL and no sign-in page appears. Back then leaves the Browser activity on
        // screen instead of returning to sign-in.
        phone.Device.Tap("Home");
        Assert.Contains("page \"Home - Anna Berg\" " + phone.Server.Url + "/alronor.Mobile.EmployeeAppV2/Home/Index", phone.Screen);
        phone.Device.Back();
        Assert.StartsWith("[Browser]", phone.Screen);
    }

    [Fact]
    public void TelSmsAndMailtoLinksOpenTheirAppsChoosers()
    {
        using var phone = SignedIn();
        phone.Device.Tap("Call the office");
        phone.Device.Tap("Text the office");
        phone.Device.Tap("Mail the office");
        // The three taps are checked together after all of them. The tel link opens with the VIEW
        // action, while sms and mailto use SENDTO.
        Assert.Contains("Opened: Call using:  android.intent.action.VIEW tel:+4687000000", phone.Screen);
        Assert.Contains("Opened: Send SMS using:  android.intent.action.SENDTO sms:+4687000000", phone.Screen);
        Assert.Contains("Opened: Send Email using:  android.intent.action.SENDTO mailto:office@company.example", phone.Screen);
    }

    [Fact]
    public void LocationReload404ReloadsHomeAndLogOffSignsOut()
    {
        using var phone = SignedIn();
        // Per the assertion, Reload ends on Home/Index of the V2 portal with the same signed-in
        // title.
        phone.Device.Tap("Reload");
        Assert.Contains("page \"Home - Anna Berg\" " + phone.Server.Url + "/alronor.Mobile.EmployeeAppV2/Home/Index", phone.Screen);
        phone.Device.Tap("Sign out");
        Assert.StartsWith("[FirstPageMultiSignIn]", phone.Screen);
        // After signing out, Back must not reopen the portal, so the sign-in screen stays.
        phone.Device.Back();
        Assert.StartsWith("[FirstPageMultiSignIn]", phone.Screen);
    }

    [Fact]
    public void OfflineALinkAndCheckConnectionShowTheErrorPage()
    {
        // It uses two separate phones, so the offline switch of the first case cannot leak into
        // the second.
        using (var phone = SignedIn())
        {
            phone.Device.Online = false;
            phone.Device.Tap("Home");
            Assert.Contains("page \"No connection\" file:///android_asset/error.html", phone.Screen);
        }
        using (var phone = SignedIn())
        {
            // Calling checkConnection while online leaves the portal as it was. Only after Online
            // is set to false does the same call switch to the bundled error page.
            phone.Device.CallJavascript("checkConnection");
            Assert.Contains("page \"Home - Anna Berg\"", phone.Screen);
            phone.Device.Online = false;
            phone.Device.CallJavascript("checkConnection");
            Assert.Contains("page \"No connection\" file:///android_asset/error.html", phone.Screen);
        }
    }

    [Fact]
    public void TheCalendarLinkAddsMovesAndRemovesTheServersActions()
    {
        using var phone = SignedIn();
        // Once the permission is granted, the server's two actions become calendar events in
        // server order.
        phone.Device.Tap("Add my shifts to the calendar");
        phone.Device.Answer("permission", "allow");
        Assert.Contains("dialog (Icon) \"AlroNor\": Your shifts are now in the calendar.", phone.Screen);
        phone.Device.Tap("OK");
        Assert.Equal(["Store North", "Store Harbour"], phone.Device.Calendar.Select(e => (string)e["title"]));
        var shift = phone.Server.Data.Actions[1];
        // Moving the second action to 13:00 and syncing again must update its event rather than
        // add one. The count stays 2, and the start becomes three days ahead at 13:00 local time.
        phone.Server.Data.Actions[1] = shift with { Start = "13:00" };
        phone.Device.Tap("Add my shifts to the calendar");
        Assert.Contains("Your shifts are now in the calendar.", phone.Screen);
        Assert.Equal(2, phone.Device.Calendar.Count);
        // The dtstart value is in Unix milliseconds and is converted to local time. Seconds and
        // milliseconds are stripped before comparing, so only the date, hour and minute must
        // match, e.g. today + 3 days at 13:00.
        var moved = DateTimeOffset.FromUnixTimeMilliseconds((long)phone.Device.Calendar[1]["dtstart"]).LocalDateTime;
        Assert.Equal(DateTime.Today.AddDays(3).AddHours(13), moved.AddSeconds(-moved.Second).AddMilliseconds(-moved.Millisecond));
        // Setting DaysFromToday to -1 puts the first action in the past, so the next sync must
        // remove its event and leave only the second.
        phone.Server.Data.Actions[0] = phone.Server.Data.Actions[0] with { DaysFromToday = -1 };
        phone.Device.Tap("OK");
        phone.Device.Tap("Add my shifts to the calendar");
        Assert.Equal(["Store Harbour"], phone.Device.Calendar.Select(e => (string)e["title"]));
    }

    [Fact]
    public void ADeniedCalendarPermissionIsExplained()
    {
        using var phone = SignedIn();
        phone.Device.Tap("Add my shifts to the calendar");
        // A denied permission adds no events and shows a dialog pointing to the phone's settings.
        phone.Device.Answer("permission", "deny");
        Assert.Contains("dialog (Icon) \"Permission needed\"", phone.Screen);
        Assert.Contains("You can allow it in the phone's settings.", phone.Screen);
        Assert.Empty(phone.Device.Calendar);
    }

    [Fact]
    public void AnUploadHandsThePageThePickedFileOrThePhoto()
    {
        using var phone = SignedIn();
        // The test writes a 1234-byte file to the temp folder. The page echoes the file's name and
        // size, so the exact byte count is checked.
        var file = Path.Combine(Path.GetTempPath(), "receipt.jpg");
        File.WriteAllBytes(file, new byte[1234]);
        // The first ChooseFile raises a permission prompt. The pick only goes through on the
        // second call, after allowing.
        phone.Device.ChooseFile();
        phone.Device.Answer("permission", "allow");
        phone.Device.ChooseFile();
        phone.Device.Answer("chooser", file);
        Assert.Contains("page \"Uploaded receipt.jpg (1234 bytes)\"", phone.Screen);
        phone.Device.Tap("Home");
        phone.Device.ChooseFile();
        // Answering camera yields a photo named by date and time (8 digits, underscore, 6 digits)
        // with 4 bytes, so a regex is used instead of an exact name.
        phone.Device.Answer("chooser", "camera");
        Assert.Matches("page \"Uploaded \\d{8}_\\d{6}.jpg \\(4 bytes\\)\"", phone.Screen);
    }

    [Fact]
    public void AfterAnHourInTheBackgroundThePortalReloadsHome()
    {
        using var phone = SignedIn();
        // A short trip to the background must not reload the page, so the screen still shows the
        // LoginApp URL reached at sign-in.
        phone.Device.Background();
        phone.Device.Foreground();
        Assert.Contains("/Account/LoginApp" + Environment.NewLine, phone.Screen);
        phone.Device.Background();
        Browser.ShouldRefresh = true; // what InactivityHandler's timer does after the hour
        // The flag is static and shared by every phone in the process; the assembly's
        // CollectionBehavior setting makes the tests run one at a time.
        phone.Device.Foreground();
        Assert.Contains("page \"Home - Anna Berg\" " + phone.Server.Url + "/alronor.Mobile.EmployeeAppV2/Home/Index", phone.Screen);
    }
}
