using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TalviRen.Tests
{
    /// <summary>
    /// The app as a user starts it: the Android head on the stand-in phone, in a process of its own, against the
    /// stub API that the test command runs. Commands go in as typed; the whole screen transcript comes back.
    /// </summary>
    sealed class PhoneRun
    {
        public const string NearPhase7 = "30.7105,76.72";
        static readonly string Log = Environment.GetEnvironmentVariable("TALVIREN_API_LOG");
        readonly Process process;
        readonly StringBuilder output = new StringBuilder();

        public string Data { get; }

        public PhoneRun(string data = null, string location = NearPhase7, string permission = "granted", string google = "")
        {
            Data = data ?? Directory.CreateTempSubdirectory("talviren-test-").FullName;
            var info = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "TalviRen.Droid.dll"))
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false
            };
            info.Environment["DEVICE_DATA"] = Data;
            info.Environment["DEVICE_LOCATION"] = location;
            info.Environment["DEVICE_LOCATION_PERMISSION"] = permission;
            info.Environment["DEVICE_GOOGLE_ACCOUNT"] = google;
            process = Process.Start(info);
            process.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
            process.ErrorDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
        }

        public PhoneRun Send(params string[] commands)
        {
            foreach (var command in commands)
            {
                process.StandardInput.WriteLine(command);
            }
            process.StandardInput.Flush();
            return this;
        }

        /// <summary>
        /// Waits until the app has printed a text.
        /// </summary>
        public PhoneRun WaitFor(string text)
        {
            for (int i = 0; i < 600; i++)
            {
                lock (output)
                {
                    if (output.ToString().Contains(text))
                    {
                        return this;
                    }
                }
                Thread.Sleep(100);
            }
            throw new TimeoutException("the app did not print " + text);
        }

        /// <summary>
        /// Logs in with a phone number and the code the stub API texts to it for this login.
        /// </summary>
        public PhoneRun LogIn(string phone)
        {
            int nth = Regex.Matches(File.ReadAllText(Log), "SMS to " + phone + ": ").Count + 1;
            Send("type entryPhone " + phone, "tap Continue");
            return Send("type entryOTP " + Otp(phone, nth), "tap Submit", "wait 1");
        }

        /// <summary>
        /// The code of the nth text message the stub API sent to a phone number, once it is sent.
        /// </summary>
        public static string Otp(string phone, int nth = 1)
        {
            for (int i = 0; i < 600; i++)
            {
                var codes = Regex.Matches(File.ReadAllText(Log), "SMS to " + phone + @": <#> (\d+)");
                if (codes.Count >= nth)
                {
                    return codes[nth - 1].Groups[1].Value;
                }
                Thread.Sleep(100);
            }
            throw new TimeoutException("no SMS to " + phone);
        }

        /// <summary>
        /// Ends the run and returns all the app printed.
        /// </summary>
        public string Quit()
        {
            Send("quit");
            process.StandardInput.Close();
            Assert.True(process.WaitForExit(120000), "the app did not end");
            process.WaitForExit();
            lock (output) return output.ToString();
        }

        /// <summary>
        /// What the app printed at its start, before the first command.
        /// </summary>
        public static string Start(string transcript)
        {
            int end = transcript.IndexOf("\n> ");
            return end < 0 ? transcript : transcript.Substring(0, end);
        }

        /// <summary>
        /// What the screen printed after the nth run of a command, up to the next command.
        /// </summary>
        public static string After(string transcript, string command, int nth = 1)
        {
            int start = -1;
            for (int i = 0; i < nth; i++)
            {
                start = transcript.IndexOf("> " + command + "\n", start + 1);
                Assert.True(start >= 0, "command not run: " + command + "\n" + transcript);
            }
            int end = transcript.IndexOf("\n> ", start + 2);
            return end < 0 ? transcript.Substring(start) : transcript.Substring(start, end - start);
        }

        /// <summary>
        /// The id of the stub API's customer with this phone number (signed up if new).
        /// </summary>
        public static int Customer(string phone)
        {
            return int.Parse(Regex.Match(Api(HttpMethod.Get, "https://api.ixriza.example/api/ACustomer/ByPhone?phone=" + phone), "\"ID\":(\\d+)").Groups[1].Value);
        }

        /// <summary>
        /// A cash order of one Paneer Tikka at the Phase 7 outlet, placed on the stub API for a customer.
        /// </summary>
        public static string PlaceOrder(int customerId)
        {
            return Api(HttpMethod.Post, "https://api.orderhub.example/api/AOrder", "{\"CustomerID\":" + customerId + ",\"BusinessDetailID\":101,\"PaymentType\":\"Cash On Delivery\","
                + "\"Status\":\"Sent To Printer\",\"DeliveryType\":\"c\",\"OrderTotal\":249,\"SubTotal\":271.45,\"OrderItems\":[{\"ID\":1,\"MenuItemId\":1001,"
                + "\"Name\":\"Paneer Tikka\",\"Price\":249,\"Qta\":1,\"Total\":249,\"OrderText\":\"Paneer Tikka\",\"ItemType\":\"MenuItem\",\"OrderModels\":[]}]}");
        }

        /// <summary>
        /// A call to the stub API's outlet or publisher side.
        /// </summary>
        public static string Api(HttpMethod method, string url, string json = null)
        {
            using var client = new HttpClient();
            var request = new HttpRequestMessage(method, url);
            if (json != null)
            {
                request.Content = new StringContent(json, Encoding.UTF8, "application/json");
            }
            var response = client.Send(request);
            response.EnsureSuccessStatusCode();
            return response.Content.ReadAsStringAsync().Result;
        }
    }
}
