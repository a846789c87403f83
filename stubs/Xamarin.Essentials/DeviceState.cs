// Stand-in for the phone's own settings that Xamarin.Essentials reads (location, permission, storage),
// plus what the device's screen shows of other apps opened. Initial values come from environment variables.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Xamarin.Essentials
{
    public static class DeviceState
    {
        // The device's location fix; null when it has none (DEVICE_LOCATION="lat,lon").
        public static Location Location { get; set; }
        // Whether the app may read the location (DEVICE_LOCATION_PERMISSION="granted"|"denied").
        public static bool LocationPermissionGranted { get; set; }
        // Folder holding the app's preferences file (DEVICE_DATA).
        public static string DataFolder { get; set; }
        // What was handed to other apps (browser, dialer, maps), in order.
        public static List<string> Opened { get; } = new List<string>();
        // Set by the device: runs an action on its main thread (inline when already there).
        public static Action<Action> MainThreadInvoker { get; set; }

        static DeviceState()
        {
            var loc = Environment.GetEnvironmentVariable("DEVICE_LOCATION");
            if (!string.IsNullOrWhiteSpace(loc))
            {
                var p = loc.Split(',');
                Location = new Location(double.Parse(p[0].Trim(), CultureInfo.InvariantCulture), double.Parse(p[1].Trim(), CultureInfo.InvariantCulture));
            }
            LocationPermissionGranted = !string.Equals(Environment.GetEnvironmentVariable("DEVICE_LOCATION_PERMISSION")?.Trim(), "denied", StringComparison.OrdinalIgnoreCase);
            var data = Environment.GetEnvironmentVariable("DEVICE_DATA");
            DataFolder = string.IsNullOrWhiteSpace(data) ? Path.Combine(Path.GetTempPath(), "talviren-device") : data;
        }

        internal static void Open(string text)
        {
            lock (Opened) Opened.Add(text);
        }
    }
}
