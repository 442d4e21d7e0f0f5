/*
 * Page whose button counts its clicks, shows the count and announces it to screen readers.
 */
namespace elraLor;

public partial class MainPage : ContentPage
{
	int count = 0;

	public MainPage()
	{
		InitializeComponent();
	}

	private void OnCounterClicked(object? sender, EventArgs e)
	{
		count++;

		// This picks the singular for one click, so the first click shows "Clicked 1 time" and the
		// second shows "Clicked 2 times".
		if (count == 1)
			CounterBtn.Text = $"Clicked {count} time";
		else
			CounterBtn.Text = $"Clicked {count} times";

		SemanticScreenReader.Announce(CounterBtn.Text);
	}
}
