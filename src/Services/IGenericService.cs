/*
 * Contract for customer lookups that return raw HTTP responses, and for the minimum app version:
 * an int for Android and a string for iOS.
 */
using Android.Content;
using Microsoft.Identity.Client;

namespace elraLor.Services
{
    public interface IGenericService
    {
        HttpResponseMessage FetchCustomer(string guid);
        HttpResponseMessage FetchAllCustomers();
        int GetMinAppVersionCodeAndriod();
        string GetMinAppBundleVersionIOS();

    }
}
