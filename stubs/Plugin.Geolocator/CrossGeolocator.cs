// Stand-in for Plugin.Geolocator (CrossGeolocator, Abstractions.IGeolocator, Abstractions.Position): no GPS off
// a phone; a fix is the position the phone stand-in set (CrossGeolocator.Fix; null = no fix, the call fails
// as a phone's does when its GPS times out).
using System;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Geolocator.Abstractions;

namespace Plugin.Geolocator.Abstractions
{
    public class Position
    {
        public Position() { }
        public Position(double latitude, double longitude) { Latitude = latitude; Longitude = longitude; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    public interface IGeolocator
    {
        double DesiredAccuracy { get; set; }
        bool IsGeolocationAvailable { get; }
        bool IsGeolocationEnabled { get; }
        Task<Position> GetPositionAsync(TimeSpan? timeout = null, CancellationToken? token = null, bool includeHeading = false);
    }
}

namespace Plugin.Geolocator
{
    public static class CrossGeolocator
    {
        public static IGeolocator Current { get; } = new StandInGeolocator();

        // ---- hook for the phone stand-in and tests ----
        public static bool Available { get; set; } = true;
        public static bool Enabled { get; set; } = true;
        /// <summary>Where the device is; null: no fix can be had.</summary>
        public static Position Fix { get; set; }

        private sealed class StandInGeolocator : IGeolocator
        {
            public double DesiredAccuracy { get; set; } = 100;
            public bool IsGeolocationAvailable => Available;
            public bool IsGeolocationEnabled => Enabled;

            public Task<Position> GetPositionAsync(TimeSpan? timeout = null, CancellationToken? token = null, bool includeHeading = false)
            {
                var fix = Fix;
                if (!Available || !Enabled || fix == null) return Task.FromException<Position>(new TaskCanceledException("No position could be had."));
                return Task.FromResult(new Position(fix.Latitude, fix.Longitude));
            }
        }
    }
}
