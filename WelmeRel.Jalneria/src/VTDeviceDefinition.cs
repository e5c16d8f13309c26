/*
 * Abstract base for VT tracker models, such as VT900, that turns on device password support and
 * supplies one fixed six-character default password shared by every subclass.
 */
using Privitix.Message;
using Privitix.Serialization;
using Privitix.Reflection;
using WelmeRel.Online.Directory;

namespace WelmeRel.Jalneria
{
    public abstract class VTDeviceDefinition:JalneriaDeviceDefinition
    {
        [SerializeAttribute()]
        public override bool SupportsDevicePassword
        {
            get { return true; }
        }

        [SerializeAttribute()]
        public override string DefaultDevicePassword
        {
            get
            {
                return "000000";
            }
        }
    }
}
