/*
 * Contract for sign-in from a guid plus stored user data, and for updating a model from a
 * customer; each returns success as a bool.
 */
using elraLor.Services;


namespace elraLor.Services
{
    public interface IAutoLoginService
    {
        bool AutoLogin(string guid, User fetchDataFromPhone);
        bool UpdateModel(Customer customer, User fetchDataFromPhone);
    }
}
