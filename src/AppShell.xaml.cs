/*
 * Shell page whose layout comes from XAML, which the constructor loads.
 */
namespace elraLor;

public partial class AppShell : Shell
{
	public AppShell()
	{
		InitializeComponent();
	}
}
