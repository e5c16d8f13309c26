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
    ///Xexun TK102 Device definition
    ///<summary>
    [Serialize]
    [Loadable(Description="Xexun TK102",Installable=true)]
    public class TK102DeviceDefinition : XexunDeviceDefinition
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
            get { return new Guid("{3AED39F2-762F-4d55-8379-F729374FC82D}"); }
        }

        ///<summary>
        ///Gets the name of this device definition.
        ///This must be static accross all instances
        ///of the same device definition 
        ///<summary>
        [Serialize]
        public override string Name{get { return "Xexun TK102"; }}

        ///<summary>
        ///The description
        ///<summary>
        public override string Description{ get{return "Xexun TK102";} }
      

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
           


             // Unlike the other models, MsgData is added before the base fields, so it comes first
             // in the list order.
             MessageField field = new MessageField("MsgData","",deviceNamespace,typeof(string),Unit.NONE);
                            retListEntries.Add(new DeviceFieldProperty(field, true));

                          
                     // The base call still runs after MsgData, so the SOS, LowBattery and Message
                     // fields are present too.
                     base.InstallMessageFields(deviceNamespace, retListEntries);
          
            
        }
    }
}
