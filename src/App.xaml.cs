/*
 * Starts the application by loading its XAML and making the shell the root page.
 */
namespace elraLor;

public partial class App : Application
{
	public App()
	{
		InitializeComponent();

		MainPage = new AppShell();
	}
}
