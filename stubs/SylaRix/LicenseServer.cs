// Stand-in for the licensing vendor's activation server (SylaRix), which cannot be had here.
// It refuses every key, so no key turns on a paid mode; the trial (TimeBomb) stays the only gate.
namespace SylaRix
{
    public static class LicenseServer
    {
        /// <summary>
        /// Sends the key to the server for the product; true when the server grants a licence.
        /// </summary>
        public static bool ActivateKey(string key, int productCode)
        {
            return false;
        }
    }
}
