// Stand-in for the Xamarin.Forms.Maps package (not served here): the map view and its geometry types
// as the app uses them. Nothing is drawn; MoveToRegion sets VisibleRegion, which raises PropertyChanged.
using System;
using Xamarin.Forms;

namespace Xamarin.Forms.Maps
{
    public enum MapType { Street, Satellite, Hybrid }

    public struct Position
    {
        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }
        public double Longitude { get; }
    }

    public struct Distance
    {
        public double Meters { get; }

        Distance(double meters) { Meters = meters; }

        public static Distance FromMeters(double meters) => new Distance(meters);
    }

    public class MapSpan
    {
        public MapSpan(Position center, double latitudeDegrees, double longitudeDegrees)
        {
            Center = center;
            LatitudeDegrees = latitudeDegrees;
            LongitudeDegrees = longitudeDegrees;
        }

        public Position Center { get; }
        public double LatitudeDegrees { get; }
        public double LongitudeDegrees { get; }

        public static MapSpan FromCenterAndRadius(Position center, Distance radius)
        {
            double degrees = radius.Meters / 111320.0 * 2;
            return new MapSpan(center, degrees, degrees / Math.Max(Math.Cos(center.Latitude * Math.PI / 180), 0.01));
        }
    }

    public class Pin
    {
        public string Label { get; set; }
        public Position Position { get; set; }
    }

    public class Map : View
    {
        MapSpan visibleRegion;

        public bool HasScrollEnabled { get; set; }
        public bool HasZoomEnabled { get; set; }
        public bool IsShowingUser { get; set; }
        public MapType MapType { get; set; }

        public MapSpan VisibleRegion
        {
            get => visibleRegion;
            private set
            {
                visibleRegion = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The library throws on a null span and only hands the move to the platform renderer,
        /// which sets VisibleRegion later; here VisibleRegion changes at once.
        /// </summary>
        public void MoveToRegion(MapSpan mapSpan) => VisibleRegion = mapSpan;
    }
}
