/*
 * Loads the restricted areas for a business from the web API and tests whether a coordinate lies
 * inside an area's latitude and longitude box. GetRestrictedLocation returns null on any error;
 * IsWithinBoundingBox is a pure check that callers can run against each returned area.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Net.NetworkInformation;
using TalviRen.CustomModels;
using TalviRen.SubPages;
using Xamarin.Forms;
using Rg.Plugins.Popup.Extensions;
using Newtonsoft.Json;
using System.Net;
using Xamarin.Essentials;
using System.Collections.Generic;
using Xamarin.Forms.Maps;
using TalviRen.Helper;
using System.IO;

namespace TalviRen.APIPost
{
    public class RestrictedAreaHelper
    {
        public async Task<List<TalviRen.CustomModels.RestrictedLocation>> GetRestrictedLocation(int busId)
        {
            try
            {
                string Url = "https://api.ixriza.example/api/RestrictedAreas/GetLocations?busId=" + busId;

                var req = WebRequest.Create(Url);

                using (var res = await Task.Run(async () => { return await req.GetResponseAsync(); }))
                {
                    string json = new StreamReader(res.GetResponseStream()).ReadToEnd().Trim();
                    // Stripping "k__BackingField", "<" and ">" turns auto-property backing field
                    // names such as "<minLat>k__BackingField" into "minLat", so they match the
                    // model's members.
                    return JsonConvert.DeserializeObject<List<TalviRen.CustomModels.RestrictedLocation>>(json.Replace("k__BackingField", "").Replace("<", "").Replace(">", ""));
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// All four edges are inclusive: for latitude 10 to 20 and longitude 30 to 40, the point
        /// (20, 35) is inside and (20.1, 35) is not.
        /// </summary>
        public static bool IsWithinBoundingBox(double locationLat, double locationLon, TalviRen.CustomModels.RestrictedLocation area)
        {
            return locationLat >= area.minLat && locationLat <= area.maxLat &&
                   locationLon >= area.minLon && locationLon <= area.maxLon;
        }

    }
}
