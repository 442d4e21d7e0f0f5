/*
 * Data holder for a status bar color and text, both kept as strings.
 */
namespace elraLor;

public class StatusBars
{
    public string StatusBarColor { get; set; }
    public string StatusBarText { get; set; }
}
