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
    ///Xexun TK103 Device definition
    ///<summary>
    [Serialize]
    [Loadable(Description="Xexun TK103",Installable=true)]
    public class TK103DeviceDefinition : XexunDeviceDefinition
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
            get { return new Guid("{2A511C3B-05AA-4ce4-9AD8-91007682FD14}"); }
        }

        ///<summary>
        ///Gets the name of this device definition.
        ///This must be static accross all instances
        ///of the same device definition 
        ///<summary>
        [Serialize]
        public override string Name{get { return "Xexun TK103"; }}

        ///<summary>
        ///The description
        ///<summary>
        public override string Description{ get{return "Xexun TK103";} }
      
        ///<summary>
        ///Install the message fields that can be handled by Xexun
        ///The supported message can change depending of the settings("fuel=true"...)
        ///</summary>
        ///<param name="deviceNamespace">The message namespace for this definition</param>
        ///<param name="retListEntries">Fields will be installed in retListEntries</param>
        protected override void InstallMessageFields(Privitix.Message.MessageNamespace deviceNamespace, List<DeviceFieldProperty> retListEntries)
        {
            // The base fields come first; the fields below match what XexunHashReport emits for
            // "tracker" messages.
            base.InstallMessageFields(deviceNamespace, retListEntries);

             //devicespecific fields
          
                      MessageField field = new MessageField("Ignition","",deviceNamespace,typeof(bool),Unit.BOOLEAN);
         retListEntries.Add(new DeviceFieldProperty(field, true));

         field = new MessageField("DoorOpen","",deviceNamespace,typeof(bool),Unit.BOOLEAN);
         retListEntries.Add(new DeviceFieldProperty(field, true));

              field = new MessageField("FuelLevel","",deviceNamespace,typeof(double),Unit.NONE);
                            retListEntries.Add(new DeviceFieldProperty(field, true));

             // FuelLevel2 and Temperature are set by XexunHashReport only when the message is
             // "001" or "tracker".
             field = new MessageField("FuelLevel2","",deviceNamespace,typeof(double),Unit.NONE);
                            retListEntries.Add(new DeviceFieldProperty(field, true));

             field = new MessageField("Temperature","",deviceNamespace,typeof(double),Unit.CELCIUS);
                            retListEntries.Add(new DeviceFieldProperty(field, true));
          
                
            
        }
    }
}
