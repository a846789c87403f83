/*
 * Searches places through the Places API over HTTP. GetPlaces returns the autocomplete reply
 * deserialized for a search text. GetPlaceDetails reads only the latitude and longitude out of the
 * raw JSON of one place's details.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using TalviRen.APIPost;

namespace TalviRen.Helper
{
    /// <summary>
    /// Place search on the Places API. Failures give null.
    /// </summary>
    public class GoogleMapsApiService : IGoogleMapsApiService
    {
        const string Url = "https://maps.googleapis.com/maps/api/place/";
        const string Key = "YOUR_GOOGLE_MAPS_API_KEY";

        public Task<GooglePlaceAutoCompleteResult> GetPlaces(string text)
        {
            // Null text is sent as an empty input, and escaping keeps spaces or ampersands in the
            // text from breaking the query string.
            return ApiRequest.Send<GooglePlaceAutoCompleteResult>("GET", Url + "autocomplete/json?input=" + Uri.EscapeDataString(text ?? "") + "&key=" + Key);
        }

        public async Task<GooglePlace> GetPlaceDetails(string placeId)
        {
            try
            {
                // Indexing a missing key yields null, so the next index or the cast throws. That
                // exception, a parse error or a failing request is caught below and becomes null.
                var location = JObject.Parse(await ApiRequest.SendText("GET", Url + "details/json?place_id=" + Uri.EscapeDataString(placeId ?? "") + "&key=" + Key))["result"]["geometry"]["location"];
                return new GooglePlace { Latitude = (double)location["lat"], Longitude = (double)location["lng"] };
            }
            catch
            {
                return null;
            }
        }
    }
}
