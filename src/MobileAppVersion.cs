/*
 * Data holder for the current and minimum app versions: iOS versions as strings, Android versions
 * as integers.
 */
namespace elraLor;
public class MobileAppVersion
{
    public string? IOSVersion { get; set; }
    public int AndroidVersion { get; set; }
    public string? IOSVersionMin { get; set; }
    public int AndroidVersionMin { get; set; }
}
