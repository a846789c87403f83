using System.IO;
using System.Net;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace TalviRen.APIPost
{
    /// <summary>
    /// One request to the APIs, for the helpers that read and write customers, addresses, orders and
    /// menus. A body is sent as JSON. Any failure, an error status included, gives null (or default).
    /// </summary>
    public static class ApiRequest
    {
        public static async Task<string> SendText(string method, string url, object body = null)
        {
            try
            {
                var req = WebRequest.Create(url);
                req.Method = method;
                if (body != null)
                {
                    req.ContentType = "application/json";
                    // Closing the writer completes the body before the response is requested.
                    using (var streamWriter = new StreamWriter(await Task.Run(async () => { return await req.GetRequestStreamAsync(); })))
                    {
                        streamWriter.Write(JsonConvert.SerializeObject(body));
                    }
                }

                using (var res = await Task.Run(async () => { return await req.GetResponseAsync(); }))
                {
                    return new StreamReader(res.GetResponseStream()).ReadToEnd().Trim();
                }
            }
            catch
            {
                return null;
            }
        }

        public static async Task<T> Send<T>(string method, string url, object body = null)
        {
            try
            {
                return JsonConvert.DeserializeObject<T>(await SendText(method, url, body));
            }
            catch
            {
                return default(T);
            }
        }
    }
}
