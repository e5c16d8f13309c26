using System;
using System.Collections.Generic;

using Privitix.Message;
using WelmeRel.Online.Directory;
using Privitix;
using Privitix.Reflection;
using Privitix.Serialization;

namespace WelmeRel.Xexun
{
    ///<summary>
    ///Xexun TK202 Device definition
    ///<summary>
    [Serialize]
    [Loadable(Description="Xexun TK202",Installable=true)]
    public class TK202DeviceDefinition : XexunDeviceDefinition
    {

        ///<summary>
        ///Defualt device definition guid.
        ///This must be static accross all instances
        ///of the same device definition 
        ///<summary>
        [Serialize]
        public override Guid DefaultGuid
        {
            // This fixed GUID links saved devices to this definition, so changing it orphans them.
            get { return new Guid("{867D3023-6F87-43a9-A99C-96BD19DAD94E}"); }
        }

        ///<summary>
        ///Gets the name of this device definition.
        ///This must be static accross all instances
        ///of the same device definition 
        ///<summary>
        [Serialize]
        public override string Name{get { return "Xexun TK202"; }}

        ///<summary>
        ///The description
        ///<summary>
        public override string Description{ get{return "Xexun TK202";} }
      

        ///<summary>
        ///Install the message fields that can be handled by Xexun
        ///The supported message can change depending of the settings("fuel=true"...)
        ///Implementors of DeviceDefinition must call base.InstallMessageFields() firs
        ///to install the basic messages fields
        ///</summary>
        ///<param name="deviceNamespace">The message namespace for this definition</param>
        ///<param name="retListEntries">Fields will be installed in retListEntries</param>
        protected override void InstallMessageFields(Privitix.Message.MessageNamespace deviceNamespace, List<DeviceFieldProperty> retListEntries)
        {
            // TK202 only gets the Xexun base field set.
            base.InstallMessageFields(deviceNamespace, retListEntries);
        }
    }
}
