/*
 * Contract that supplies a device id string, which UserService.PostUser sends when it requests a
 * mobile token.
 */
namespace elraLor.Services
{
    public interface IGetDeviceInfo
    {
        string GetDeviceID();
    }
}
