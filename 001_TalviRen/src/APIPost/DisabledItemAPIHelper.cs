/*
 * Fetches the list of disabled items for an id from the REST API, putting the id in the URL path,
 * as in DisabledItems/5, rather than the query string.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using TalviRen.CustomModels;
using Newtonsoft.Json;

namespace TalviRen.APIPost
{
    public class DisabledItemAPIHelper
    { 
        public static async Task<List<DisabledItem>> GetDisabledItems(int Id)
        {
            try
            {
                string Url = "https://api.orderhub.example/api/DisabledItems/" + Id;

                WebRequest request = WebRequest.Create(Url);
                using (WebResponse response = await Task.Run(async () => { return await request.GetResponseAsync(); }))
                {
                    Stream stream = response.GetResponseStream(); 
                    StreamReader sr = new StreamReader(stream);

                    string json = sr.ReadToEnd().Trim();
                    // When parsing, Json.NET converts date values to the local time zone; the
                    // Microsoft date format setting governs how dates would be written.
                    var settings = new JsonSerializerSettings
                    {
                        DateFormatHandling = DateFormatHandling.MicrosoftDateFormat,
                        DateTimeZoneHandling = DateTimeZoneHandling.Local
                    };
                    return JsonConvert.DeserializeObject<List<DisabledItem>>(json, settings);
                }
            }
            catch 
            { 
                // Any failure returns null.
                return null;
            }
        }
    }
}
