// Stand-in for Xamarin.Essentials.FeatureNotSupportedException: what a device call throws where the device lacks it.
using System;

namespace Xamarin.Essentials
{
    public class FeatureNotSupportedException : NotSupportedException
    {
        public FeatureNotSupportedException() { }
        public FeatureNotSupportedException(string message) : base(message) { }
    }
}
