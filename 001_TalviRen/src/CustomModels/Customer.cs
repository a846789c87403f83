/*
 * Data shapes for customers, their saved addresses, a point's street details and no-delivery
 * boxes, as read from and sent to the business API with Newtonsoft.Json.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using OD.Data;
using Xamarin.Forms;

namespace TalviRen.CustomModels
{
    public class Customer
    {
        public int ID { get; set; }
        public string FirstName { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
        public string Pswd { get; set; }
        public string PostalCode { get; set; }
        public int? OnboardedBusinessId { get; set; }
        public List<Order> Orders { get; set; }
    }

    public class CustomerAddress
    {
        public int Id { get; set; }
        public int CustomerId { get; set; }
        /// <summary>
        /// The basket treats the type "Car" as car details rather than as a delivery address.
        /// </summary>
        public string AddressType { get; set; }
        public string Floor { get; set; }
        public string Landmark { get; set; }
        public string CompleteAddress { get; set; }
        public double Latitude { get; set; }
        /// <summary>
        /// Only Longitude is nullable. The basket treats an address with no longitude as having no
        /// location, skips its range check and falls back to the customer's location for the fee.
        /// </summary>
        public double? Longitude { get; set; }
        public bool IsDefault { get; set; }
        public double Distance { get; set; }
        /// <summary>
        /// These two are left out of JSON and set only for display.
        /// </summary>
        [JsonIgnore]
        public string DeliverToOrNotText { get; set; }
        [JsonIgnore]
        public Color DeliverToOrNotColor { get; set; }
    }

    /// <summary>
    /// The street, city and state found for a point on the map.
    /// </summary>
    public class LocationAddress
    {
        public string Address { get; set; }
        public string City { get; set; }
        public string State { get; set; }
    }

    /// <summary>
    /// A box of coordinates the outlet does not deliver to.
    /// </summary>
    public class RestrictedLocation
    {
        public double minLat { get; set; }
        public double maxLat { get; set; }
        public double minLon { get; set; }
        public double maxLon { get; set; }
    }
}
