// Stand-in for Syncfusion.Licensing (SyncfusionLicenseProvider). The stand-in controls need no
// licence, so registering one keeps nothing: no key is made, stored or checked.
namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        public static void RegisterLicense(string licenseKey)
        {
        }
    }
}
