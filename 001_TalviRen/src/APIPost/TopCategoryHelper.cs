/*
 * Fetches the top categories for a menu rate id and returns the JSON text, with backing-field
 * markers stripped, for the caller to deserialize. It returns null on any failure.
 */
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Net;
using Xamarin.Forms.Maps;
using System.IO;
using System;

namespace TalviRen.APIPost
{
    public class TopCategoryHelper
    {
        public async Task<string> GetTopCategories(int menuRateId)
        {
            try
            {
                string Url = "https://api.ixriza.example/api/TopCategory?Id=" + menuRateId;

                var req = WebRequest.Create(Url);

                using (var res = await Task.Run(async () => { return await req.GetResponseAsync(); }))
                {
                    string json = new StreamReader(res.GetResponseStream()).ReadToEnd().Trim();
                    // Removing "k__BackingField", "<" and ">" turns names such as
                    // "<Name>k__BackingField" into "Name".
                    return (json.Replace("k__BackingField", "").Replace("<", "").Replace(">", ""));
                }
            }
            catch
            {
                return null;
            }
        }
    }
}
