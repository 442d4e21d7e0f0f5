/*
 * Signs a user in silently from data saved on the phone. AutoLogin fetches the customer record for
 * a GUID from the generic service. If Href, AppGUID and MobileAppPath are all present, it copies
 * them into ConnectionM, then calls UpdateModel. UpdateModel accepts only one mobile path and a
 * stored ValidTo that has not passed. It asks the customer's server whether the saved token is
 * still valid, and on success it saves the returned token data and installs a new signed-in
 * session. Any exception is logged and turns into false.
 */
using System;
using System.Net.Http;
using Microsoft.Maui.Storage;
using Newtonsoft.Json;
using elraLor.Service;
using elraLor.Services;

namespace elraLor.Services
{
    class AutoLoginService : IAutoLoginService
    {
        IGenericService _genericService;
        IFetchDataFromMobile _fetchDataFromMobile;
        IPreferencesService _preferencesService;

        public AutoLoginService(IGenericService genericService, IFetchDataFromMobile fetchDataFromMobile, IPreferencesService preferencesService)
        {
            _genericService = genericService;
            _fetchDataFromMobile = fetchDataFromMobile;
            _preferencesService = preferencesService;
        }

        public bool AutoLogin(string guid, User fetchDataFromPhone)
        {
            try
            {
                // FetchCustomer turns its own exceptions into a 500 response, so network failures
                // end at the status check rather than in the catch.
                HttpResponseMessage response = _genericService.FetchCustomer(guid);
                if (response.IsSuccessStatusCode)
                {
                    var customerJson = response.Content.ReadAsStringAsync().Result;
                    var customer = JsonConvert.DeserializeObject<Customer>(customerJson);
                    if (customer != null)
                    {
                        if (!string.IsNullOrEmpty(customer.Href) && !string.IsNullOrEmpty(customer.AppGUID) && !string.IsNullOrEmpty(customer.MobileAppPath))
                        {
                            ConnectionM.GUID = customer.AppGUID;
                            ConnectionM.Href = customer.Href;
                            ConnectionM.MobilePath = customer.MobileAppPath;
                            ConnectionM.NetCore = customer.NetCore;
                        }
                    }
                    // UpdateModel runs even when deserialization gave null; the null then makes
                    // UpdateModel's first check throw, and UpdateModel's own catch logs the error
                    // and returns false.
                    return UpdateModel(customer, fetchDataFromPhone);
                }
            }
            catch (Exception ex)
            {
                CrashlyticsHandler.LogException(ex, "AutoLogin");
                return false;
            }
            // Reached when the status is not a success.
            return false;
        }

        public bool UpdateModel(Customer customer, User fetchDataFromPhone)
        {
            try
            {
                // Only customers on the "alronor.Mobile.EmployeeAppV2" path with a stored ValidTo
                // can sign in automatically.
                if (!string.IsNullOrEmpty(customer.MobileAppPath) && customer.MobileAppPath == "alronor.Mobile.EmployeeAppV2" && fetchDataFromPhone != null && !string.IsNullOrEmpty(fetchDataFromPhone.ValidTo))
                {
                    // Convert.ToDateTime parses with the current culture; an unparsable ValidTo
                    // throws, and the catch then returns false.
                    var validDate = System.Convert.ToDateTime(fetchDataFromPhone.ValidTo);
                    var todaysDate = System.DateTime.Now.Date;

                    // todaysDate is midnight, but validDate keeps its time, so any ValidTo on
                    // today passes: for example, today 08:00 >= today 00:00.
                    if (validDate >= todaysDate)
                    {
                        // FetchUserInfo returns an empty UserInfo rather than null when the
                        // request fails, so the IsValid check decides; on an exception it also
                        // deletes the stored token.
                        var userinfo = _fetchDataFromMobile.FetchUserInfo(customer, fetchDataFromPhone);

                        if (userinfo != null)
                        {
                            if (userinfo.IsValid)
                            {
                                Alronor alronor = new Alronor();

                                // The server supplies the token, dates and ids, but the JWT saved
                                // is the one read from the phone, so it is carried forward
                                // unchanged.
                                _preferencesService.SaveUserInfoToken(userinfo.Token, userinfo.ValidTo, userinfo.DeviceId, userinfo.UserId, userinfo.UserName, fetchDataFromPhone.JWTToken);

                                alronor.IsSignIn = true;
                                alronor.CustObj = customer;
                                alronor.UserName = userinfo.UserName;
                                alronor.UserGUID = userinfo.UserId;
                                alronor.EmployeeId = userinfo.EmployeeId;
                                alronor.JWTToken = fetchDataFromPhone.JWTToken;
                                ConnectionM.GUID = customer.AppGUID;
                                ConnectionM.Href = customer.Href;
                                ConnectionM.MobilePath = customer.MobileAppPath;
                                ConnectionM.NetCore = customer.NetCore;

                                // Customer names that contain "Talnonix" mark the session as
                                // admin; Name must not be null.
                                if (customer.Name.Contains("Talnonix"))
                                {
                                    alronor.IsAdmin = true;
                                }

                                // Replaces any previous session object outright.
                                ConnectionM.Session = alronor;
                                ConnectionM.DeviceId = userinfo.DeviceId;
                                ConnectionM.UserToken = userinfo.Token;
                                // The session is fully set only here; every earlier return leaves
                                // ConnectionM.Session unchanged.
                                ConnectionM.AutoLogin = true;

                                return true;
                            }
                        }
                    }
                }

                return false;
            }
            catch (Exception ex)
            {
                CrashlyticsHandler.LogException(ex, "UpdateModel");
                return false;
            }
        }
    }
}
