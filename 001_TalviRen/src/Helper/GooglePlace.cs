/*
 * Holds the data shapes of the place search. Json.NET fills the autocomplete reply and its
 * predictions through the JsonProperty names, while GetPlaceDetails builds GooglePlace by hand
 * from the details reply.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace TalviRen.Helper
{
    /// <summary>
    /// Reply of the place search, in the format of the Places autocomplete API.
    /// </summary>
    public class GooglePlaceAutoCompleteResult
    {
        [JsonProperty("status")]
        public string Status { get; set; }

        /// <summary>
        /// Binds the API's "predictions" array to a differently named property; the attribute, not
        /// the C# name, decides the mapping.
        /// </summary>
        [JsonProperty("predictions")]
        public List<GooglePlaceAutoCompletePrediction> AutoCompletePlaces { get; set; }
    }

    public class GooglePlaceAutoCompletePrediction
    {
        [JsonProperty("place_id")]
        public string PlaceId { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("structured_formatting")]
        public StructuredFormatting StructuredFormatting { get; set; }
    }

    public class StructuredFormatting
    {
        [JsonProperty("main_text")]
        public string MainText { get; set; }

        [JsonProperty("secondary_text")]
        public string SecondaryText { get; set; }
    }

    public class GooglePlace
    {
        /// <summary>
        /// Coordinates in degrees, copied from the lat and lng fields of the details reply.
        /// </summary>
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }
}
