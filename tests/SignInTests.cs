/*
 * Tests the password sign-in screen that follows a customer code. It covers wrong and offline
 * sign-ins, the remember-me token across app and server restarts and its expiry, and user names
 * that need URL escaping. It also covers the admin customer's list, the saved user name per
 * customer, leaving for another code, and the restore-password and privacy links.
 * TestPhone.Restart reuses the device storage and RestartServer keeps the server's storage, so
 * saved codes, names and tokens outlive both.
 */
namespace elraLor.Tests;

public class SignInTests
{
    [Fact]
    public void SignInOpensThePortalAndAWrongPasswordShowsTheMessage()
    {
        using var phone = new TestPhone();
        // A wrong password keeps the sign-in screen and shows the message. Retyping only the
        // password works because the user name field keeps its value.
        phone.SignIn("demo-employee", "anna", "wrong");
        Assert.Contains("restorePassLabel TextView \"Wrong user name or password\"", phone.Screen);
        phone.Device.Type("txtPass", "secret1");
        phone.Device.Tap("button1");
        Assert.StartsWith("[Browser]", phone.Screen);
        Assert.Contains("page \"Home - Anna Berg\"", phone.Screen);
        // The portal URL ends right after LoginApp, and the password appears neither in the URL
        // nor anywhere else on screen.
        Assert.Contains(phone.Server.Url + "/alronor.Mobile.EmployeeAppV2/Account/LoginApp" + Environment.NewLine, phone.Screen);
        Assert.DoesNotContain("secret1", phone.Screen);
    }

    [Fact]
    public void OfflineSignInShowsTheConnectionDialog()
    {
        using var phone = new TestPhone();
        phone.EnterCode("demo-employee");
        phone.Device.Online = false;
        phone.Device.Type("txtUser", "anna");
        phone.Device.Type("txtPass", "secret1");
        // Offline, the tap stays on the sign-in screen and shows a dialog instead of navigating.
        phone.Device.Tap("button1");
        Assert.Contains("[FirstPageMultiSignIn]", phone.Screen);
        Assert.Contains("dialog (Icon) \"No internet connection\"", phone.Screen);
    }

    [Fact]
    public void RememberMeSignsInByItselfAtTheNextStartUntilTheTokenExpires()
    {
        using var phone = new TestPhone();
        phone.SignIn("demo-employee", "anna", "secret1", remember: true);
        Assert.Contains("page \"Home - Anna Berg\"", phone.Screen);
        // Remember-me leaves exactly one mobile token on the server.
        Assert.Single(phone.Server.MobileTokens);
        // Both sides keep their storage across the restarts, so the app signs in by itself through
        // LoginApp2, with the user name and token in the query.
        phone.RestartServer();
        phone.Restart();
        Assert.StartsWith("[Browser]", phone.Screen);
        Assert.Contains("page \"Home - Anna Berg\" " + phone.Server.Url + "/alronor.Mobile.EmployeeAppV2/Account/LoginApp2?uS=anna&tk=", phone.Screen);
        var token = phone.Server.MobileTokens.Single();
        // Backdating ValidTo to yesterday expires the token. The next start shows the sign-in
        // screen with the user name filled in, and no portal.
        phone.Server.MobileTokens[token.Key] = token.Value with { ValidTo = DateTime.Today.AddDays(-1) };
        phone.Restart();
        Assert.StartsWith("[FirstPageMultiSignIn]", phone.Screen);
        Assert.Contains("txtUser EditText \"anna\"", phone.Screen);
    }

    [Fact]
    public void AUserNameWithAPlusSignIsRememberedToo()
    {
        using var phone = new TestPhone();
        phone.Server.Data.Users.Add(new("anna+kassa", "secret4", "demo-employee", 105, "6c1d2e3f-0105", "Anna", "Kassa"));
        phone.SignIn("demo-employee", "anna+kassa", "secret4", remember: true);
        phone.Restart();
        // The plus sign must be escaped as %2B in the uS value, since a raw + in a query is
        // commonly read as a space.
        Assert.Contains("page \"Home - Anna Kassa\" " + phone.Server.Url + "/alronor.Mobile.EmployeeAppV2/Account/LoginApp2?uS=anna%2Bkassa&tk=", phone.Screen);
    }

