/*
 * Fetches a list of strings from a fixed endpoint, sending a bearer Authorization header, and
 * deserializes the JSON body into a List<string>. Any failure in the request, the read or the
 * parse returns null instead of throwing, so callers must check for null.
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
    public class PaymentKeysHelper
    {
        public static async Task<List<string>> GetKeys()
        {
            try
            {


                string Url = "https://api.ixriza.example/api/ItemNotRequired";

                var req = WebRequest.Create(Url);
                req.Headers["Authorization"] = "Bearer YOUR_API_TOKEN";

                // The request runs on a thread-pool task; an HTTP error status makes
                // GetResponseAsync throw, and the catch turns that into null.
                using (var res = await Task.Run(async () => { return await req.GetResponseAsync(); }))
                {
                    string json = new StreamReader(res.GetResponseStream()).ReadToEnd().Trim();
                    JsonSerializerSettings setting = new JsonSerializerSettings();
                    setting.DateFormatHandling = DateFormatHandling.MicrosoftDateFormat;
                    setting.DateTimeZoneHandling = DateTimeZoneHandling.Local;

                    return JsonConvert.DeserializeObject<List<string>>(json, setting);
                }
            }
            catch
            {
                return null;
            }
        }
    }
}
