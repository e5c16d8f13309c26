using System;
using System.Collections.Generic;
using Privitix.Message;
using Privitix.Reflection;
using Privitix.Serialization;
using WelmeRel.Online.Command;
using WelmeRel.Online.Directory;
using Unit = Privitix.Unit;

namespace WelmeRel.Megastek
{
    /// <summary>
    /// Device definition of the Megastek trackers: namespace "Megastek" (the listeners' protocol ID)
    /// with the fields MegastekReport fills.
    /// </summary>
    [Loadable(Description = "Megastek Generic", Installable = true)]
    [Serialize]
    public class MegastekDeviceDefinition : DeviceDefinition
    {
        /// <summary>
        /// The GUID is a fixed constant, so every instance of this definition reports the same
        /// identity. Changing it gives the definition a new identity.
        /// </summary>
        [Serialize]
        public override Guid DefaultGuid
        {
            get { return new Guid("{8DE29401-163C-45DE-9B12-98EAB814F5B4}"); }
        }

        [Serialize]
        public override string Name
        {
            get { return "Megastek Generic"; }
        }

        public override string Description
        {
            get { return "Megastek Generic"; }
        }

        [Serialize]
        public override string DeviceIdentifierLabel
        {
            get { return "IMEI"; }
        }

        /// <summary>
        /// Inputs, outputs and levels are saved on change only; alarms and the alarm name are
        /// saved with every report.
        /// </summary>
        protected override void InstallMessageFields(MessageNamespace deviceNamespace, List<DeviceFieldProperty> listField)
        {
            // The second DeviceFieldProperty argument carries the save mode described above: true
            // here and for the levels, false for the alarms and AlarmName.
            foreach (string strName in new string[] { "ACC", "IN_A", "IN_B", "IN_C", "IN_E", "OUT_A", "OUT_B", "ChargerFlag" })
            {
                listField.Add(new DeviceFieldProperty(new MessageField(strName, "", deviceNamespace, typeof(bool), Unit.BOOLEAN), true));
            }
            foreach (string strName in new string[] { "SOS", "OverSpeed", "LowSpeed", "VIB", "PowerCut", "LowBattery" })
            {
                listField.Add(new DeviceFieldProperty(new MessageField(strName, "", deviceNamespace, typeof(bool), Unit.BOOLEAN), false));
            }
            // Levels and counts are plain doubles with no unit.
            foreach (string strName in new string[] { "BatteryLevel", "GsmSignal", "SatelliteCount", "ADC1", "ADC2" })
            {
                listField.Add(new DeviceFieldProperty(new MessageField(strName, "", deviceNamespace, typeof(double), Unit.NONE), true));
            }
            // Only the cell fields carry a description text.
            listField.Add(new DeviceFieldProperty(new MessageField("MCC", "Mobile Country Code", deviceNamespace, typeof(double), Unit.NONE), true));
            listField.Add(new DeviceFieldProperty(new MessageField("MNC", "Mobile Network Code", deviceNamespace, typeof(double), Unit.NONE), true));
            listField.Add(new DeviceFieldProperty(new MessageField("LAC", "Local Area Code", deviceNamespace, typeof(double), Unit.NONE), true));
            listField.Add(new DeviceFieldProperty(new MessageField("CellID", "Cell ID", deviceNamespace, typeof(double), Unit.NONE), true));
            listField.Add(new DeviceFieldProperty(new MessageField("AlarmName", "", deviceNamespace, typeof(string), Unit.NONE), false));
        }

        /// <summary>
        /// SOS, LowBattery and ACC map onto the default SOS, Low Battery and Ignition fields.
        /// </summary>
        protected override MessageFieldDictionaryEntry? InstallDefaultMapperEntryFor(MessageField inField, MessageFieldDictionary defaultMapper)
        {
            MessageNamespace mns = MessageNamespace.GetDefaultNamespace();
            MessageFieldReader reader = MessageFieldReader.GetReader();

            // FindMessageField returns a nullable, and .Value throws InvalidOperationException
            // when the default namespace has no field of that name. The names must therefore match
            // it exactly, e.g. "Low Battery" with its space.
            switch (inField.Name)
            {
                case "SOS":
                    return defaultMapper.NewFieldEntry(inField, reader.FindMessageField("SOS", mns).Value, false);
                case "LowBattery":
                    return defaultMapper.NewFieldEntry(inField, reader.FindMessageField("Low Battery", mns).Value, false);
                case "ACC":
                    // ACC passes true where SOS and LowBattery pass false.
                    return defaultMapper.NewFieldEntry(inField, reader.FindMessageField("Ignition", mns).Value, true);
                // Every other field gets no default mapping.
                default:
                    return null;
            }
        }

        /// <summary>
        /// No command of namespace "Megastek" is built in.
        /// </summary>
        protected override DeviceDefinitionCommandProperty? RegisterCommad(GateCmd gateCommand)
        {
            return null;
        }

        /// <summary>
        /// Changing this string moves every field installed above into another namespace.
        /// </summary>
        protected override string NamespaceName
        {
            get { return "Megastek"; }
        }
    }
}
