// A stand-in for the maker's licence service, which can't be had here. It always refuses: no key
// exists and none is made, and no setting, environment variable, date or flag passes it.
using System;

namespace GalvoRix
{
    public class LicenseManager
    {
        public static readonly LicenseManager Instance = new LicenseManager();

        public bool ValidateKey(string product)
        {
            return false;
        }
    }

    public class LicenseException : Exception
    {
        public LicenseException(string message) : base(message)
        {
        }
    }
}
