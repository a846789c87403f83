/*
 * Looks up vouchers through the web API. GetVoucher deserializes one code for the current store.
 * GetAllVoucher returns the raw JSON for a fixed BusinessId. Both return null on any failure.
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
using Xamarin.Forms.Maps;
using TalviRen.Helper;
using System.IO;

namespace TalviRen.APIPost
{
	public class VoucherPostHelper
	{
        public async Task<VoucherCode> GetVoucher(string code)
        {
            try
            {
                // The code is URL-escaped and a null code is sent as empty.
                // StaticFields.CurrentStoreInfo must be set, or the ID access throws and the catch
                // returns null.
                string Url = "https://api.ixriza.example/api/avoucher?code=" + Uri.EscapeDataString(code ?? "") +
                    "&BusinessId=" + StaticFields.CurrentStoreInfo.ID;

                var req = WebRequest.Create(Url);

                using (var res = await Task.Run(async () => { return await req.GetResponseAsync(); }))
                {
                    string json = new StreamReader(res.GetResponseStream()).ReadToEnd().Trim();
                    return (JsonConvert.DeserializeObject<VoucherCode>(json.Replace("k__BackingField", "").Replace("<", "").Replace(">", "")));
                }
            }
            catch
            {
                return null;
            }
        }

        public async Task<string> GetAllVoucher()
        {
            try
            {
                // The BusinessId is fixed in the URL, so this result does not follow the current
                // store.
                string Url = "https://api.ixriza.example/api/avoucher?BusinessId=28";
                    

                var req = WebRequest.Create(Url);

                using (var res = await Task.Run(async () => { return await req.GetResponseAsync(); }))
                {
                    string json = new StreamReader(res.GetResponseStream()).ReadToEnd().Trim();
                    // The trimmed body is returned without the backing-field clean-up that
                    // GetVoucher applies.
                    return json;
                }
            }
            catch
            {
                return null;
            }
        }
    }
}
