/*
 * Fetches store data from the web API: one store's details, a chain's outlets and delivery fees.
 * GetStoreInfo compares the fetched store's MenuRatesId with StaticFields.CurrentStoreInfo and may
 * set StaticFields.updateMenuOnStoreChange. GetMultiStores writes the upcoming outlets into
 * StaticFields.upComingOutlets. Both are side effects on shared static state. Every method returns
 * null on any request or parse failure.
 */
using Newtonsoft.Json;
using System.Net;
using System.Threading.Tasks;
using TalviRen.CustomModels;
using System.IO;
using System.Collections.Generic;
using TalviRen.SubPages;
using System.Linq;
using System;

namespace TalviRen.APIPost
{
    public class StoreInfoHelper
    {


        public async Task<StoreInfo> GetStoreInfo(int Id)
        {
            try
            {
                string Url = "https://api.ixriza.example/api/ABusinessDetail/" + Id;

                var req = WebRequest.Create(Url);

                using (var res = await Task.Run(async () => { return await req.GetResponseAsync(); }))
                {
                    string json = new StreamReader(res.GetResponseStream()).ReadToEnd().Trim();
                    JsonSerializerSettings setting = new JsonSerializerSettings();
                    setting.DateFormatHandling = DateFormatHandling.MicrosoftDateFormat;
                    setting.DateTimeZoneHandling = DateTimeZoneHandling.Local;

           
                    // If the body is the JSON literal null, storeInfo is null and the comparison below
                    // throws, so the method returns null.
                    var storeInfo = JsonConvert.DeserializeObject<StoreInfo>(json, setting);

                    // The flag is raised only when a store is already current, the app is past its
                    // first load, and the menu rate id differs; for example, current MenuRatesId 3
                    // and fetched 5 sets it. This method only ever sets it to true, and it does
                    // not replace CurrentStoreInfo.
                    if (StaticFields.CurrentStoreInfo != null 
                        && !StaticFields.AppOpenedJustNow
                        && StaticFields.CurrentStoreInfo.MenuRatesId !=storeInfo.MenuRatesId)
                    {
                        StaticFields.updateMenuOnStoreChange = true;
                    }
                        return storeInfo;

                }
            }
            catch (System.Exception)
            {
                return null;
            }
        }

        public async Task<List<StoreInfo>> GetMultiStores(int Id)
        {
            try
            {

                string Url = "https://api.ixriza.example/api/MultiChainStores/" + Id;

                var req = WebRequest.Create(Url);

                using (var res = await Task.Run(async () => { return await req.GetResponseAsync(); }))
                {
                    string json = new StreamReader(res.GetResponseStream()).ReadToEnd().Trim();
                    JsonSerializerSettings setting = new JsonSerializerSettings();
                    setting.DateFormatHandling = DateFormatHandling.MicrosoftDateFormat;
                    setting.DateTimeZoneHandling = DateTimeZoneHandling.Local;

                    // If the body deserializes to null, the Where calls below throw and the method
                    // returns null without touching upComingOutlets.
                    var storesInfo = JsonConvert.DeserializeObject<List<StoreInfo>>(json, setting);
                    // The list is split by IsUpcoming: upcoming outlets are stored for other code
                    // and the rest are returned. For example, five stores with two upcoming leaves
                    // two stored and three returned.
                    StaticFields.upComingOutlets =
                        storesInfo.Where(x => x.IsUpcoming).ToList();


                    return
                      storesInfo.Where(x => !x.IsUpcoming).ToList();

                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Static, unlike the two methods above, so it needs no instance; it returns the
        /// DeliveryFee list for the id as sent, or null on failure.
        /// </summary>
        public static async Task<List<DeliveryFee>> GetDeliveryInfo(int Id)
        {
            try
            {

                string Url = "https://api.ixriza.example/api/ADeliveryFee/" + Id;

                var req = WebRequest.Create(Url);

                using (var res = await Task.Run(async () => { return await req.GetResponseAsync(); }))
                {
                    string json = new StreamReader(res.GetResponseStream()).ReadToEnd().Trim();
                    JsonSerializerSettings setting = new JsonSerializerSettings();
                    setting.DateFormatHandling = DateFormatHandling.MicrosoftDateFormat;
                    setting.DateTimeZoneHandling = DateTimeZoneHandling.Local;

                    return JsonConvert.DeserializeObject<List<DeliveryFee>>(json, setting);

                }
            }
            catch
            {
                return null;
            }
        }
    }
}
