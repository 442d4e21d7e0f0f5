/*
 * Tests app start-up and the customer code screen. It covers the MAUI shell's counter page, empty,
 * unknown and known codes, and the offline dialog. It also covers a server minimum version that
 * sends the user to the store, a saved code rechecked at each start, links carrying the code as
 * guid or utm_campaign, and the crash log when start-up fails offline. Each test reads the Screen
 * text of its own TestPhone, whose Restart keeps device storage.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;

namespace elraLor.Tests;

public class StartTests
{
    [Fact]
    public void HomePageOfTheShellCountsTaps()
    {
        using var phone = new TestPhone();
        // The shell is reached through the running MAUI application. The first item's first
        // section's first content is the MainPage route.
        var shell = (AppShell)((App)MauiApplication.Current.Application).MainPage;
        var home = shell.Items[0].Items[0].Items[0];
        Assert.Equal("MainPage", home.Route);
        var page = (MainPage)home.ContentTemplate.CreateContent();
        var button = page.FindByName<Microsoft.Maui.Controls.Button>("CounterBtn");
        // SendClicked raises Clicked as a tap would. The text turns from singular to plural at the
        // second tap: 1 time, then 2 times.
        button.SendClicked();
        Assert.Equal("Clicked 1 time", button.Text);
        button.SendClicked();
        Assert.Equal("Clicked 2 times", button.Text);
    }

    [Fact]
    public void WithNoSavedCustomerTheCodeScreenOpensAndAnEmptyCodeShowsTheError()
    {
        using var phone = new TestPhone();
        Assert.StartsWith("[MainActivity]", phone.Screen);
        Assert.DoesNotContain("valLabel", phone.Screen);
        // An empty code shows the same message as an unknown one.
        phone.EnterCode("");
        Assert.Contains("valLabel TextView \"Unknown customer code\"", phone.Screen);
    }

    [Fact]
    public void OfflineTheConnectionDialogShows()
    {
        using var phone = new TestPhone();
        phone.Device.Online = false;
        phone.EnterCode("demo-employee");
        Assert.Contains("dialog (Icon) \"No internet connection\"", phone.Screen);
        phone.Device.Tap("OK");
        // OK dismisses the dialog. Back online, the code is accepted and saved, so an offline
        // restart shows the dialog at start-up.
        Assert.DoesNotContain("dialog", phone.Screen);
        phone.Device.Online = true;
        phone.EnterCode("demo-employee");
        phone.Restart(online: false);
        Assert.Contains("dialog (Icon) \"No internet connection\"", phone.Screen);
    }

    [Fact]
    public void AServerMinimumAboveTheAppVersionOpensTheStore()
    {
        // The phone is not started yet, so the minimum can be raised before the first start. A
        // minimum of 31 is above what the app reports, so start-up opens the store page.
        using var phone = new TestPhone(start: false);
        phone.Server.Data.AndroidVersionMin = 31;
        phone.Restart();
        Assert.Contains("Opened: android.intent.action.VIEW market://details?id=com.companyname.elralor", phone.Screen);
    }

    [Fact]
    public void AKnownCodeOpensTheSignInAndAnUnknownOneShowsTheError()
    {
        using var phone = new TestPhone();
        phone.EnterCode("no-such-customer");
        Assert.Contains("valLabel", phone.Screen);
        phone.EnterCode("demo-employee");
        Assert.StartsWith("[FirstPageMultiSignIn]", phone.Screen);
        Assert.Contains("txtUser", phone.Screen);
    }

    [Fact]
    public void ASavedCodeIsCheckedAtTheNextStartAndDroppedWhenUnknown()
    {
        using var phone = new TestPhone();
        phone.EnterCode("demo-classic");
        phone.Restart();
        Assert.StartsWith("[FirstPageMultiSignIn]", phone.Screen);
        // With the saved customer gone from the server, the next start drops the code and shows
        // the code screen with an empty field. A further restart stays there, so the code was
        // cleared.
        phone.Server.Data.Customers.RemoveAll(c => c.AppGUID == "demo-classic");
        phone.Restart();
        Assert.StartsWith("[MainActivity]", phone.Screen);
        Assert.Contains("txtPass EditText \"\"", phone.Screen);
        phone.Restart();
        Assert.StartsWith("[MainActivity]", phone.Screen);
    }

    [Fact]
    public void ALinkWithTheCodeAsItsGuidOrCampaignFillsInTheCodeAndChecksIt()
    {
        using var phone = new TestPhone();
        // A guid parameter fills in and checks the code. After changing customer, utm_campaign
        // does the same even alongside the link and utm_source parameters.
        phone.Device.OpenUrl("https://openapp.example/OpenApp/?guid=demo-employee");
        Assert.StartsWith("[FirstPageMultiSignIn]", phone.Screen);
        phone.Device.Tap("goBackToGuid");
        phone.Device.Tap("OK");
        phone.Device.OpenUrl("https://openapp.example/OpenApp/?link=https%3A%2F%2Fopenapp.example%2Fstart&utm_source=mail&utm_campaign=demo-employee");
        Assert.StartsWith("[FirstPageMultiSignIn]", phone.Screen);
    }

    [Fact]
    public void ALinkThatIsNoDynamicLinkTakesTheUsualRoute()
    {
        using var phone = new TestPhone();
        // A link with neither parameter leaves the usual start. It shows the code screen first,
        // and the sign-in screen once a code has been entered.
        phone.Device.OpenUrl("https://openapp.example/OpenApp/");
        Assert.StartsWith("[MainActivity]", phone.Screen);
        phone.EnterCode("demo-employee");
        phone.Device.OpenUrl("https://openapp.example/OpenApp/");
        Assert.StartsWith("[FirstPageMultiSignIn]", phone.Screen);
    }

    [Fact]
    public void OfflineTheSignInOfAKnownCustomerLeavesItsStepInTheCrashLog()
    {
        using var phone = new TestPhone();
        phone.EnterCode("demo-employee");
        phone.Device.Online = false;
        // Launching offline with a saved code ends on the stopped-app screen, and the log records
        // the step reached.
        phone.Device.Launch();
        Assert.StartsWith("The app has stopped", phone.Screen);
        Assert.Contains(phone.Device.Log, l => l.Contains("FirstPageMulti.OnCreate felrad = ConnectionM.UseSSO"));
    }
}
