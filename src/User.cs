/*
 * Data holder for user credentials and token values. The expiry and creation times are plain
 * strings, not parsed dates.
 */
namespace elraLor;

public class User
{
    public string? UserId { get; set; }
    public string? ValidTo { get; set; }
    public string Token { get; set; }
    public string? DeviceId { get; set; }
    public string UserName { get; set; }
    public string Password { get; set; }
    public string? created { get; set; }
    public string? JWTToken { get; set; }

}
