// Stand-in for ZXing.Mobile.MobileBarcodeScanningOptions: the decoder hints the scanner page hands to ZXing.Net.
namespace ZXing.Mobile
{
    public class MobileBarcodeScanningOptions
    {
        public bool? TryHarder { get; set; }
        public bool? TryInverted { get; set; }
    }
}
