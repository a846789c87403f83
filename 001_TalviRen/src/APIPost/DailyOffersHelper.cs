/*
 * Fetches daily offers, payment-mode settings, rush hours and order feedback from a REST API by
 * id, and posts new order feedback. Each getter builds a GET URL with the id appended, awaits the
 * response on a thread-pool task, reads the whole body as text and deserializes it with Json.NET
 * into the matching model. The methods share no state and can be called in any order. Any failure,
 * whether network, HTTP error status or unparseable JSON, is swallowed: getters return null and
 * the post returns 0, so callers must check for those values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using TalviRen.CustomModels;
using Newtonsoft.Json;

namespace TalviRen.APIPost
{
    public class DailyOffersHelper
    {
        /// <summary>
        /// The id goes into the query string, so Id = 7 requests DailyOffer?Id=7; the result is a
        /// list of offers, or null on any failure.
        /// </summary>
        public async Task<List<DailyOfferModel>> GetDailyOffer(int Id)
        {
            try
            {
                string Url = "https://api.orderhub.example/api/DailyOffer?Id=" + Id;

                WebRequest request = WebRequest.Create(Url);
                // For HTTP URLs a non-success status code makes the response call throw
                // WebException, so a 404 or 500 lands in the catch and returns null instead of
                // reaching deserialization.
                using (WebResponse response = await Task.Run(async () => { return await request.GetResponseAsync(); }))
                {
                    Stream stream = response.GetResponseStream();

                    StreamReader sr = new StreamReader(stream);

                    string json = sr.ReadToEnd().Trim();
                    return JsonConvert.DeserializeObject<List<DailyOfferModel>>(json);
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Same GET-and-deserialize steps against GlobalSet, but the body is read as one settings
        /// object rather than a list.
        /// </summary>
        public async Task<PaymentModeSetting> GetPaymentModeSetting(int Id)
        { 
            try
            {
                string Url = "https://api.orderhub.example/api/GlobalSet?Id=" + Id;

                WebRequest request = WebRequest.Create(Url);
                using (WebResponse response = await Task.Run(async () => { return await request.GetResponseAsync(); }))
                {
                    Stream stream = response.GetResponseStream();

                    StreamReader sr = new StreamReader(stream);

                    string json = sr.ReadToEnd().Trim(); 
                    return JsonConvert.DeserializeObject<PaymentModeSetting>(json);
                }
            }
            catch
            { 
                return null;
            }
        }

        /// <summary>
        /// Same steps against RushHours, returning a list, or null when the request or parsing
        /// throws.
        /// </summary>
        public async Task<List<RushHour>> GetRushHours(int Id)
        {
            try
            {
                string Url = "https://api.orderhub.example/api/RushHours?Id=" + Id;

                WebRequest request = WebRequest.Create(Url);
                using (WebResponse response = await Task.Run(async () => { return await request.GetResponseAsync(); }))
                {
                    Stream stream = response.GetResponseStream();

                    StreamReader sr = new StreamReader(stream);

                    string json = sr.ReadToEnd().Trim();
                    return JsonConvert.DeserializeObject<List<RushHour>>(json);
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Here the id is sent as the orderId query parameter rather than Id; any exception,
        /// including one from deserialization, yields null.
        /// </summary>
        public async Task<OrderFeedback> GetOrderFeedback(int Id)
        {
            try
            {
                string Url = "https://api.orderhub.example/api/OrderFeedbacks?orderId=" + Id;

                WebRequest request = WebRequest.Create(Url);
                using (WebResponse response = await Task.Run(async () => { return await request.GetResponseAsync(); }))
                {
                    Stream stream = response.GetResponseStream();

                    StreamReader sr = new StreamReader(stream);

                    string json = sr.ReadToEnd().Trim();
                    return JsonConvert.DeserializeObject<OrderFeedback>(json);
                }
            }
            catch (Exception e)
            {
                return null;
            }
        }


        /// <summary>
        /// Serializes the feedback to JSON and sends it as the POST body; returns 1 once a response
        /// arrives and 0 if any step throws.
        /// </summary>
        public async Task<int> PostOrderFeedback(OrderFeedback feedback)
        {
            try
            {
                try
                {
                    var feedbackUri = new Uri("https://api.orderhub.example/api/OrderFeedbacks");
                    WebRequest myWebRequest = WebRequest.Create(feedbackUri);
                    HttpWebRequest myHttpWebRequest = (HttpWebRequest)myWebRequest;
                    string data = JsonConvert.SerializeObject(feedback);
                    myHttpWebRequest.Method = "POST";
                    myHttpWebRequest.Accept = "application/json";
                    myHttpWebRequest.ContentType = "application/json";

                    // The body has to be written and the request stream closed by this using block
                    // before the response is requested, because that request sends the finished
                    // body.
                    using (var streamWriter = new StreamWriter(await Task.Run(async () => { return await myHttpWebRequest.GetRequestStreamAsync(); })))
                    {
                        streamWriter.Write(data);
                    }

                    using var response = await Task.Run(async () => { return await myWebRequest.GetResponseAsync(); });
                    Stream stream = response.GetResponseStream();
                    StreamReader sr = new StreamReader(stream, Encoding.Default);

                    // The response text is read but not inspected, so a return of 1 only reflects
                    // that the server answered with a success status.
                    string result = sr.ReadToEnd();
                    stream.Close();
                    return 1;
                }
                catch (Exception e)
                {
                    return 0;
                }
                
            }
            catch 
            { 
                return 0;
            }
        }
    }
}
