/*
 * Gives the U3 model its own GUID, name and description. All other behaviour comes from
 * U1DeviceDefinition, including whatever field registration it provides, because no other member
 * is overridden here.
 */
using System;

using Privitix.Reflection;
using Privitix.Serialization;

namespace WelmeRel.CydaTro
{
    /// <summary>
    /// So-called "U3" is recognized by the name prefix "U3". 
    /// </summary>
    [Serialize] 
    [Loadable(Description = "CydaTro CAREU U3", Installable = true)]
    public class U3DeviceDefinition : U1DeviceDefinition
    {
        #region IDeviceDefinitionStaticInfo Members

        [Serialize]        
        public override Guid DefaultGuid
        {
            // Parsed from a constant on each read, so every call returns an equal Guid.
            get { return new Guid("{29A9C99C-61E1-432C-8FC4-D1A0853C1ECB}"); }
        }

        [Serialize]
        public override string Name
        {
            get { return "CAREU U3"; }
        }

        public override string Description
        {
            get { return "CAREU U3"; }
        }

        #endregion
    }
}
