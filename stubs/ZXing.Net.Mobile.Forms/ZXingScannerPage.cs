// Stand-in for ZXing.Net.Mobile.Forms.ZXingScannerPage: while the page is shown and scanning, the picture
// the camera sees (ImageToScan, set by stubs/Phone) is decoded with ZXing.Net and OnScanResult is raised,
// off the UI thread as on a phone, with what it found. No barcode in the picture: nothing is raised.
using System.Threading.Tasks;
using SkiaSharp;
using Xamarin.Forms;
using ZXing.Mobile;

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingScannerPage : ContentPage
    {
        public delegate void ScanResultDelegate(Result result);

        /// <summary>Set by stubs/Phone: the encoded image (PNG, JPEG...) in front of the camera; null for none.</summary>
        public static byte[] ImageToScan { get; set; }

        readonly MobileBarcodeScanningOptions options;

        public ZXingScannerPage(MobileBarcodeScanningOptions options = null)
        {
            this.options = options ?? new MobileBarcodeScanningOptions();
        }

        public bool IsScanning { get; set; }

        public event ScanResultDelegate OnScanResult;

        protected override void OnAppearing()
        {
            base.OnAppearing();
            IsScanning = true;
            var image = ImageToScan;
            if (image != null)
                Task.Run(() =>
                {
                    var result = Decode(image, options);
                    if (result != null && IsScanning)
                        OnScanResult?.Invoke(result);
                });
        }

        protected override void OnDisappearing()
        {
            IsScanning = false;
            base.OnDisappearing();
        }

        static Result Decode(byte[] image, MobileBarcodeScanningOptions options)
        {
            using (var decoded = SKBitmap.Decode(image))
            using (var bitmap = decoded?.Copy(SKColorType.Bgra8888))
            {
                if (bitmap == null)
                    return null;
                var reader = new BarcodeReaderGeneric { TryInverted = options.TryInverted ?? false };
                reader.Options.TryHarder = options.TryHarder ?? false;
                return reader.Decode(bitmap.Bytes, bitmap.Width, bitmap.Height, RGBLuminanceSource.BitmapFormat.BGRA32);
            }
        }
    }
}
