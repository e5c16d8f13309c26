/*
 * Defines one tracker model for the host framework: a fixed GUID, display name and description,
 * the second-generation protocol, the device-namespace message fields it publishes, a conversion
 * of two raw analog readings into voltages, and default-mapper links for two alarm fields. Each
 * override does its model-specific work and then calls MVTDeviceDefinition, so the base class
 * still adds its own fields, inputs and mappings. The voltage keys that CustomInputs writes use
 * the same names as the VOLT fields that InstallMessageFields registers.
 */
using Unit = Privitix.Unit;
using System;
using System.Net.Sockets;
using Privitix.Logging;
using Privitix.Reflection;
using Privitix.Serialization;
using Privitix.Message;
using WelmeRel.Online.Directory;
using System.Collections.Generic;
using NLog;
using System.Globalization;



namespace WelmeRel.Jalneria
{
	[Serialize]
    [Loadable(Description="Meitrack MVT100", Installable=true)]
    public class MVT100DeviceDefinition : MVTDeviceDefinition
    {
		[Serialize]
		public override Guid DefaultGuid
		{
			// The string is parsed on every get, but the result is always the same value, so the
			// model's identity never changes between calls.
			get { return new Guid("{02EEBFA5-041F-410b-AFC6-F28E8173382F}"); }
		}

        [Serialize]
        public override string Name
        {
            get { return "Meitrack MVT100"; }
        }

        public override string Description
        {
            get { return "Meitrack MVT100"; }
        }

        public override void CustomInputs(Jalneria2Sentence meiSen, Dictionary<string, object> dicStatus)
        {
        int nBatteryVoltage=0;
        int nExternalVoltage=0;
        // AD field 3 is parsed as bare hexadecimal, so a "0x" prefix or a sign makes parsing fail;
        // on failure the BatteryVoltage key is not written at all rather than set to zero. For
        // example, "0200" parses to 512, and 512 / 1024 * 3 * 2 = 3.0.
        if (Int32.TryParse(meiSen.GetAdField(3),NumberStyles.HexNumber,NumberFormatInfo.InvariantInfo,out nBatteryVoltage))
        {
            dicStatus["BatteryVoltage"]=Math.Round(((double)nBatteryVoltage)/1024*3*2,2);
        }
        // AD field 4 is scaled the same way but with 16 in place of 2, so the same raw "0200"
        // gives 512 / 1024 * 3 * 16 = 24.0, rounded to two decimals.
        if (Int32.TryParse(meiSen.GetAdField(4),NumberStyles.HexNumber,NumberFormatInfo.InvariantInfo,out nExternalVoltage))
        {
            dicStatus["ExternalVoltage"]=Math.Round(((double)nExternalVoltage)/1024*3*16,2);
        }
        // The base runs after both keys are written, so anything it does with dicStatus already
        // sees the converted voltages.
        base.CustomInputs(meiSen,dicStatus);
        }

        protected override void InstallMessageFields(MessageNamespace deviceNamespace, List<DeviceFieldProperty> listField)
        {
            // This model's fields are appended first, and the base call at the end adds its fields
            // after them, so the list holds these entries followed by the inherited ones.
            MessageField field = new MessageField("EventID", "", deviceNamespace, typeof(double), Unit.NONE);
            listField.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("SOS", "SOS", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listField.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("LowBattery", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listField.Add(new DeviceFieldProperty(field, true));

            // Impact, Tow, Overspeed, GpsAntennaCut and ExternalPowerCut are registered with false
            // as the second DeviceFieldProperty argument; every other field in this method passes
            // true.
            field = new MessageField("Impact", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listField.Add(new DeviceFieldProperty(field, false));

            field = new MessageField("Tow", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listField.Add(new DeviceFieldProperty(field, false));

            field = new MessageField("Overspeed", "Overspeed alarm", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listField.Add(new DeviceFieldProperty(field, false));

            field = new MessageField("GpsAntennaCut", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listField.Add(new DeviceFieldProperty(field, false));

            field = new MessageField("ExternalPowerCut", "Power cut alarm", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listField.Add(new DeviceFieldProperty(field, false));
             
            field = new MessageField("Input1", "Status of Input 1", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listField.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("Input2", "Status of Input 2", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listField.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("Out1", "Status of Out 1", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listField.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("AD1", "AD1", deviceNamespace, typeof(double), Unit.VOLT);
            listField.Add(new DeviceFieldProperty(field, true));

            // ExternalVoltage and BatteryVoltage use the same names as the dictionary keys that
            // CustomInputs fills.
            field = new MessageField("ExternalVoltage", "", deviceNamespace, typeof(double), Unit.VOLT);
            listField.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("BatteryVoltage", "", deviceNamespace, typeof(double), Unit.VOLT);
            listField.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("ExternalPower", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listField.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("OdometerAcc", "", deviceNamespace, typeof(double), Unit.METER);
            listField.Add(new DeviceFieldProperty(field, true));

            // 运行时间
            field = new MessageField("RunTime", "", deviceNamespace, typeof(double), Unit.NONE);
            listField.Add(new DeviceFieldProperty(field, true));
            
            base.InstallMessageFields(deviceNamespace, listField);

        }

        protected override MessageFieldDictionaryEntry? InstallDefaultMapperEntryFor(
            MessageField inField, MessageFieldDictionary defaultMapper)
        {
            // Only SOS and LowBattery get a model-specific entry. Any other field name, or a case
            // where NewFieldEntry yields no value, falls through to the base mapping below. The
            // device field LowBattery is linked to the default field spelled "Low Battery", with a
            // space.
            MessageFieldDictionaryEntry? result = null;
            var defaultNamespace = MessageNamespace.GetDefaultNamespace();
            var reader = MessageFieldReader.GetReader();
            switch (inField.Name)
            {
                case "SOS":
                    result = defaultMapper.NewFieldEntry(inField, 
                        reader.FindMessageField("SOS", defaultNamespace).Value, true);
                    break;
                case "LowBattery":
                    result = defaultMapper.NewFieldEntry(inField, 
                        reader.FindMessageField("Low Battery", defaultNamespace).Value, true);
                    break;
            }
            if (!result.HasValue)
                result = base.InstallDefaultMapperEntryFor(inField, defaultMapper);

            return result;
        }


        public override JalneriaProtocolVersion ProtocolVersion
        {
            // MVT340 and MVT380 also select the second generation, while MVT400 reports Legacy.
            get { return JalneriaProtocolVersion.GenerationTwo; }
        }
	}
}
