/*
 * Defines the Syrus device type on top of AntaresDeviceDefinition, identified by a fixed GUID and
 * the name and description "Syrus". InstallMessageFields first takes the base fields, then appends
 * its own fields to retListEntries, all created in the device namespace: an event code, boolean
 * ignition, input and output fields, analog and backup battery voltages, acceleration, a virtual
 * odometer in meters, and five cellular fields. Afterwards only the five cellular fields are
 * created again in the default namespace and handed to a MessageFieldWriter, which is updated
 * once. Nothing is kept between calls; each call builds new MessageField objects.
 */
using System;
using System.Collections.Generic;
using Privitix.Message;
using WelmeRel.Online.Directory;
using Privitix.Serialization;
using Privitix.Reflection;
using WelmeRel.Online;

namespace WelmeRel.Antares
{
    [Serialize]
    [Loadable(Description = "Syrus", Installable = true)]
    public class SyrusDeviceDefinition : AntaresDeviceDefinition
    {
        public SyrusDeviceDefinition()
        {
            
        }
        
        [Serialize]
        public override System.Guid DefaultGuid
        {
            // Parsed from a fixed literal on each get, so every instance reports the same GUID; it
            // differs from the e-track definition's GUID.
            get { return new Guid("{AD751C6D-CF62-489b-86B4-4DC619B53D37}");}
        }

        [Serialize]
        public override string Name
        {
            get
            {
                // Name and Description return the same literal.
                return "Syrus";
            }
        }
        public override string Description
        {
            get
            {
                return "Syrus";
            }
        }


        #region AntaresDeviceDefinition Members

        protected override void InstallMessageFields(MessageNamespace deviceNamespace, List<DeviceFieldProperty> retListEntries)
        {
            // Running the base first puts its entries ahead of the Syrus ones in retListEntries,
            // and so ahead of them in the shown order.
            base.InstallMessageFields(deviceNamespace, retListEntries);

            //Order in retListEntries is important, as the in the properties window
            //it's used as the ShowOrder
            MessageField msgFieldEventCode = new MessageField("EventCode", "Event code", deviceNamespace, typeof(Double), Privitix.Unit.NONE);
            // EventCode is passed false as the second DeviceFieldProperty argument, unlike every
            // other field this method adds.
            retListEntries.Add(new DeviceFieldProperty(msgFieldEventCode, false));
            // Ignition, the three inputs and the two outputs are all Boolean fields with
            // Unit.BOOLEAN.
            MessageField msgFieldIgnition = new MessageField("Ignition", "Ignition", deviceNamespace, typeof(Boolean), Privitix.Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(msgFieldIgnition, true));
            MessageField msgFieldInput1 = new MessageField("Input1", "Input 1", deviceNamespace, typeof(Boolean), Privitix.Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(msgFieldInput1, true));
            MessageField msgFieldInput2 = new MessageField("Input2", "Input 2", deviceNamespace, typeof(Boolean), Privitix.Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(msgFieldInput2, true));
            MessageField msgFieldInput3 = new MessageField("Input3", "Input 3", deviceNamespace, typeof(Boolean), Privitix.Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(msgFieldInput3, true));
            MessageField msgFieldOutput1 = new MessageField("Output1", "Output 1", deviceNamespace, typeof(Boolean), Privitix.Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(msgFieldOutput1, true));
            MessageField msgFieldOutput2 = new MessageField("Output2", "Output 2", deviceNamespace, typeof(Boolean), Privitix.Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(msgFieldOutput2, true));
            // Analog and BackupBattery carry Unit.VOLT and VirtualOdometer carries Unit.METER,
            // while Acceleration is a Double with Unit.NONE.
            MessageField msgFieldAnalog = new MessageField("Analog", "AL - Analog input", deviceNamespace, typeof(Double), Privitix.Unit.VOLT);
            retListEntries.Add(new DeviceFieldProperty(msgFieldAnalog, true));
            MessageField msgFieldAcc = new MessageField("Acceleration", "AC - Acceleration in meters per second per second", deviceNamespace, typeof(Double), Privitix.Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(msgFieldAcc, true));
            MessageField msgFieldBatt = new MessageField("BackupBattery", "BL - Backup battery", deviceNamespace, typeof(Double), Privitix.Unit.VOLT);
            retListEntries.Add(new DeviceFieldProperty(msgFieldBatt, true));
            MessageField msgFieldVirtOdo = new MessageField("VirtualOdometer", "VO - Virtual odometer", deviceNamespace, typeof(Double), Privitix.Unit.METER);
            retListEntries.Add(new DeviceFieldProperty(msgFieldVirtOdo, true));
            //T100
            MessageField mccMessageField = new MessageField("MCC", "Mobile Country Code", deviceNamespace, typeof(Double), Privitix.Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(mccMessageField, true));
            MessageField mncMessageField = new MessageField("MNC", "Mobile Network Code", deviceNamespace, typeof(Double), Privitix.Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(mncMessageField, true));
            MessageField lac = new MessageField("LAC", "Local Area Code", deviceNamespace, typeof(Double), Privitix.Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(lac, true));
            MessageField uccID = new MessageField("CellID", "Cell ID", deviceNamespace, typeof(Double), Privitix.Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(uccID, true));
            MessageField nsl = new MessageField("GsmSignalLevel", "GSM Netowrk Signal level", deviceNamespace, typeof(Double), Privitix.Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(nsl, true));

            ///
            /// Store the addional field created for Syrus in the global namespace.
            /// The namespave "Antares" have several parents and child namespaces and the Syrus 
            /// device property are usually directed to the Syrus namespace. But the above properties
            /// are also used by message converision for e.g. TracerMessages. This will create messages 
            /// that have no namespace. The workaround is to always save this content to the global namespace
            /// 
            MessageNamespace globalNamespace = MessageNamespace.GetDefaultNamespace();
            // Only the five cellular fields are copied to the default namespace; the event, I/O,
            // voltage, acceleration and odometer fields exist in the device namespace alone.
            MessageFieldWriter writer = new MessageFieldWriter();

            writer.Add(new MessageField("MCC", "Mobile Country Code", globalNamespace, typeof(Double), Privitix.Unit.NONE));
            writer.Add(new MessageField("MNC", "Mobile Network Code", globalNamespace, typeof(Double), Privitix.Unit.NONE));
            writer.Add(new MessageField("LAC", "Local Area Code", globalNamespace, typeof(Double), Privitix.Unit.NONE));
            writer.Add(new MessageField("CellID", "Cell ID", globalNamespace, typeof(Double), Privitix.Unit.NONE));
            // The global GsmSignalLevel keeps the same name and type as the device-namespace one
            // but has a different description.
            writer.Add(new MessageField("GsmSignalLevel", "Network signal level", globalNamespace, typeof(Double), Privitix.Unit.NONE));
            // Update runs once, after all five fields have been added to the writer.
            writer.Update();

        }

        #endregion
    }
}
