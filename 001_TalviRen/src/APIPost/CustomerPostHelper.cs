using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TalviRen.CustomModels;

namespace TalviRen.APIPost
{
    /// <summary>
    /// Customers and their saved addresses on the business API. Failures give null, or false for a
    /// delete.
    /// </summary>
    public class CustomerPostHelper
    {
        const string Url = "https://api.ixriza.example/api/";

        public CustomerPostHelper()
        {
        }

        public Task<Customer> GetCustomer(int id)
        {
            return ApiRequest.Send<Customer>("GET", Url + "ACustomer/" + id);
        }

        /// <summary>
        /// The customer with this phone number; the server signs a new number up.
        /// </summary>
        public Task<Customer> GetCustomerFromPhone(string phone)
        {
            return ApiRequest.Send<Customer>("GET", Url + "ACustomer/ByPhone?phone=" + Uri.EscapeDataString(phone ?? ""));
        }

        /// <summary>
        /// The customer with this email and password, or null.
        /// </summary>
        public Task<Customer> GetCustomerFromEmail(string email, string password)
        {
            return ApiRequest.Send<Customer>("GET", Url + "ACustomer/Login?email=" + Uri.EscapeDataString(email ?? "") + "&pswd=" + Uri.EscapeDataString(password ?? ""));
        }

        /// <summary>
        /// The customer of a social sign-in, found by its id or email, else signed up.
        /// </summary>
        public Task<Customer> GetSocialCustomer(string socialId, string email, string name, string phone, string postCode, int businessId, bool isSocial)
        {
            return ApiRequest.Send<Customer>("GET", Url + "ACustomer/Social?socialId=" + Uri.EscapeDataString(socialId ?? "") + "&email=" + Uri.EscapeDataString(email ?? "")
                + "&name=" + Uri.EscapeDataString(name ?? "") + "&phone=" + Uri.EscapeDataString(phone ?? "") + "&postCode=" + Uri.EscapeDataString(postCode ?? "")
                + "&businessId=" + businessId + "&isSocial=" + isSocial);
        }

        public Task<Customer> UpdateCustomer(int id, string email, string phone, string pswd, string postalCode, string lastName, string address, string firstName)
        {
            return ApiRequest.Send<Customer>("POST", Url + "ACustomer/" + id, new { Email = email, Phone = phone, Pswd = pswd, PostalCode = postalCode, LastName = lastName, Address = address, FirstName = firstName });
        }

        /// <summary>
        /// Records the current outlet as the one the customer came through.
        /// </summary>
        public Task<bool> updateRefBusId(int customerId)
        {
            return ApiRequest.Send<bool>("GET", Url + "ACustomer/RefBusiness?customerId=" + customerId + "&businessId=" + StaticFields.StoreId);
        }

        /// <summary>
        /// The current customer's saved addresses.
        /// </summary>
        public Task<List<CustomerAddress>> GetCustomerAddresses()
        {
            return ApiRequest.Send<List<CustomerAddress>>("GET", Url + "ACustomerAddress?customerId=" + StaticFields.CurrentCustomer?.ID);
        }

        public Task<CustomerAddress> PostCustomerAddress(CustomerAddress address)
        {
            return ApiRequest.Send<CustomerAddress>("POST", Url + "ACustomerAddress", address);
        }

        public Task<CustomerAddress> UpdateCustomerAddress(CustomerAddress address)
        {
            return ApiRequest.Send<CustomerAddress>("PUT", Url + "ACustomerAddress/" + address.Id, address);
        }

        public Task<bool> DeleteCustomerAddress(int id)
        {
            return ApiRequest.Send<bool>("DELETE", Url + "ACustomerAddress/" + id);
        }
    }
}
