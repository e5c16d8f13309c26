/*
 * Describes the VT900 model for the device directory: a fixed GUID, name and description, legacy
 * framing, and the password behavior inherited from VTDeviceDefinition.
 */
using Privitix.Message;
using Privitix.Serialization;
using Privitix.Reflection;
using WelmeRel.Online.Directory;

namespace WelmeRel.Jalneria
{
    [SerializeAttribute()]
    [Loadable(Installable=true, Description="Meitrack VT900")]
    public class VT900DeviceDefinition : VTDeviceDefinition
    {
        [SerializeAttribute()]
        public override System.Guid DefaultGuid
        {
            get
            {
                // The GUID is a constant, so every instance reports the same identifier.
                return new System.Guid("{31E093C2-CE5A-4C0C-8E2B-EE1504E96CC3}");
            }
        }

        [SerializeAttribute()]
        public override string Name
        {
            get
            {
                // Name and Description return the same text.
                return "Meitrack VT900";
            }
        }

        public override string Description
        {
            get
            {
                return "Meitrack VT900" ;
            }
        }

        public override JalneriaProtocolVersion ProtocolVersion
        {
            get
            {
                // Selects the legacy Jalneria framing for this model; VT310 returns the same
                // value.
                return JalneriaProtocolVersion.Legacy;
            }
        }
    } 
}
