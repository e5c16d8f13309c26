using System;
using Privitix.Reflection;
using Privitix.Serialization;

namespace WelmeRel.CydaTro
{
    /// <summary>
    /// CydaTro CAREU U1, with the fields of the A family; U3 and Ux derive from it.
    /// </summary>
    [Serialize]
    [Loadable(Description = "CydaTro CAREU U1", Installable = true)]
    public class U1DeviceDefinition : AFamilyDeviceDefinition
    {
        [Serialize]
        public override Guid DefaultGuid
        {
            get { return new Guid("{0F01EEBB-74DA-4043-BBA3-32C6D484F6A4}"); }
        }

        [Serialize]
        public override string Name
        {
            get { return "CAREU U1"; }
        }

        public override string Description
        {
            get { return "CAREU U1"; }
        }
    }
}
