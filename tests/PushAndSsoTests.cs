/*
 * Tests push notifications and single sign-on. The push tests check three things: the device token
 * sits in the static ConnectionM from start-up and reaches the server after sign-in; a push's data
 * lands in ConnectionM.Session; and tapping a notification opens the portal, the sign-in screen or
 * the code screen depending on state. The SSO tests enter customer codes and answer the sign-in
 * prompt with an account or cancel. They check which controls the sign-in screen shows and whose
 * portal opens.
 */
namespace elraLor.Tests;

public class PushAndSsoTests
{
    /// <summary>
    /// This push data is shared by tests. Menu and AlronorTitle come back as Session.PushMeny and
    /// PushTitle.
    /// </summary>
    static readonly Dictionary<string, string> Data = new() { ["Menu"] = "Schedule", ["AlronorTitle"] = "New shift", ["ObneTiaessage"] = "" };

    [Fact]
    public void AfterSignInThePhonesTokenReachesTheServerAndAPushOpensThePortal()
    {
        using var phone = new TestPhone();
        // The token is already in ConnectionM at start-up. The server only receives it after
        // sign-in, keyed by the user's id string.
        Assert.Equal(phone.Device.PushToken, ConnectionM.token);
        phone.SignIn("demo-employee", "anna", "secret1");
        Assert.Equal(phone.Device.PushToken, phone.Server.PushTokens["6c1d2e3f-0101"]);
        phone.Device.Push("You have a new shift", Data);
        Assert.Contains("Notification 1: Alronor: You have a new shift", phone.Screen);
        Assert.Equal(("Schedule", "New shift"), (ConnectionM.Session.PushMeny, ConnectionM.Session.PushTitle));
        phone.Device.Background();
        // The notification is tapped while the app is in the background, and the tap brings the
        // portal to the front.
        phone.Device.TapNotification(1);
        Assert.StartsWith("[Browser]", phone.Screen);
        Assert.DoesNotContain("Notification 1", phone.Screen);
        // Tapping removed notification 1, so the next push is numbered 1 again.
        phone.Device.Push("Your shift moved", new Dictionary<string, string>());
        Assert.Contains("Notification 1: Alronor: Your shift moved", phone.Screen);
    }

    [Fact]
    public void APushWhileSignedOutOpensTheCustomerCodeScreen()
    {
        using var phone = new TestPhone();
        phone.EnterCode("demo-employee");
        // A push that arrives before any sign-in shows no notification.
        phone.Device.Push("Before any sign-in", Data);
        Assert.DoesNotContain("Notification", phone.Screen);
        phone.Device.Type("txtUser", "anna");
        phone.Device.Type("txtPass", "secret1");
        phone.Device.Tap("button1");
        phone.Device.Answer("permission", "allow");
        phone.Device.Tap("Sign out");
        // A null message whose data holds only ObneTiaessage still shows a notification, with
        // empty text after the app name.
        phone.Device.Push(null, new Dictionary<string, string> { ["ObneTiaessage"] = "Welcome" });
        Assert.Contains("Notification 1: Alronor: ", phone.Screen);
        phone.Device.TapNotification(1);
        Assert.StartsWith("[FirstPageMultiSignIn]", phone.Screen);
        // Once the customer is removed from the server, tapping a notification falls back to the
        // code screen with an empty field.
        phone.Server.Data.Customers.RemoveAll(c => c.AppGUID == "demo-employee");
        phone.Device.Push("Hello", Data);
        phone.Device.TapNotification(1);
        Assert.StartsWith("[MainActivity]", phone.Screen);
        Assert.Contains("txtPass EditText \"\"", phone.Screen);
    }

    [Fact]
    public void AnSsoCustomerSignsInThroughTheSsoButtonBesideThePasswordSignIn()
    {
        using var phone = new TestPhone();
        phone.EnterCode("demo-north");
        Assert.Contains("btnSSO ImageButton", phone.Screen);
        Assert.Contains("txtUser", phone.Screen);
        phone.Device.Tap("btnSSO");
        // For this customer the sign-in screen offers both the SSO button and the user name field.
        // Cancelling the SSO prompt stays on that screen.
        phone.Device.Answer("signin", "cancel");
        Assert.StartsWith("[FirstPageMultiSignIn]", phone.Screen);
        phone.Device.Tap("btnSSO");
        phone.Device.Answer("signin", "sara@north.example");
        // SSO sign-in opens the portal at LoginAppSSO with a tk token. A permission prompt
        // follows, as it does after a password sign-in.
        Assert.Contains("page \"Home - Sara Lind\" " + phone.Server.Url + "/alronor.Mobile.EmployeeAppV2/Account/LoginAppSSO?tk=", phone.Screen);
        phone.Device.Answer("permission", "allow");
        phone.Device.Tap("Add my shifts to the calendar");
        phone.Device.Answer("permission", "allow");
        Assert.Equal("Store North", Assert.Single(phone.Device.Calendar)["title"]);
        phone.Device.Tap("OK");
        // Restart keeps device storage, so the SSO session reopens the portal. Sign-out then
        // leaves the single entry in Accounts empty.
        phone.Restart();
        Assert.Contains("page \"Home - Sara Lind\"", phone.Screen);
        phone.Device.Tap("Sign out");
        Assert.Empty(phone.Device.Accounts.Values.Single());
    }

    [Fact]
    public void AnSsoOnlyCustomerGetsTheSsoButtonAlone()
    {
        using var phone = new TestPhone();
        // With UseNewSSO off, this customer gets the SSO prompt as soon as the code is accepted,
        // and the sign-in screen has no user name field.
        phone.Server.Data.UseNewSSO = false;
        phone.EnterCode("demo-south");
        phone.Device.Answer("signin", "cancel");
        Assert.Contains("btnSSO ImageButton", phone.Screen);
        Assert.DoesNotContain("txtUser", phone.Screen);
        phone.Device.Tap("btnSSO");
        phone.Device.Answer("signin", "olle@south.example");
        Assert.Contains("page \"Home - Olle Nord\"", phone.Screen);
    }

    [Fact]
    public void AnAccountOfAnotherCustomerIsRefused()
    {
        using var phone = new TestPhone();
        phone.Server.Data.UseNewSSO = false;
        phone.EnterCode("demo-south");
        // An account that belongs to another customer ends on the Sign-in failed page.
        phone.Device.Answer("signin", "sara@north.example");
        Assert.Contains("page \"Sign-in failed\"", phone.Screen);
    }
}
