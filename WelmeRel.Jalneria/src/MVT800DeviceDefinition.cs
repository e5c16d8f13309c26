/*
 * Defines a device type on the shared MVT base that turns hex AD readings into volts, declares its
 * alarm, input, voltage, ignition, temperature and fuel fields, and maps two of its fields onto
 * the default namespace. CustomInputs converts readings before handing the status dictionary to
 * the base. InstallMessageFields puts its fields ahead of the base set. The mapper override
 * handles EventID and PictureName itself and falls back to the base for every other field. It
 * overrides no command, meta-field or install steps.
 */
using Unit = Privitix.Unit;
using System;
using System.Collections.Generic;
using Privitix.Reflection;
using Privitix.Serialization;
using Privitix.Message;
using WelmeRel.Online.Directory;
using System.Globalization;

namespace WelmeRel.Jalneria
{
    /// <summary>
    /// Device definition for the MVT800. It speaks generation-two Jalneria and exposes alarm, GSM,
    /// ignition, four inputs and a single AD input, without the MVT600's OBD, chat and camera
    /// extras.
    /// </summary>
    [Loadable(Description = "Meitrack MVT800", Installable = true)]
    [Serialize]
    public class MVT800DeviceDefinition : MVTDeviceDefinition
    {
        #region Attributes
        [Serialize]
        public override Guid DefaultGuid
        {
            // A fixed GUID, different from the other definition's, parsed anew on every get.
            get { return new Guid("{194A8BBA-9F85-4384-BF9A-E913E6420C69}"); }
        }
        [Serialize]
        public override string Name
        {
            get
            {
                return "Meitrack MVT800";
            }
        }

        public override string Description
        {
            get
            {
                return "Meitrack MVT800";
            }
        }

        /// <summary>
        /// Each parsed hex field is scaled by 3.3/4096 and a factor: 2 for AD1 to AD3 and the
        /// battery, 16 for external voltage. Raw 400 (1024) in field 0 gives 1024/4096*6.6 = 1.65
        /// V. An unparsable field leaves its key unset, and every result is rounded to two
        /// decimals.
        /// </summary>
        public override void CustomInputs(Jalneria2Sentence meiSen, Dictionary<string, object> dicStatus)
        {
            int adInput;
            if (int.TryParse(meiSen.GetAdField(0), NumberStyles.HexNumber, NumberFormatInfo.InvariantInfo, out adInput))
            {
                dicStatus["AD1"] = Math.Round(((double)adInput / 4096 * 3.3 * 2), 2);
            }
            if (int.TryParse(meiSen.GetAdField(1), NumberStyles.HexNumber, NumberFormatInfo.InvariantInfo, out adInput))
            {
                dicStatus["AD2"] = Math.Round(((double)adInput / 4096 * 3.3 * 2), 2);
            }
            if (int.TryParse(meiSen.GetAdField(2), NumberStyles.HexNumber, NumberFormatInfo.InvariantInfo, out adInput))
            {
                dicStatus["AD3"] = Math.Round(((double)adInput / 4096 * 3.3 * 2), 2);
            }

            if (int.TryParse(meiSen.GetAdField(3), NumberStyles.HexNumber, NumberFormatInfo.InvariantInfo, out adInput))
            {
                dicStatus["BatteryVoltage"] = Math.Round(((double)adInput / 4096 * 3.3 * 2), 2);
            }
            // With a factor of 16, raw 400 here gives 1024/4096*3.3*16 = 13.2 V.
            if (int.TryParse(meiSen.GetAdField(4), NumberStyles.HexNumber, NumberFormatInfo.InvariantInfo, out adInput))
            {
                dicStatus["ExternalVoltage"] = Math.Round(((double)adInput / 4096 * 3.3 * 16), 2);
            }

            // Temperature keys are added after the voltages.
            TemperatureSensors(meiSen, dicStatus);

            // The base runs last, so any key it also writes replaces the value set here.
            base.CustomInputs(meiSen, dicStatus);
        }

