/*
 * Contract that builds a UserInfo from a customer and a user record.
 */
using Newtonsoft.Json;

namespace elraLor.Services
{
    public interface IFetchDataFromMobile
    {
        UserInfo FetchUserInfo(Customer cust, User user);
    }
}
