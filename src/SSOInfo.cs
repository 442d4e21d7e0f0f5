namespace elraLor;

/// <summary>
/// When useSSOOnly is true, username and password sign-in is not offered.
/// </summary>
public class SSOInfo
{
    public string clientId { get; set; }    // Example: "<client-id>"
    public string tenant { get; set; }      // Example: "YourTenant.onmicrosoft.com"
    public bool useSSO { get; set; }        // If true, we will use SSO
    public bool useSSOOnly { get; set; }    // If true, we ONLY use SSO (no username/password).
}
