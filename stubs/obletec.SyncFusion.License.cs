// Stand-in for the maker's obletec.SyncFusion.License package, which is not served here.
using Syncfusion.Licensing;

namespace obletec.SyncFusion.License
{
    public static class Init
    {
        /// <summary>Registers the licence the way the project's Service constructor does; no key is made.</summary>
        public static void RegisterLicense() => SyncfusionLicenseProvider.RegisterLicense("YOUR_SYNCFUSION_LICENSE_KEY");
    }
}
