// Stand-in for Xamarin.Essentials.Connectivity: the network state is the one the phone stand-in sets.
namespace Xamarin.Essentials
{
    public enum NetworkAccess { Unknown = 0, None = 1, Local = 2, ConstrainedInternet = 3, Internet = 4 }

    public static class Connectivity
    {
        /// <summary>Set by the phone stand-in; a phone answers it from its radios.</summary>
        public static NetworkAccess NetworkAccess { get; set; } = NetworkAccess.Internet;
    }
}
