// Stand-in for CoreLocation and MapKit (Xamarin.iOS): map items and opening Maps through its URL.
using System;
using System.Globalization;
using Foundation;
using UIKit;

namespace CoreLocation
{
    public struct CLLocationCoordinate2D
    {
        public double Latitude, Longitude;

        public CLLocationCoordinate2D(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }
    }
}

namespace MapKit
{
    using CoreLocation;

    public enum MKDirectionsMode { Driving, Walking, Transit, Default }
    public enum MKMapType { Standard, Satellite, Hybrid }

    public struct MKCoordinateSpan
    {
        public double LatitudeDelta, LongitudeDelta;

        public MKCoordinateSpan(double latitudeDelta, double longitudeDelta)
        {
            LatitudeDelta = latitudeDelta;
            LongitudeDelta = longitudeDelta;
        }
    }

    public partial class MKPlacemarkAddress
    {
        public string Street { get; set; }
    }

    public partial class MKPlacemark : NSObject
    {
        public MKPlacemark(CLLocationCoordinate2D coordinate, MKPlacemarkAddress addressDictionary)
        {
            // In this stub, addressDictionary is dropped, so Street never reaches the placemark;
            // MapKit keeps the address with the placemark.
            Coordinate = coordinate;
        }

        public CLLocationCoordinate2D Coordinate { get; }
    }

    public partial class MKLaunchOptions
    {
        public MKDirectionsMode? DirectionsMode { get; set; }
        public CLLocationCoordinate2D? MapCenter { get; set; }
        public MKMapType? MapType { get; set; }
        public MKCoordinateSpan? MapSpan { get; set; }
    }

    public partial class MKMapItem : NSObject
    {
        MKMapItem() { }
        public MKMapItem(MKPlacemark placemark) { Placemark = placemark; }

        public string Name { get; set; }
        public MKPlacemark Placemark { get; }
        public bool IsCurrentLocation { get; private set; }

        public static MKMapItem MapItemForCurrentLocation() => new MKMapItem { IsCurrentLocation = true };

        // Maps opens from the first item to the last (one item: from the current location), as its URL says.
        public static bool OpenMaps(MKMapItem[] mapItems, MKLaunchOptions launchOptions = null)
        {
            var from = mapItems.Length > 1 ? mapItems[0] : MapItemForCurrentLocation();
            string url = "http://maps.apple.com/?saddr=" + Where(from) + "&daddr=" + Where(mapItems[mapItems.Length - 1]);
            // Only DirectionsMode is read here; MapType, MapCenter and MapSpan, which MapKit
            // applies when opening Maps, are ignored, as are the items' names.
            var mode = launchOptions?.DirectionsMode;
            if (mode != null && mode != MKDirectionsMode.Default)
                url += "&dirflg=" + (mode == MKDirectionsMode.Driving ? "d" : mode == MKDirectionsMode.Walking ? "w" : "r");
            UIApplication.SharedApplication.OpenUrl(new NSUrl(url));
            return true;
        }

        static string Where(MKMapItem item) => item.IsCurrentLocation ? "Current%20Location"
            : string.Format(CultureInfo.InvariantCulture, "{0},{1}", item.Placemark.Coordinate.Latitude, item.Placemark.Coordinate.Longitude);
    }
}
