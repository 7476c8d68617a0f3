// Stand-in for Xamarin.Forms.Maps.Geocoder: a phone asks the platform's geocoding service; here it answers
// with what stubs/Phone sets in the two hooks below (no answer when unset) and records each question.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Forms.Maps
{
    public class Geocoder
    {
        /// <summary>Set by stubs/Phone: the addresses of a point.</summary>
        public static Func<Position, IEnumerable<string>> AddressesForPosition;
        /// <summary>Set by stubs/Phone: the points of an address.</summary>
        public static Func<string, IEnumerable<Position>> PositionsForAddress;
        /// <summary>What the app asked: a Position or an address string, in order.</summary>
        public static readonly List<object> Requests = new List<object>();

        public Task<IEnumerable<string>> GetAddressesForPositionAsync(Position position)
        {
            lock (Requests) Requests.Add(position);
            return Task.FromResult((AddressesForPosition?.Invoke(position) ?? Enumerable.Empty<string>()).ToList().AsEnumerable());
        }

        public Task<IEnumerable<Position>> GetPositionsForAddressAsync(string address)
        {
            lock (Requests) Requests.Add(address);
            return Task.FromResult((PositionsForAddress?.Invoke(address) ?? Enumerable.Empty<Position>()).ToList().AsEnumerable());
        }
    }
}
