/*
 * Carries the settings of one device as a serializable view bag. These are ids for its definition,
 * mapper, protocol, mobile network and profile; its IMEI and phone number; a static IP and port;
 * device and GPRS credentials; an APN; a flag to hide its position; and a list of one-wire
 * variables. Each property wraps a private field. Each Serialize attribute passes its own name,
 * mostly prefixed with device, while validation attributes set required fields and length limits.
 * The static Empty property yields a zeroed instance for a new device.
 */
using System.Collections.Generic;
using Privitix.Serialization;
using Privitix.Validation.Client;
using Privitix.Web;
using WelmeRel.Online.Directory;
namespace WelmeRel.Admin.Service.ViewBags
{
    [Serialize]
    public class UserDeviceBag : ViewBag
    {
        // Fields...
        private int id;
        private int definitionId;
        private int mapperId;
        private string name;
        private string imei;
        private bool hidePosition;
        private string phoneNumber;
        private string staticIp;
        private int staticPort;
        private string devicePassword;
        private string protocolId;
        private string operatorCountry;
        private int mobileNetworkId;
        private string apn;
        private string gprsUsername;
        private string gprsPassword;
        private int profileId;
        /// <summary>
        /// Holds OneWireBag entries; it is null on an instance from the constructor and an empty
        /// list on one taken from Empty.
        /// </summary>
        private List<OneWireBag> oneWireVariables;

        public UserDeviceBag()
        {
        }


        /// <summary>
        /// Serialized under deviceID rather than ID, so code reading or writing this bag by key
        /// must use the attribute names, not the property names.
        /// </summary>
        [Serialize("deviceID")]
        public int ID
        {
            get
            {
                return this.id;
            }
            set
            {
                this.id = value;
            }
        }

        [Serialize("deviceDefinitionID")]
        public int DefinitionID
        {
            get
            {
                return this.definitionId;
            }
            set
            {
                this.definitionId = value;
            }
        }

        /// <summary>
        /// Marked required, though as an int it always holds a number; Empty sets it to 0.
        /// </summary>
        [Required(true), Serialize("deviceMapperID")]
        public int MapperID
        {
            get
            {
                return this.mapperId;
            }
            set
            {
                this.mapperId = value;
            }
        }

        [Serialize("deviceName")]
        public string Name
        {
            get
            {
                return this.name;
            }
            set
            {
                this.name = value;
            }
        }

        /// <summary>
        /// 0x20 caps the IMEI at 32 characters.
        /// </summary>
        [MaxLength(0x20), Required(true), Serialize("deviceIMEI")]
        public string IMEI
        {
            get
            {
                return this.imei;
            }
            set
            {
                this.imei = value;
            }
        }

        [Serialize("hidePosition")]
        public bool HidePosition
        {
            get
            {
                return this.hidePosition;
            }
            set
            {
                this.hidePosition = value;
            }
        }

        /// <summary>
        /// Same phone pattern as the user details bag: a plus sign and then digits only, so
        /// "+38640123456" passes and "040 123" fails, at most 32 characters.
        /// </summary>
        [RegExp("Please enter a valid phone number.", @"^\+\d*$"), MaxLength(0x20), Required(true), Serialize("devicePhoneNumber")]
        public string PhoneNumber
        {
            get
            {
                return this.phoneNumber;
            }
            set
            {
                this.phoneNumber = value;
            }
        }

        [MaxLength(15), Serialize("deviceStaticIP"), Required(true)]
        public string StaticIP
        {
            get
            {
                return this.staticIp;
            }
            set
            {
                this.staticIp = value;
            }
        }

        /// <summary>
        /// Digits and Required sit on an int, so the property itself always holds a whole number, 0
        /// until one is set.
        /// </summary>
        [Digits, Serialize("deviceStaticPort"), Required(true)]
        public int StaticPort
        {
            get
            {
                return this.staticPort;
            }
            set
            {
                this.staticPort = value;
            }
        }

        /// <summary>
        /// The device password is capped at 32 characters (0x20) and is required.
        /// </summary>
        [Required(true), MaxLength(0x20), Serialize("devicePassword")]
        public string DevicePassword
        {
            get
            {
                return this.devicePassword;
            }
            set
            {
                this.devicePassword = value;
            }
        }

        /// <summary>
        /// ProtocolID is a string, unlike the other ids in this bag, which are ints; Empty sets it
        /// to an empty string.
        /// </summary>
        [Serialize("deviceProtocolID")]
        public string ProtocolID
        {
            get
            {
                return this.protocolId;
            }
            set
            {
                this.protocolId = value;
            }
        }

        /// <summary>
        /// OperatorCountry has no validation attributes and is not set in Empty, so it stays null
        /// there.
        /// </summary>
        [Serialize("deviceOperatorCountry")]
        public string OperatorCountry
        {
            get
            {
                return this.operatorCountry;
            }
            set
            {
                this.operatorCountry = value;
            }
        }

        /// <summary>
        /// Required int; Empty sets it to 0.
        /// </summary>
        [Serialize("deviceMobileNetworkID"), Required(true)]
        public int MobileNetworkID
        {
            get
            {
                return this.mobileNetworkId;
            }
            set
            {
                this.mobileNetworkId = value;
            }
        }

        /// <summary>
        /// The APN allows up to 128 characters (0x80).
        /// </summary>
        [Required(true), MaxLength(0x80), Serialize("deviceAPN")]
        public string APN
        {
            get
            {
                return this.apn;
            }
            set
            {
                this.apn = value;
            }
        }

        /// <summary>
        /// The GPRS username and the password below are each capped at 32 characters and required.
        /// </summary>
        [MaxLength(0x20), Required(true), Serialize("deviceGprsUsername")]
        public string GprsUsername
        {
            get
            {
                return this.gprsUsername;
            }
            set
            {
                this.gprsUsername = value;
            }
        }

        [MaxLength(0x20), Serialize("deviceGprsPassword"), Required(true)]
        public string GprsPassword
        {
            get
            {
                return this.gprsPassword;
            }
            set
            {
                this.gprsPassword = value;
            }
        }

        /// <summary>
        /// ProfileId has no validation attributes; it travels under deviceProfileId, with a
        /// lowercase d in Id unlike deviceID.
        /// </summary>
        [Serialize("deviceProfileId")]
        public int ProfileId
        {
            get
            {
                return this.profileId;
            }
            set
            {
                this.profileId = value;
            }
        }

        [Serialize("oneWireVariables")]
        public List<OneWireBag> OneWireVariables
        {
            get
            {
                return this.oneWireVariables;
            }
            set
            {
                this.oneWireVariables = value;
            }
        }

        /// <summary>
        /// Each read returns a new instance. All ints are 0, HidePosition is false and every string
        /// is empty except OperatorCountry, which stays null. The list is new and empty, so one
        /// caller's edits to the list never reach another caller's copy.
        /// </summary>
        public static UserDeviceBag Empty
        {
            get
            {
                UserDeviceBag bag = new UserDeviceBag
                {
                    ID = 0,
                    DefinitionID = 0,
                    MapperID = 0,
                    Name = "",
                    IMEI = "",
                    HidePosition = false,
                    PhoneNumber = "",
                    StaticIP = "",
                    StaticPort = 0,
                    DevicePassword = "",
                    ProtocolID = "",
                    MobileNetworkID = 0,
                    APN = "",
                    GprsUsername = "",
                    GprsPassword = "",
                    ProfileId = 0,
                    OneWireVariables = new List<OneWireBag>()
                };
                return bag;
            }
        }
    }
}
