/*
 * Defines the generic Xexun device type, which declares the shared Xexun fields from the base
 * class and then satellite, battery, GSM cell, analog, temperature, oil, ignition, power, raw
 * data, fuel and six extra numeric fields. Each name must match a status key that a report parser
 * emits for that value to have a declared field. Examples are the FuelLevel, Ignition, Temperature
 * and ExtraDataN keys set by XexunHashReport.
 */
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
    ///Xexun generic Device definition
    ///<summary>
  [Serialize]
  [Loadable(Description="Xexun Generic", Installable = true)]
    public class XexunDeviceDefinitionGeneric : XexunDeviceDefinition
    {

        ///<summary>
        ///Defualt device definition guid.
        ///This must be static accross all instances
        ///of the same device definition 
        ///<summary>
        [Serialize]
        public override Guid DefaultGuid
        {
            get { return new Guid("{5E611596-13E2-4450-93D9-1A5D37B31264}"); }
        }

        ///<summary>
        ///Gets the name of this device definition.
        ///This must be static accross all instances
        ///of the same device definition 
        ///<summary>
        [Serialize]
        public override string Name{get { return "Xexun Generic"; }}

        ///<summary>
        ///The description
        ///<summary>
        public override string Description{ get{return "Xexun Generic";} }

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
            // Runs first so the base list comes before the model-specific fields appended below.
            // That list is SOS, LowBattery, Message, Message02, Message03 and whatever
            // DeviceDefinition adds.
            base.InstallMessageFields(deviceNamespace, retListEntries);

            // Satellite count is declared as a double with no unit, like the other counters and
            // codes here.
            retListEntries.Add(new DeviceFieldProperty(
                            new MessageField("SatelliteCount","",deviceNamespace,typeof(double),Unit.NONE),
                            true
                                 ));

            // BatteryVoltage is the one field here in volts, and Charging is a boolean.
            MessageField field = new MessageField("BatteryVoltage","Battery voltage",deviceNamespace,typeof(double),Unit.VOLT);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("Charging","Tracking is charging",deviceNamespace,typeof(bool),Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, true));
                            
                              // CountryCode, GsmProviderCode, CellID and LocationAreaCode together
                              // describe the serving GSM cell, and all are stored as doubles.
                              field = new MessageField("CountryCode","Country code.",deviceNamespace,typeof(double),Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));

                               field = new MessageField("GsmProviderCode","GSM provider code.",deviceNamespace,typeof(double),Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));

                              field = new MessageField("CellID","The cell id of the current GSM basestation.",deviceNamespace,typeof(double),Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));

                              field = new MessageField("LocationAreaCode","The LAC from the GSM network",deviceNamespace,typeof(double),Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));

                              field = new MessageField("Analog1","",deviceNamespace,typeof(double),Unit.NONE);
                            retListEntries.Add(new DeviceFieldProperty(field, true));

                              // Temperature is the only field here with a Celsius unit.
                              field = new MessageField("Temperature","",deviceNamespace,typeof(double),Unit.CELCIUS);
                            retListEntries.Add(new DeviceFieldProperty(field, true));

                              field = new MessageField("OilLevel","",deviceNamespace,typeof(double),Unit.NONE);
                            retListEntries.Add(new DeviceFieldProperty(field, true));

                              // Declaring Ignition lets
                              // XexunDeviceDefinition.InstallDefaultMapperEntryFor map it onto the
                              // default namespace's Ignition field. SOS and LowBattery are mapped
                              // there too, while the other fields here get no default mapper
                              // entry.
                              field = new MessageField("Ignition", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
                            retListEntries.Add(new DeviceFieldProperty(field, true));

                              field = new MessageField("Power", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
                            retListEntries.Add(new DeviceFieldProperty(field, true));

           // MsgData holds a string rather than a number, unlike most fields in this list.
           field = new MessageField("MsgData","",deviceNamespace,typeof(string),Unit.NONE);
                            retListEntries.Add(new DeviceFieldProperty(field, true));
                            
          // FuelLevel matches the key XexunHashReport sets from comma-separated field 16 for any
          // message type.
          field = new MessageField("FuelLevel","",deviceNamespace,typeof(double),Unit.NONE);
                            retListEntries.Add(new DeviceFieldProperty(field, true));

                            // ExtraData1 to ExtraData6 receive the numeric values XexunHashReport
                            // reads from fields 13 to 18, named by index minus 12. For example,
                            // field 16 becomes ExtraData4 as well as FuelLevel.
                            field = new MessageField("ExtraData1", "", deviceNamespace, typeof(double), Unit.NONE);
                            retListEntries.Add(new DeviceFieldProperty(field, true));

                              field = new MessageField("ExtraData2","",deviceNamespace,typeof(double),Unit.NONE);
                            retListEntries.Add(new DeviceFieldProperty(field, true));

                              field = new MessageField("ExtraData3","",deviceNamespace,typeof(double),Unit.NONE);
                            retListEntries.Add(new DeviceFieldProperty(field, true));

                              field = new MessageField("ExtraData4","",deviceNamespace,typeof(double),Unit.NONE);
                            retListEntries.Add(new DeviceFieldProperty(field, true));

                              field = new MessageField("ExtraData5","",deviceNamespace,typeof(double),Unit.NONE);
                            retListEntries.Add(new DeviceFieldProperty(field, true));

                              field = new MessageField("ExtraData6","",deviceNamespace,typeof(double),Unit.NONE);
                            retListEntries.Add(new DeviceFieldProperty(field, true));
        }
    }
}
