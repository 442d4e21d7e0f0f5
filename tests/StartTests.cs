using Microsoft.Maui;
using Microsoft.Maui.Controls;

namespace elraLor.Tests;

public class StartTests
{
    [Fact]
    public void HomePageOfTheShellCountsTaps()
    {
        using var phone = new TestPhone();
        var shell = (AppShell)((App)MauiApplication.Current.Application).MainPage;
        var home = shell.Items[0].Items[0].Items[0];
        Assert.Equal("MainPage", home.Route);
        var page = (MainPage)home.ContentTemplate.CreateContent();
        var button = page.FindByName<Microsoft.Maui.Controls.Button>("CounterBtn");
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
        phone.EnterCode("");
        Assert.Contains("valLabel TextView \"Unknown customer code\"", phone.Screen);
    }
}
