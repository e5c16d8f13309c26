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
    ///Xexun TK102-2 Device definition
    ///<summary>
    [Serialize]
    [Loadable(Description="Xexun TK102-2",Installable=true)]
    public class TK1022DeviceDefinition : XexunDeviceDefinition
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
            get { return new Guid("{B84001C3-4977-4876-99D8-EE58996847CF}"); }
        }

        ///<summary>
        ///Gets the name of this device definition.
        ///This must be static accross all instances
        ///of the same device definition 
        ///<summary>
        [Serialize]
        public override string Name{get { return "Xexun TK102-2"; }}

        ///<summary>
        ///The description
        ///<summary>
        public override string Description{ get{return "Xexun TK102-2";} }
      
        ///<summary>
        ///Install the message fields that can be handled by Xexun
        ///The supported message can change depending of the settings("fuel=true"...)
        ///</summary>
        ///<param name="deviceNamespace">The message namespace for this definition</param>
        ///<param name="retListEntries">Fields will be installed in retListEntries</param>
        protected override void InstallMessageFields(Privitix.Message.MessageNamespace deviceNamespace, List<DeviceFieldProperty> retListEntries)
        {
            // The base fields are installed first; the fields added below only extend the list.
            base.InstallMessageFields(deviceNamespace, retListEntries);

             //devicespecific fields
            retListEntries.Add(new DeviceFieldProperty(
                            new MessageField("SatelliteCount","",deviceNamespace,typeof(double),Unit.NONE),
                            true
                                 ));
            // Each field is reused by reassigning the same variable; every Add gets a fresh
            // MessageField, so no entry is shared.
            MessageField field = new MessageField("BatteryVoltage", "Battery voltage", deviceNamespace, typeof(double), Unit.VOLT);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("Charging", "Tracking is charging", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, true));

                            
              // The GSM cell fields below are declared as double even though they are codes, so
              // values have to be numeric to be stored.
              field = new MessageField("CountryCode","Country code.",deviceNamespace,typeof(double),Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));

                               field = new MessageField("GsmProviderCode","GSM provider code.",deviceNamespace,typeof(double),Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));

                              field = new MessageField("CellID","The cell id of the current GSM basestation.",deviceNamespace,typeof(double),Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));

                              field = new MessageField("LocationAreaCode","The LAC from the GSM network",deviceNamespace,typeof(double),Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));

             // MsgData is the only string field this model adds.
             field = new MessageField("MsgData","",deviceNamespace,typeof(string),Unit.NONE);
                            retListEntries.Add(new DeviceFieldProperty(field, true));

          
            
        }
    }
}
