/*
 * Contract for place autocomplete by text and place details by id, plus a plain longitude and
 * latitude pair.
 */
using System.Threading.Tasks;

namespace TalviRen.Helper
{
    public interface IGoogleMapsApiService
    {
        Task<GooglePlaceAutoCompleteResult> GetPlaces(string text);
        Task<GooglePlace> GetPlaceDetails(string placeId);
    }

    public struct Coords
    {
        public double Longitude;
        public double Latitude;
    }
}
