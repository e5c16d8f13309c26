
/*
 * Links a named device mapper to a device definition through DeviceDefinitionID and serializes
 * through the Privitix Serialize attributes, with no Export method of its own.
 */
namespace WelmeRel.Admin.Service.ViewBags
{
    [Privitix.Serialization.Serialize]
    public class DeviceMapperBag : Privitix.Web.ViewBag
    {
        public DeviceMapperBag()
            : base()
        {
        }

        [Privitix.Serialization.Serialize("id")]
        public int ID
        {
            get { return iD; }
            set { iD = value; }
        }
        private int iD;

        [Privitix.Serialization.Serialize]
        public string Name
        {
            get { return name; }
            set { name = value; }
        }
        private string name;

        /// <summary>
        /// Kept as a bare integer rather than a nested bag, so only the number is written. It is 0
        /// when unset.
        /// </summary>
        [Privitix.Serialization.Serialize]
        public int DeviceDefinitionID
        {
            get { return deviceDefinitionID; }
            set { deviceDefinitionID = value; }
        }
        private int deviceDefinitionID;

        /// <summary>
        /// False unless a caller sets it.
        /// </summary>
        [Privitix.Serialization.Serialize]
        public bool OdometerAccMapped
        {
            get { return odometerAccMapped; }
            set { odometerAccMapped = value; }
        }
        private bool odometerAccMapped;
    }
}
