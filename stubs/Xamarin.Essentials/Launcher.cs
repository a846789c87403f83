// Stand-in for Xamarin.Essentials.Launcher and Map: other apps on the device. No other apps are installed but a
// browser, a dialer, a mail app and the maps app; what is opened is recorded in DeviceState.Opened.
using System;
using System.Globalization;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Launcher
    {
        static bool Openable(string uri)
        {
            var i = uri.IndexOf(':');
            var scheme = i < 0 ? "" : uri.Substring(0, i).ToLowerInvariant();
            return scheme == "http" || scheme == "https" || scheme == "tel" || scheme == "mailto";
        }

        public static Task<bool> CanOpenAsync(string uri) => Task.FromResult(Openable(uri));

        public static Task OpenAsync(Uri uri) => OpenAsync(uri.OriginalString);

        public static Task OpenAsync(string uri)
        {
            if (!Openable(uri)) throw new InvalidOperationException("No app on the device can open " + uri);
            DeviceState.Open(uri);
            return Task.CompletedTask;
        }
    }

    public static class Map
    {
        public static Task OpenAsync(Location location, MapLaunchOptions options)
        {
            var c = CultureInfo.InvariantCulture;
            DeviceState.Open("map " + location.Latitude.ToString(c) + "," + location.Longitude.ToString(c) + (string.IsNullOrEmpty(options?.Name) ? "" : " (" + options.Name + ")"));
            return Task.CompletedTask;
        }
    }

    public class MapLaunchOptions
    {
        public string Name { get; set; }
    }
}
