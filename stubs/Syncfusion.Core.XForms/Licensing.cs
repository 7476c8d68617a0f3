// Stand-in for Syncfusion.Licensing.SyncfusionLicenseProvider: the component vendor's key registration
// (not the app's licence check). Nothing is unlocked by it here; it only accepts the call.
namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        public static void RegisterLicense(string licenseKey) { }
    }
}
