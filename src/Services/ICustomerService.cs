/*
 * Contract that maps a customer list to a string array and sets a customer's type from a guid
 * string.
 */
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace elraLor.Services
{
    public interface ICustomerService
    {
        string[] loadListOfCustomer(List<Customer> pickerCustomers);
        void setCustomerType(Customer customer, string inputGuidStr);
    }
}
