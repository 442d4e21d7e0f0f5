/*
 * Synchronous client for the central generic service: it lists customers, looks one up by GUID and
 * reports the minimum app versions. Each call builds its address from Address, gets a client from
 * HttpClientHelper and blocks on GetAsync. The customer calls return the raw response and replace
 * exceptions with a 500 response, so callers test only IsSuccessStatusCode. The version calls
 * parse a MobileAppVersion instead.
 */
using System;
using System.Net.Http;
using Android.Util;
using Newtonsoft.Json;
using elraLor.Helpers;
using elraLor.Services;

namespace elraLor.Services
{
    class GenericService : IGenericService
    {
        // The setting GENERIC_SERVICE_URL points the generic service at another address.
        static string Address => Environment.GetEnvironmentVariable("GENERIC_SERVICE_URL") ?? "https://apps.example";

        public HttpResponseMessage FetchCustomer(string guid)
        {
            try
            {
                var addr = new System.Uri(Address + "/alronor.Mobile.GenericService/api/Customers?guid=" + guid + "&AppVersion=3");
                var client = HttpClientHelper.GetClient();

                return client.GetAsync(addr).GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                CrashlyticsHandler.LogException(ex, "FetchCustomer alronor.Mobile.GenericService/api/Customers?guid=" + guid);
                // This synthetic 500 lets callers treat a network error like a server failure
                // through the status check alone.
                return new HttpResponseMessage(System.Net.HttpStatusCode.InternalServerError);
            }
        }

        public HttpResponseMessage FetchAllCustomers()
        {
            try
            {
                var addr = new System.Uri(Address + "/alronor.Mobile.GenericService/api/Cust?guid=YOUR_CUSTOMER_LIST_GUID");
                var client = HttpClientHelper.GetClient();

                return client.GetAsync(addr).GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                CrashlyticsHandler.LogException(ex, "FetchAllCustomers alronor.Mobile.GenericService/api/Customers");
                return new HttpResponseMessage(System.Net.HttpStatusCode.InternalServerError);
            }
        }

        public int GetMinAppVersionCodeAndriod()
        {
            try
            {
                var addr = new System.Uri(Address + "/alronor.Mobile.GenericService/api/MobileAppVersion?guid=YOUR_APP_VERSION_GUID");
                var client = HttpClientHelper.GetClient();

                var response = client.GetAsync(addr).GetAwaiter().GetResult();
                // The lookup starts from a default object, so a failed status returns that
                // object's default AndroidVersionMin, while a JSON null body returns 0 through the
                // null check.
                MobileAppVersion mobileAppVersion = new MobileAppVersion();

                if (response.IsSuccessStatusCode)
                {
                    mobileAppVersion = JsonConvert.DeserializeObject<MobileAppVersion>(response.Content.ReadAsStringAsync().Result);
                }

                if (mobileAppVersion == null)
                {
                    return 0;
                }
                return mobileAppVersion.AndroidVersionMin;
            }
            catch (Exception ex)
            {
                CrashlyticsHandler.LogException(ex, "GetMinAppVersionCodeAndriod");
                // Errors return 0, so the splash screen's version check passes and no update is
                // forced.
                return 0;
            }
        }

        /// <summary>
        /// Unlike the Android version, this has no try/catch, so network errors reach the caller.
        /// </summary>
        public string GetMinAppBundleVersionIOS()
        {
            var addr = new System.Uri(Address + "/alronor.Mobile.GenericService/api/MobileAppVersion?guid=YOUR_APP_VERSION_GUID");
            var client = HttpClientHelper.GetClient();

            var response = client.GetAsync(addr).GetAwaiter().GetResult();
            // A failed status returns the default object's IOSVersionMin, and a JSON null body
            // returns "0.0".
            MobileAppVersion mobileAppVersion = new MobileAppVersion();

            if (response.IsSuccessStatusCode)
            {
                mobileAppVersion = JsonConvert.DeserializeObject<MobileAppVersion>(response.Content.ReadAsStringAsync().Result);
            }

            if (mobileAppVersion == null)
            {
                return "0.0";
            }

            return mobileAppVersion.IOSVersionMin;
        }
    }
}
