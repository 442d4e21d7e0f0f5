/*
 * Loads the list of customers for a picker and turns the chosen customer into the app's connection
 * state. loadListOfCustomer fills the caller's list and returns matching display names.
 * setCustomerType then stores the admin flag and the GUID in preferences and sets up ConnectionM
 * for that customer.
 */
using System.Collections.Generic;
using System.Net.Http;
using Microsoft.Maui.Storage;
using Newtonsoft.Json;
using elraLor.Service;
using elraLor.Services;

namespace elraLor.Services
{
    class CustomerService : ICustomerService
    {
        IGenericService _genericService;

        public CustomerService(IGenericService genericService)
        {
            _genericService = genericService;
        }

        /// <summary>
        /// Adds the customers to pickerCustomers and returns the names for a picker, with a prompt
        /// at index 0, so index i matches pickerCustomers[i-1].
        /// </summary>
        public string[] loadListOfCustomer(List<Customer> pickerCustomers)
        {
            HttpResponseMessage response = _genericService.FetchAllCustomers();
            if (response.IsSuccessStatusCode)
            {
                var custList = response.Content.ReadAsStringAsync().Result;
                var customers = JsonConvert.DeserializeObject<List<Customer>>(custList);
                if (customers.Count > 0)
                {
                    string[] friendlyNames = new string[customers.Count + 1];
                    friendlyNames[0] = "Välj applikation!";

                    var ind = 1;

                    foreach (var item in customers)
                    {
                        friendlyNames[ind] = item.FriendlyName;

                        // Items are appended, not replaced: the caller's list must start empty for
                        // name i to match list entry i-1.
                        pickerCustomers.Add(item);
                        ind++;
                    }
                    return friendlyNames;

                }
            }

            // A failed request and an empty list both return a zero-length array, and nothing is
            // added to pickerCustomers.
            return new string[0];
        }

        public void setCustomerType(Customer customer, string inputGuidStr)
        {
            // Names containing the marker string get an admin-only session with no customer
            // object; only Href is updated, and GUID, MobilePath and NetCore keep their old
            // values.
            if (customer.Name.Contains("Talnonix"))
            {
                ConnectionM.Session = new Alronor()
                {
                    IsAdmin = true
                };
                ConnectionM.Href = customer.Href;
                Preferences.Set("IsAdmin", true);
                Preferences.Set("Guid", inputGuidStr);
            }
            else
            {
                // Regular customers get a non-admin session that carries the customer, and every
                // connection field is overwritten.
                var alronor = new Alronor();
                alronor.CustObj = customer;
                alronor.IsAdmin = false;
                Preferences.Set("IsAdmin", false);
                Preferences.Set("Guid", inputGuidStr);
                ConnectionM.GUID = customer.AppGUID;
                ConnectionM.Href = customer.Href;
                ConnectionM.MobilePath = customer.MobileAppPath;
                ConnectionM.Session = alronor;
                ConnectionM.NetCore = customer.NetCore;
            }
        }
    }
}
