/*
 * Geocodes postcodes and matches a device location against the outlet list. Both outlet methods
 * fill StaticFields.AllOutlets through GetMultiStores(28) only while it is null, then reuse that
 * cached list. As a side effect, both write DistanceFromCurrentLocation on each outlet they
 * measure. GetNearestOutlet picks the closest outlet and, when it differs from
 * StaticFields.CurrentStoreInfo, reloads that store's details, updates the current store IDs and
 * saves the ID to preferences. GetListOfAllDeliveringOutlet reads CurrentStoreInfo.ID, so
 * CurrentStoreInfo must already be set before it runs.
 */
using TalviRen.APIPost;
using TalviRen.CustomModels;
using Xamarin.Essentials;
using System.Linq;
using System.Collections.Generic;
using System.Net;
using System.Globalization;
using System.Xml;
using System.Threading.Tasks;

namespace TalviRen.Helper
{
    public class StoreListHelpers
    {
        StoreInfoHelper storeInfoHelper = new StoreInfoHelper();
        /// <summary>
        /// Returns null when either coordinate is missing from the geocode XML or cannot be parsed.
        /// </summary>
        public Coords? PostCodeToLongLat(string postcode)
        {
            // Trim throws on a null postcode, so callers must pass a string.
            postcode = postcode.Trim();
            using (WebClient wc = new WebClient())
            {
                // Encoding keeps spaces from breaking the query; for example "AB1 2CD" becomes
                // "AB1+2CD".
                string postalCodeFormatted = System.Web.HttpUtility.UrlEncode(postcode);
                string url = string.Format("https://maps.googleapis.com/maps/api/geocode/xml?address={0}&key=YOUR_GOOGLE_MAPS_API_KEY", postalCodeFormatted);
                // The download is synchronous and blocks the calling thread; a network failure
                // surfaces as a WebException thrown to the caller.
                string data = wc.DownloadString(url);
                XmlDocument xmldoc = new XmlDocument();
                xmldoc.LoadXml(data);
                double longitude;
                // Takes the first lng element in document order. When there is none, the indexer
                // yields null, TryParse fails and null is returned. Invariant culture makes
                // "-1.25" parse the same on any device locale.
                if (!double.TryParse(xmldoc.GetElementsByTagName("lng")[0]?.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out longitude))
                    return null;
                double latitude;
                if (!double.TryParse(xmldoc.GetElementsByTagName("lat")[0]?.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out latitude))
                    return null;

                return new Coords { Longitude = longitude, Latitude = latitude };
            }

        }

        /// <summary>
        /// Returns nothing; the result is left in StaticFields and in preferences.
        /// </summary>
        public async Task GetNearestOutlet(Location location)
        {
            StoreInfo NearestOutlet = null;
            if (StaticFields.AllOutlets == null)
            {
                StaticFields.AllOutlets = await storeInfoHelper.GetMultiStores(28);
            }
            // Larger than any distance on Earth in km, so the first outlet with a position always
            // becomes the initial nearest.
            double minDist = 9999999;
            foreach (var storeInfo in StaticFields.AllOutlets)
            {
                // Outlets without both coordinates are skipped and keep whatever distance they
                // held before.
                if (storeInfo.Lat == null || storeInfo.Long == null)
                {
                    continue;
                }
                double dist = Location.CalculateDistance(storeInfo.Lat.Value, storeInfo.Long.Value, location.Latitude, location.Longitude, DistanceUnits.Kilometers);
                // The strict comparison keeps the earlier outlet when two are equally close.
                if (dist < minDist)
                {
                    minDist = dist;
                    NearestOutlet = storeInfo;
                }
                // Every outlet that has coordinates gets its distance recorded, not only the
                // nearest one.
                storeInfo.DistanceFromCurrentLocation = dist;
            }

            // Nothing is reloaded or saved when the nearest outlet is already the current one.
            if (StaticFields.CurrentStoreInfo == null || StaticFields.CurrentStoreInfo.ID != NearestOutlet.ID)
            {
                // The message flag is raised only when switching away from an existing outlet, not
                // on the first selection.
                if (StaticFields.CurrentStoreInfo != null)
                {
                    StaticFields.showOutletChangedMessage = true;
                }
                else
                {
                    StaticFields.showOutletChangedMessage = false;
                }
                // Full details come from GetStoreInfo rather than from the cached list entry.
                StaticFields.CurrentStoreInfo = await storeInfoHelper.GetStoreInfo(NearestOutlet.ID);
                // Created on first use so the ID can be assigned.
                if (StaticFields.CurrentStore == null)
                {
                    StaticFields.CurrentStore = new Store();
                }
                StaticFields.CurrentStore.ID = StaticFields.CurrentStoreInfo.ID;
                StaticFields.StoreId = StaticFields.CurrentStoreInfo.ID;
                Xamarin.Essentials.Preferences.Set(Helper.PreferenceFields.SelectedStoreId, StaticFields.StoreId);
            }
        }

        /// <summary>
        /// Returns the outlets whose delivery range covers the location, leaving out the current
        /// outlet.
        /// </summary>
        public async Task<List<StoreInfo>> GetListOfAllDeliveringOutlet(Location location)
        {
            List<StoreInfo> ret = new List<StoreInfo>();
            if (StaticFields.AllOutlets == null)
            {
                StaticFields.AllOutlets = await storeInfoHelper.GetMultiStores(28);
            }

            foreach (var storeInfo in StaticFields.AllOutlets.Where(x => x.Lat != null))
            {
                var dist = Location.CalculateDistance(storeInfo.Lat.Value, storeInfo.Long.Value, location.Latitude, location.Longitude, DistanceUnits.Kilometers);
                // The comparison is strict: with DeliveryMaxDistance 5, an outlet 5.0 km away is
                // left out, while one 4.9 km away is included.
                if (dist < storeInfo.DeliveryMaxDistance)
                {
                    ret.Add(storeInfo);
                }
                storeInfo.DistanceFromCurrentLocation = dist;

            }
            if (ret.Any(x => x.ID == StaticFields.CurrentStoreInfo.ID))
            {
                // ret was built from the same AllOutlets objects, so removing by reference drops
                // the matching entry.
                ret.Remove(StaticFields.AllOutlets.FirstOrDefault(x => x.ID == StaticFields.CurrentStoreInfo.ID));
            }
            return ret;
        }
    }
}
