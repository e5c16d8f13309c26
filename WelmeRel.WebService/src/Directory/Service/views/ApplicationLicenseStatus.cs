/*
 * Serializes one application's licence figures under the name applicationLicenseStatus; the bag
 * constructor copies ID and Name, maps MaxUsers to LicenseLimit and maps LicensedUserCount to
 * LicenseUsed.
 */
using Privitix.Directory;
using Privitix.Serialization;

namespace WelmeRel.Directory.Service.views
{
    [Serialize("applicationLicenseStatus")]
    public class ApplicationLicenseStatus
    {
        public ApplicationLicenseStatus()
        {
        }

        public ApplicationLicenseStatus(ApplicationBag bag)
        {
            ID = bag.ID;
            Name = bag.Name;
            LicenseLimit = bag.MaxUsers;
            LicenseUsed = bag.LicensedUserCount;
        }

        [Serialize("id")]
        public int ID { get; set; }

        [Serialize]
        public string Name { get; set; }

        [Serialize]
        public int LicenseLimit { get; set; }

        [Serialize]
        public int LicenseUsed { get; set; }
    }
}
