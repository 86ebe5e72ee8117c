// Stand-in for the Syncfusion licence registration (Syncfusion.Licensing). It only records the key it is given;
// it unlocks nothing and checks nothing.
namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        public static string RegisteredKey { get; private set; }

        public static void RegisterLicense(string key)
        {
            RegisteredKey = key;
        }
    }
}
