/*
 * Carries a device definition to the page as a serializable bag. It holds the definition's
 * identity, field flags, and capability flags for static IP, device password, pairing service and
 * GPRS. It also holds a default password, protocol, profiles and supported one-wire variables.
 */
using System.Collections.Generic;

using Privitix.Web;
using Privitix.Serialization;

namespace WelmeRel.Online.Directory.ViewBags
{
    [Serialize]
    public class DeviceDefinitionBag : ViewBag
    {
        [Serialize("id")]
        public int ID { get; set; }

        [Serialize]
        public string Name { get; set; }

        /// <summary>
        /// The constructor sets nothing, so this map, Profiles and SupportedOneWireVariables stay
        /// null until a caller fills them.
        /// </summary>
        [Serialize]
        public Dictionary<string, bool> FieldIDs { get; set; }

        [Serialize]
        public string DeviceIdentifierLabel { get; set; }
        
        [Serialize]
        public bool SupportsStaticIP { get; set; }

        [Serialize]
        public bool SupportsDevicePassword { get; set; }

        [Serialize]
        public bool SupportsPairingService { get; set; }

        [Serialize]
        public string DefaultDevicePassword { get; set; }

        [Serialize]
        public bool SupportsGprs { get; set; }
        
        [Serialize]
        public string ProtocolID { get; set; }
        
        [Serialize]
        public ProfileBag[] Profiles { get; set; }

        [Serialize] 
        public List<string> SupportedOneWireVariables { get; set; }

		public DeviceDefinitionBag()
        {
        }
    }
}
