/*
 * Describes one device definition to the admin client: its name, which fields apply, the features
 * it supports, its protocol and its profiles. It only holds values that callers assign. JSON
 * output comes from the Privitix Serialize attributes alone, because unlike the accumulator bags
 * it does not implement Jayrock's IJsonExportable and has no Export of its own.
 */
using System.Collections.Generic;


namespace WelmeRel.Admin.Service.ViewBags
{
    [Privitix.Serialization.Serialize]
    public class DeviceDefinitionBag : Privitix.Web.ViewBag
    {
        public DeviceDefinitionBag()
            : base()
        {
        }

        /// <summary>
        /// Written as "id" because of the explicit name. Every other member keeps its property
        /// name.
        /// </summary>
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
        /// Maps a field identifier string to a flag. Nothing here creates the map, so it is null
        /// until assigned.
        /// </summary>
        [Privitix.Serialization.Serialize]
        public Dictionary<string, bool> FieldIDs
        {
            get { return fieldIDs; }
            set { fieldIDs = value; }
        }
        private Dictionary<string, bool> fieldIDs;

        [Privitix.Serialization.Serialize]
        public string DeviceIdentifierLabel
        {
            get { return deviceIdentifierLabel; }
            set { deviceIdentifierLabel = value; }
        }
        private string deviceIdentifierLabel;

        /// <summary>
        /// This and the other Supports flags default to false. A definition built without setting
        /// them reports no support for static IP, device password, pairing service or GPRS.
        /// </summary>
        [Privitix.Serialization.Serialize]
        public bool SupportsStaticIP
        {
            get { return supportsStaticIP; }
            set { supportsStaticIP = value; }
        }
        private bool supportsStaticIP;

        [Privitix.Serialization.Serialize]
        public bool SupportsDevicePassword
        {
            get { return supportsDevicePassword; }
            set { supportsDevicePassword = value; }
        }
        private bool supportsDevicePassword;

        [Privitix.Serialization.Serialize]
        public bool SupportsPairingService
        {
            get { return supportsPairingService; }
            set { supportsPairingService = value; }
        }
        private bool supportsPairingService;

        [Privitix.Serialization.Serialize]
        public string DefaultDevicePassword
        {
            get { return defaultDevicePassword; }
            set { defaultDevicePassword = value; }
        }
        private string defaultDevicePassword;

        [Privitix.Serialization.Serialize]
        public bool SupportsGprs
        {
            get { return supportsGprs; }
            set { supportsGprs = value; }
        }
        private bool supportsGprs;

        /// <summary>
        /// ProtocolID is a string, not a number like ID, and is null until assigned.
        /// </summary>
        [Privitix.Serialization.Serialize]
        public string ProtocolID
        {
            get { return protocolID; }
            set { protocolID = value; }
        }
        private string protocolID;

        /// <summary>
        /// Profiles is null until assigned, and there is no Empty factory here to supply defaults.
        /// </summary>
        [Privitix.Serialization.Serialize]
        public ProfileBag[] Profiles
        {
            get { return profiles; }
            set { profiles = value; }
        }
        private ProfileBag[] profiles;

        /// <summary>
        /// Holds the names of supported one-wire variables and is null unless a caller sets it.
        /// </summary>
        [Privitix.Serialization.Serialize]
        public List<string> SupportedOneWireVariables
        {
            get { return supportedOneWireVariables; }
            set { supportedOneWireVariables = value; }
        }
        private List<string> supportedOneWireVariables;
    }
}
