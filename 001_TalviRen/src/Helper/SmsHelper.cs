/*
 * Sends a one-time code by placing it in a GET query string, then reads the reply body as a
 * boolean.
 */
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace TalviRen.Helper
{
    public static class SmsHelper
    {
        public static async Task<bool> SendOtp(string mobileNumber, string otp, string hashKey)
        {
            try
            {
                var signature = "YOUR_OTP_HASH_KEY";
                // Number and code are URL-escaped, with null treated as empty, so the query string
                // stays well-formed.
                var webRequest = WebRequest.Create($"https://api.ordering.example/api/AOtp?mobileNumber={Uri.EscapeDataString(mobileNumber ?? string.Empty)}&otp={Uri.EscapeDataString(otp ?? string.Empty)}&hashKey={signature}");
                using var response = await webRequest.GetResponseAsync();
                System.IO.Stream dataStream = response.GetResponseStream();
                using var reader = new StreamReader(dataStream);
                var responseFromserver = await reader.ReadToEndAsync();
                // Convert.ToBoolean accepts "true" or "false" in any case, ignoring surrounding
                // whitespace; any other body throws FormatException.
                bool ret = Convert.ToBoolean(responseFromserver);
                return ret;
            }
            catch (Exception)
            {
                // Network, HTTP-error and parse failures all end here and report false, the same
                // value as a refused send.
                return false;
            }

        }
    }
}