        /// <summary>
        /// Fields are appended ahead of the base set. GpsAntennaCut is the only field here that
        /// passes false as the second DeviceFieldProperty argument.
        /// </summary>
        protected override void InstallMessageFields(MessageNamespace deviceNamespace, List<DeviceFieldProperty> listField)
        {
            MessageField messageField;

            // Add new fields on top, so it will be the first field showing in admin page
            // event id field
            messageField = new MessageField("EventID", "", deviceNamespace, typeof(double), Unit.NONE);
            listField.Add(new DeviceFieldProperty(messageField, true));

            //Low Battery
            messageField = new MessageField("LowBattery", "Low Battery", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listField.Add(new DeviceFieldProperty(messageField, true));

            //SOS
            messageField = new MessageField("SOS", "SOS", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listField.Add(new DeviceFieldProperty(messageField, true));

            //GSM level
            messageField = new MessageField("GsmSignal", "", deviceNamespace, typeof(double), Unit.NONE);
            listField.Add(new DeviceFieldProperty(messageField, true));

            //GPS antenna cut
            messageField = new MessageField("GpsAntennaCut", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listField.Add(new DeviceFieldProperty(messageField, false));

            // input1
            messageField = new MessageField("Input1", "Status of Input 1", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listField.Add(new DeviceFieldProperty(messageField, true));

            // input2
            messageField = new MessageField("Input2", "Status of Input 2", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listField.Add(new DeviceFieldProperty(messageField, true));

            // input3
            messageField = new MessageField("Input3", "Status of Input 3", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listField.Add(new DeviceFieldProperty(messageField, true));

            // input4
            messageField = new MessageField("Input4", "Status of Input 4", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listField.Add(new DeviceFieldProperty(messageField, true));

            // out1
            messageField = new MessageField("Out1", "Status of Out 1", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listField.Add(new DeviceFieldProperty(messageField, true));

            // out2
            messageField = new MessageField("Out2", "Status of Out 2", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listField.Add(new DeviceFieldProperty(messageField, true));

            // AD1
            messageField = new MessageField("AD1", "AD1", deviceNamespace, typeof(double), Unit.VOLT);
            listField.Add(new DeviceFieldProperty(messageField, true));

            // External Voltage
            messageField = new MessageField("ExternalVoltage", "", deviceNamespace, typeof(double), Unit.VOLT);
            listField.Add(new DeviceFieldProperty(messageField, true));

            // Battery Voltage
            messageField = new MessageField("BatteryVoltage", "", deviceNamespace, typeof(double), Unit.VOLT);
            listField.Add(new DeviceFieldProperty(messageField, true));

            // External Power
            messageField = new MessageField("ExternalPower", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listField.Add(new DeviceFieldProperty(messageField, true));

            // OdometerAcc
            messageField = new MessageField("OdometerAcc", "", deviceNamespace, typeof(double), Unit.METER);
            listField.Add(new DeviceFieldProperty(messageField, true));

            //ignition
            messageField = new MessageField("Ignition", "Ignition", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listField.Add(new DeviceFieldProperty(messageField, true));

            //temperature
            messageField = new MessageField("TempMask", "", deviceNamespace, typeof(double), Unit.NONE);
            listField.Add(new DeviceFieldProperty(messageField, true));

            // Adds TemperatureSensor0 through TemperatureSensor7, all in Celsius.
            for (int i = 0; i < 8; i++)
            {
                messageField = new MessageField("TemperatureSensor" + i, "", deviceNamespace, typeof(double), Unit.CELCIUS);
                listField.Add(new DeviceFieldProperty(messageField, true));
            }

            // FuelPercentage
            messageField = new MessageField("FuelPercentage", "", deviceNamespace, typeof(double), Unit.NONE);
            listField.Add(new DeviceFieldProperty(messageField, true));

            base.InstallMessageFields(deviceNamespace, listField);
        } // InstallMessageFields

        /// <summary>
        /// No camera helper runs here, so entry starts null. Only EventID and PictureName get a
        /// mapping of their own, and every other field goes to the base.
        /// </summary>
        protected override MessageFieldDictionaryEntry? InstallDefaultMapperEntryFor(MessageField inField, MessageFieldDictionary defaultMapper)
        {
            MessageFieldDictionaryEntry? entry = null;

            MessageNamespace gateWayNamespace = MessageNamespace.GetDefaultNamespace();
            MessageFieldReader reader = MessageFieldReader.GetReader();

            switch (inField.Name)
            {
                case "EventID":
                    {
                        // EventID maps to the default-namespace EventCode field with true as the
                        // third argument. If EventCode is not found, entry stays null and the base
                        // decides.
                        MessageField? field = reader.FindMessageField("EventCode", gateWayNamespace);
                        if (field != null)
                            entry = defaultMapper.NewFieldEntry(inField, (MessageField)field, true);
                    }
                    break;

                case "PictureName":
                    {
                        // This case reads Value without a null check, so it relies on a
                        // PictureName field existing in the default namespace.
                        MessageField picName = reader.FindMessageField("PictureName", gateWayNamespace).Value;
                        entry = defaultMapper.NewFieldEntry(inField, picName, false);
                    }
                    break;
            }

            if (entry == null)
                entry = base.InstallDefaultMapperEntryFor(inField, defaultMapper);
            return entry;
        }
        #endregion

        #region IDeviceDefinition
        [Serialize]
        public override string DeviceIdentifierLabel
        {
            get { return "IMEI"; }
        }
        #endregion
		
        /// <summary>
        /// The MVT800 reports generation-two Jalneria, the same as the MVT600.
        /// </summary>
        public override JalneriaProtocolVersion ProtocolVersion
        {
			get { return JalneriaProtocolVersion.GenerationTwo; }
		}
	} // MVT800DeviceDefinition
}
