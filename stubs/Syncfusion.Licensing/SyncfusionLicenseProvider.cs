// Stand-in for Syncfusion.Licensing (paid, not served here): registering a key is kept, and the
// licence check always fails.
namespace Syncfusion.Licensing
{
    public enum Platform
    {
        Android,
    }

    public static class SyncfusionLicenseProvider
    {
        static string _licenseKey;

        public static void RegisterLicense(string licenseKey)
        {
            _licenseKey = licenseKey;
        }

        /// <summary>Always false: no Syncfusion licence can be validated by this stand-in.</summary>
        public static bool ValidateLicense(Platform platform, out string message)
        {
            message = string.IsNullOrEmpty(_licenseKey)
                ? $"Syncfusion licence check failed for {platform}: no licence key was registered."
                : $"Syncfusion licence check failed for {platform}: the registered key is not a valid licence.";
            return false;
        }
    }
}
