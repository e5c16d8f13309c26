using Privitix.Serialization;
using System.Collections.Generic;
using Privitix.Web;
using Privitix.Validation.Client;

namespace WelmeRel.Online.Directory.ViewBags
{
    /// <summary>
    /// These are not properties of GateDevice, but parameters required to create a device or for a slave application that should access a particular device
    /// </summary>
    [Serialize]
    public class UserDeviceBag : ViewBag
    {
        /// <summary>
        /// Device ID of the device specified by these parameters
        /// </summary>
        [Serialize("deviceID")]
        public int ID { get; set; }

        /// <summary>
        /// GateDeveiceDefinition used to create the device
        /// </summary>
        [Serialize("deviceDefinitionID")]
        public int DefinitionID { get; set; }

        /// <summary>
        /// ID of mapper user by device
        /// </summary>
        [Serialize("deviceMapperID")]
        [Required(true)]
        public int MapperID { get; set; }

        /// <summary>
        /// Name of device
        /// </summary>
        [Serialize("deviceName")]
        public string Name { get; set; }

        /// <summary>
        /// IMEI of device
        /// </summary>
        [Serialize("deviceIMEI")]
        [Required(true)]
        [MaxLength(32)]
        public string IMEI { get; set; }

        /// <summary>
        /// Flag to hide device position
        /// </summary>
        [Serialize("hidePosition")]
        public bool HidePosition { get; set; }

        /// <summary>
        /// Phone number of device
        /// </summary>
        [Serialize("devicePhoneNumber")]
        [Required(true)]
        [MaxLength(32)]
        [RegExp("Please enter a valid phone number.", "^\\+\\d*$")]
        public string PhoneNumber { get; set; }

        /// <summary>
        /// Static IP used for IP Calling Mode
        /// </summary>        
        [Required(true)]
        [Serialize("deviceStaticIP")]
        [MaxLength(15)]
        public string StaticIP { get; set; }

        /// <summary>
        /// Static Port used for IP Calling Mode
        /// </summary>        
        [Required(true)]
        [Serialize("deviceStaticPort")]
        [Digits()]
        public int StaticPort { get; set; }

        /// <summary>
        /// Device password is used together with pager server ip to open a static ip connection
        /// </summary>
        [Serialize("devicePassword")]
        [Required(true)]
        [MaxLength(32)]
        public string DevicePassword { get; set; }

        /// <summary>
        /// Protocol ID for a GateDevice
        /// </summary>
        [Serialize("deviceProtocolID")]
        public string ProtocolID { get; set; }

        /// <summary>
        /// Country of the mobile operator
        /// </summary>
        [Serialize("deviceOperatorCountry")]
        public string OperatorCountry { get; set; }

        /// <summary>
        /// Mobile operator ID. Links to Mobile_Operator table and contains login credentials used in IP CallingMode
        /// </summary>
        [Serialize("deviceMobileNetworkID")]
        [Required(true)]
        public int MobileNetworkID { get; set; }

        /// <summary>
        /// Access Point Name
        /// </summary>
        [Serialize("deviceAPN")]
        [Required(true)]
        [MaxLength(128)]
        public string APN { get; set; }

        /// <summary>
        /// Username used for GRPS in IP CallingMode
        /// </summary>
        [Serialize("deviceGprsUsername")]
        [Required(true)]
        [MaxLength(32)]
        public string GprsUsername { get; set; }

        /// <summary>
        /// Password used for GRPS in IP CallingMode
        /// </summary>
        [Serialize("deviceGprsPassword")]
        [Required(true)]
        [Privitix.Validation.Client.MaxLength(32)]
        public string GprsPassword { get; set; }

        /// <summary>
        /// Profile ID for GateDevice
        /// </summary>
        [Serialize("deviceProfileId")]
        public int ProfileId { get; set; }

        /// <summary>
        /// List of oneWireVariables
        /// </summary>
        [Serialize("oneWireVariables")]
        public List<OneWireBag> OneWireVariables { get; set; }

        /// <summary>
        /// Gives a blank device form. The strings and the one-wire list are set to empty values, so
        /// callers can bind or iterate without null checks.
        /// </summary>
        public static UserDeviceBag Empty
        {
            get
            {
                UserDeviceBag retVal = new UserDeviceBag();

                // IDs of zero mark a device that has not been stored yet. Required fields such as
                // MapperID and MobileNetworkID still need real values before validation passes.
                retVal.ID = 0;
                retVal.DefinitionID = 0;
                retVal.MapperID = 0;
                retVal.Name = "";
                retVal.IMEI = "";
                retVal.HidePosition = false;
                retVal.PhoneNumber = "";
                retVal.StaticIP = "";
                retVal.StaticPort = 0;
                retVal.DevicePassword = "";
                retVal.ProtocolID = "";
                retVal.MobileNetworkID = 0;
                retVal.APN = "";
                retVal.GprsUsername = "";
                retVal.GprsPassword = "";
                retVal.ProfileId = 0;
                // OperatorCountry is the only string left null here.
                retVal.OneWireVariables = new List<OneWireBag>();

                return retVal;
            }
        }
    }
}
