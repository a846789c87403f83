// Stand-in for Xamarin.Essentials' Location, DistanceUnits, Geolocation and Permissions: the device's position
// and the location permission come from DeviceState.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum DistanceUnits { Kilometers, Miles }

    public class Location
    {
        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }
        public double Longitude { get; set; }

        // Great-circle distance (haversine) on a sphere of the mean Earth radius.
        public static double CalculateDistance(double latitudeStart, double longitudeStart, double latitudeEnd, double longitudeEnd, DistanceUnits units)
        {
            double Rad(double d) => d * Math.PI / 180;
            var dLat = Rad(latitudeEnd - latitudeStart);
            var dLon = Rad(longitudeEnd - longitudeStart);
            var a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) + Math.Cos(Rad(latitudeStart)) * Math.Cos(Rad(latitudeEnd)) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            var km = 6371 * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
            return units == DistanceUnits.Miles ? km / 1.609344 : km;
        }
    }

    public enum GeolocationAccuracy { Default, Lowest, Low, Medium, High, Best }

    public class GeolocationRequest
    {
        public GeolocationRequest(GeolocationAccuracy accuracy, TimeSpan timeout) { }
    }

    public class PermissionException : Exception
    {
        public PermissionException(string message) : base(message) { }
    }

    public static class Geolocation
    {
        static Task<Location> Current()
        {
            if (!DeviceState.LocationPermissionGranted) return Task.FromException<Location>(new PermissionException("LocationWhenInUse permission was not granted: Denied"));
            var l = DeviceState.Location;
            return Task.FromResult(l == null ? null : new Location(l.Latitude, l.Longitude));
        }

        public static Task<Location> GetLocationAsync(GeolocationRequest request) => Current();

        public static Task<Location> GetLastKnownLocationAsync() => Current();
    }

    public enum PermissionStatus { Unknown, Denied, Disabled, Granted, Restricted }

    public static class Permissions
    {
        public class LocationWhenInUse { }

        // Only the location permission is modelled; it was refused before when denied, so asking again does not
        // show a dialog: the user has to grant it in the device's settings.
        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : new() =>
            Task.FromResult(typeof(TPermission) != typeof(LocationWhenInUse) || DeviceState.LocationPermissionGranted ? PermissionStatus.Granted : PermissionStatus.Denied);

        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : new() => CheckStatusAsync<TPermission>();
    }
}
