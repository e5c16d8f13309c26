/*
 * Plain data holder for a license identifier and two status flags.
 */
namespace WelmeRel.Online.License
{
    public class KeyInfo
    {
        public string LicenseID { get; set; }

        public bool Duplicated { get; set; }

        public bool IsNew { get; set; }
    }
}
