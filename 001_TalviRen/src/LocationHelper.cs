using System;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using TalviRen.APIPost;
using TalviRen.CustomModels;
using TalviRen.Helper;
using Xamarin.Essentials;
using Xamarin.Forms.Maps;

namespace TalviRen
{
    /// <summary>
    /// The device's location: its permission, the customer's position with the outlet nearest to it,
    /// and the address at a point of the map.
    /// </summary>
    public class LocationHelper
    {
        StoreListHelpers storeListHelpers = new StoreListHelpers();

        public Task<bool> LocationGranted => IsGranted();

        async Task<bool> IsGranted()
        {
            return await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>() == PermissionStatus.Granted;
        }

        /// <summary>
        /// Asks for the permission only on the first attempt since the count was reset, so a user
        /// who refused is not asked again. With a position, the nearest outlet becomes current.
        /// </summary>
        public async Task GetLocation()
        {
            try
            {
                var status = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
                if (status != PermissionStatus.Granted && StaticFields.locationAttempts++ == 0)
                {
                    status = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
                }
                if (status != PermissionStatus.Granted)
                {
                    return;
                }
                var location = await Geolocation.GetLocationAsync(new GeolocationRequest(GeolocationAccuracy.Medium, TimeSpan.FromSeconds(10)));
                if (location != null)
                {
                    StaticFields.CustomerLocation = location;
                    await storeListHelpers.GetNearestOutlet(location);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Street, city and state at a position, from the Geocoding API. Returns null on failure.
        /// </summary>
        public async Task<LocationAddress> GetAddress(Position position)
        {
            try
            {
                var json = await ApiRequest.SendText("GET", "https://maps.googleapis.com/maps/api/geocode/json?latlng=" + position.Latitude.ToString(System.Globalization.CultureInfo.InvariantCulture)
                    + "," + position.Longitude.ToString(System.Globalization.CultureInfo.InvariantCulture) + "&key=YOUR_GOOGLE_MAPS_API_KEY");
                var parts = JObject.Parse(json)["results"][0]["address_components"];
                string Part(string type) => (string)parts.FirstOrDefault(x => x["types"].Any(t => (string)t == type))?["long_name"];
                return new LocationAddress { Address = Part("route"), City = Part("locality"), State = Part("administrative_area_level_1") };
            }
            catch
            {
                return null;
            }
        }
    }
}
