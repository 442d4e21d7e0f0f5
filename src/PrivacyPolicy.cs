/*
 * Data holder for a single privacy policy link string.
 */
namespace elraLor;

internal class PrivacyPolicy
{
	public string PrivacyPolicyLink { get; set; }
}
