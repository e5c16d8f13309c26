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
    ///Xexun TK106 Device definition
    ///<summary>
    [Serialize]
    [Loadable(Description="Xexun TK106",Installable=true)]
    public class TK106DeviceDefinition : XexunDeviceDefinition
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
            get { return new Guid("{B369F282-B0A2-40EC-9643-50108B42F2CF}"); }
        }

        ///<summary>
        ///Gets the name of this device definition.
        ///This must be static accross all instances
        ///of the same device definition 
        ///<summary>
        [Serialize]
        public override string Name{get { return "Xexun TK106"; }}

        ///<summary>
        ///The description
        ///<summary>
        public override string Description{ get{return "Xexun TK106";} }
      
        ///<summary>
        ///Install the message fields that can be handled by Xexun
        ///The supported message can change depending of the settings("fuel=true"...)
        ///</summary>
        ///<param name="deviceNamespace">The message namespace for this definition</param>
        ///<param name="retListEntries">Fields will be installed in retListEntries</param>
        protected override void InstallMessageFields(Privitix.Message.MessageNamespace deviceNamespace, List<DeviceFieldProperty> retListEntries)
        {
                 // This override calls base.InstallMessageFields first, so TK106 gets SOS,
                 // LowBattery, Message and any fields DeviceDefinition installs.
                 base.InstallMessageFields(deviceNamespace, retListEntries);
                 MessageField field = new MessageField("Ignition","",deviceNamespace,typeof(bool),Unit.BOOLEAN);
         retListEntries.Add(new DeviceFieldProperty(field, true));

                       // Power, DigitalInput2 and Analog1 are declared only here and in the
                       // generic definition.
                       field = new MessageField("Power","",deviceNamespace,typeof(bool),Unit.BOOLEAN);
         retListEntries.Add(new DeviceFieldProperty(field, true));

                       field = new MessageField("DigitalInput2","",deviceNamespace,typeof(bool),Unit.BOOLEAN);
         retListEntries.Add(new DeviceFieldProperty(field, true));

                              field = new MessageField("Analog1","",deviceNamespace,typeof(double),Unit.NONE);
                            retListEntries.Add(new DeviceFieldProperty(field, true));

                              field = new MessageField("FuelLevel","",deviceNamespace,typeof(double),Unit.NONE);
                            retListEntries.Add(new DeviceFieldProperty(field, true));
        }
    }
}
