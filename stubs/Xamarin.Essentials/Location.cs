// Stand-in for Xamarin.Essentials.Location and DistanceUnits: a point and the great-circle distance between two.
using System;

namespace Xamarin.Essentials
{
    public enum DistanceUnits { Kilometers, Miles }

    public class Location
    {
        public Location(double latitude, double longitude) { Latitude = latitude; Longitude = longitude; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }

        /// <summary>Haversine distance on a sphere of the Earth's mean radius.</summary>
        public static double CalculateDistance(Location from, Location to, DistanceUnits units)
        {
            double rad(double d) => d * Math.PI / 180;
            double dLat = rad(to.Latitude - from.Latitude), dLon = rad(to.Longitude - from.Longitude);
            double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2)
                     + Math.Cos(rad(from.Latitude)) * Math.Cos(rad(to.Latitude)) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            double km = 6371 * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
            return units == DistanceUnits.Miles ? km / 1.609344 : km;
        }
    }
}
