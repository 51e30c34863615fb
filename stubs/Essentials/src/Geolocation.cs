// Stand-in for Xamarin.Essentials' Geolocation, Location and the exceptions the app catches: the
// position is the phone's (StandIn.Phone.Position), given only with the location permission granted and
// location turned on.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Geolocation
    {
        /// <summary>The phone's position, or null when it has none.</summary>
        public static async Task<Location> GetLocationAsync(GeolocationRequest request)
        {
            if (await new Permissions.LocationWhenInUse().CheckStatusAsync() != PermissionStatus.Granted)
            {
                throw new PermissionException("The location permission has not been granted.");
            }
            if (!global::StandIn.Phone.LocationOn)
            {
                throw new FeatureNotEnabledException("Location is turned off on the phone.");
            }
            var position = global::StandIn.Phone.Position;
            return position == null ? null : new Location(position.Value.Latitude, position.Value.Longitude);
        }
    }

    /// <summary>What the app asks of a position; the phone gives the one it has at once, within any timeout.</summary>
    public class GeolocationRequest
    {
        public GeolocationRequest(GeolocationAccuracy accuracy, TimeSpan timeout)
        {
        }
    }

    public enum GeolocationAccuracy
    {
        Medium,
    }

    public class Location
    {
        private const double EarthRadiusKilometers = 6371.0;

        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }

        /// <summary>The great-circle distance between the two locations.</summary>
        public static double CalculateDistance(Location locationStart, Location locationEnd, DistanceUnits units)
        {
            var lat1 = ToRadians(locationStart.Latitude);
            var lat2 = ToRadians(locationEnd.Latitude);
            var dLat = lat2 - lat1;
            var dLon = ToRadians(locationEnd.Longitude - locationStart.Longitude);
            var a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) + Math.Cos(lat1) * Math.Cos(lat2) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            return EarthRadiusKilometers * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
        }

        private static double ToRadians(double degrees)
        {
            return degrees * Math.PI / 180;
        }
    }

    public enum DistanceUnits
    {
        Kilometers,
    }

    public class FeatureNotSupportedException : NotSupportedException
    {
    }

    public class FeatureNotEnabledException : InvalidOperationException
    {
        public FeatureNotEnabledException(string message) : base(message)
        {
        }
    }
}