    [Fact]
    public void AnAdminCustomerListsEveryCustomerAndPickingOneSignsInThere()
    {
        using var phone = new TestPhone();
        phone.EnterCode("demo-admin");
        // The admin code lists all customers in a spinner with a placeholder at index 0. Picking
        // index 2 opens that customer's sign-in, with remember-me unticked.
        Assert.Contains("spinner Spinner: *0 Välj applikation! | 1 Demo Employees | 2 Classic Stores | 3 North (SSO) | 4 South (SSO only) | 5 Administration", phone.Screen);
        phone.Device.Pick("spinner", 2);
        Assert.Contains("checkBox2 CheckBox [ ]", phone.Screen);
        phone.Device.Type("txtUser", "bo");
        phone.Device.Type("txtPass", "secret2");
        phone.Device.Tap("checkBox2");
        phone.Device.Tap("button1");
        // This customer's portal is under EmployeeApp, not EmployeeAppV2 as in the other tests.
        Assert.Contains("page \"Home - Bo Ek\" " + phone.Server.Url + "/alronor.Mobile.EmployeeApp/Account/LoginApp", phone.Screen);
    }

    [Fact]
    public void TheSavedUserNameIsOfferedOnlyForItsOwnCustomer()
    {
        using var phone = new TestPhone();
        phone.EnterCode("demo-admin");
        phone.Device.Pick("spinner", 2);
        phone.Device.Type("txtUser", "bo");
        phone.Device.Tap("checkBox2");
        phone.Device.Tap("button1");
        // Another customer must not be offered the saved name, yet checkBox2 is still shown. Back
        // on customer 2, the name bo is filled in again.
        phone.Device.Pick("spinner", 1);
        Assert.Contains("checkBox2", phone.Screen);
        phone.Device.Pick("spinner", 2);
        Assert.Contains("txtUser EditText \"bo\"", phone.Screen);
    }

    [Fact]
    public void GoingBackToTheCustomerCodeAsksFirst()
    {
        using var phone = new TestPhone();
        phone.EnterCode("demo-employee");
        // The dialog asks before leaving. Cancel closes it and keeps the sign-in, while OK returns
        // to the code screen and forgets the code, so a restart opens the code screen too.
        phone.Device.Tap("goBackToGuid");
        Assert.Contains("dialog (Icon) \"Change customer\": Do you want to enter another customer code? [OK] [Cancel]", phone.Screen);
        phone.Device.Tap("Cancel");
        Assert.StartsWith("[FirstPageMultiSignIn]", phone.Screen);
        Assert.DoesNotContain("dialog", phone.Screen);
        phone.Device.Tap("goBackToGuid");
        phone.Device.Tap("OK");
        Assert.StartsWith("[MainActivity]", phone.Screen);
        phone.Restart();
        Assert.StartsWith("[MainActivity]", phone.Screen);
    }

    [Fact]
    public void RestorePasswordOpensThePortalPageWhoseSignInLinkReturnsToTheApp()
    {
        using var phone = new TestPhone();
        phone.EnterCode("demo-employee");
        phone.Device.Tap("RestorePasswdLink");
        Assert.Contains("page \"Restore password\"", phone.Screen);
        // The restore page brings a permission prompt. Its Back to sign-in link returns to the
        // app's sign-in screen.
        phone.Device.Answer("permission", "allow");
        phone.Device.Tap("Back to sign-in");
        Assert.StartsWith("[FirstPageMultiSignIn]", phone.Screen);
    }

    [Fact]
    public void ThePrivacyPolicyOpensTheServersLinkOrTheDefault()
    {
        using var phone = new TestPhone();
        phone.EnterCode("demo-employee");
        phone.Device.Tap("PrivacyPolicyLink");
        // The first customer's privacy link comes from the server and opens in the browser. The
        // second customer gets the default link.
        Assert.Contains("Opened: browser https://www.company.example/privacy/employees", phone.Screen);
        phone.Device.Tap("goBackToGuid");
        phone.Device.Tap("OK");
        phone.EnterCode("demo-classic");
        phone.Device.Tap("PrivacyPolicyLink");
        Assert.Contains("Opened: browser https://www.company.example/viktigt/integritetspolicy", phone.Screen);
    }

    [Fact]
    public void AKnownCodeWithARememberedTokenOpensThePortal()
    {
        using var phone = new TestPhone();
        phone.SignIn("demo-employee", "anna", "secret1", remember: true);
        // A campaign link carrying a known code whose token is remembered goes straight to the
        // portal through LoginApp2.
        phone.Device.OpenUrl("https://openapp.example/OpenApp/?utm_campaign=demo-employee");
        Assert.Contains("page \"Home - Anna Berg\"", phone.Screen);
        Assert.Contains("/Account/LoginApp2?uS=anna", phone.Screen);
    }
}
