/*
 * Data holder for a user's profile, validity flag, employee id, device id and token details.
 * ValidTo is a plain string, and UserId and JWTToken may be null.
 */
namespace elraLor;

public class UserInfo
{
    public string UserName { get; set; }
    public string GUID { get; set; }
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public string Phone { get; set; }
    public string Email { get; set; }
    public bool IsValid { get; set; }
    public int EmployeeId { get; set; }
    public string DeviceId { get; set; }
    public string Token { get; set; }
    public string ValidTo { get; set; }
    public string? UserId { get; set; }
    public string? JWTToken { get; set; }
}
