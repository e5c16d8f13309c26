/*
 * Defines the MVT380 tracker model on MVTDeviceDefinition, with a fixed GUID and names, the
 * second-generation protocol and IMEI as its identifier label. It has the widest I/O set of these
 * models: five inputs, five outputs and two analog channels, plus low-battery, GPS-antenna and
 * GSM-signal fields. CustomInputs derives battery and external voltages from AD fields 3 and 4
 * before calling the base class. InstallMessageFields lists this model's fields ahead of the
 * inherited ones.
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
    [Loadable(Description="Meitrack MVT380", Installable=true)]
    public class MVT380DeviceDefinition : MVTDeviceDefinition
    {
		[Serialize]
		public override Guid DefaultGuid
		{
			get { return new Guid("{FF701858-17A2-4ae4-8178-AFE0DDB5830F}"); }
		}

        [Serialize]
        public override string Name
        {
            get { return "Meitrack MVT380"; }
        }

        public override string Description
        {
            get { return "Meitrack MVT380"; }
        }


        public override void CustomInputs(Jalneria2Sentence meiSen, Dictionary<string, object> dicStatus)
        {
        int nBatteryVoltage=0;
        int nExternalVoltage=0;
        // A raw "3FF" is 1023, and 1023 / 1024 * 3 * 2 ≈ 5.994, which rounds to 5.99. Text that is
        // not hexadecimal leaves BatteryVoltage unset rather than zero.
        if (Int32.TryParse(meiSen.GetAdField(3),NumberStyles.HexNumber,NumberFormatInfo.InvariantInfo,out nBatteryVoltage))
        {
            dicStatus["BatteryVoltage"]=Math.Round(((double)nBatteryVoltage)/1024*3*2,2);
        }
        // With the factor 16, the same "3FF" gives about 47.953, which rounds to 47.95.
        if (Int32.TryParse(meiSen.GetAdField(4),NumberStyles.HexNumber,NumberFormatInfo.InvariantInfo,out nExternalVoltage))
        {
            dicStatus["ExternalVoltage"]=Math.Round(((double)nExternalVoltage)/1024*3*16,2);
        }
        // Called last, so the base sees both converted voltages already in dicStatus.
        base.CustomInputs(meiSen,dicStatus);
        }



        protected override void InstallMessageFields(MessageNamespace deviceNamespace, List<DeviceFieldProperty> listField)
        {

            // Every field added in this method precedes the fields the base call appends at the
            // end.
            MessageField field = new MessageField("EventID", "", deviceNamespace, typeof(double), Unit.NONE);
            listField.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("Input1", "Status of Input 1", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listField.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("Input2", "Status of Input 2", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listField.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("Input3", "Status of Input 3", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listField.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("Input4", "Status of Input 4", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listField.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("Input5", "Status of Input 5", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listField.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("Out1", "Status of Out 1", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listField.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("Out2", "Status of Out 2", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listField.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("Out3", "Status of Out 3", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listField.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("Out4", "Status of Out 4", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listField.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("Out5", "Status of Out 5", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listField.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("AD1", "AD1", deviceNamespace, typeof(double), Unit.VOLT);
            listField.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("AD2", "AD2", deviceNamespace, typeof(double), Unit.VOLT);
            listField.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("ExternalVoltage", "", deviceNamespace, typeof(double), Unit.VOLT);
            listField.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("BatteryVoltage", "", deviceNamespace, typeof(double), Unit.VOLT);
            listField.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("ExternalPower", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listField.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("OdometerAcc", "", deviceNamespace, typeof(double), Unit.METER);
            listField.Add(new DeviceFieldProperty(field, true));

			// Unlike MVT100, this class does not override InstallDefaultMapperEntryFor, so
			// LowBattery gets no model-specific link to the default "Low Battery" field here.
			field = new MessageField("LowBattery", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			listField.Add(new DeviceFieldProperty(field, true));

			// GpsAntennaCut is the one field in this method registered with false as the second
			// DeviceFieldProperty argument.
			field = new MessageField("GpsAntennaCut", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			listField.Add(new DeviceFieldProperty(field, false));

			field = new MessageField("GsmSignal", "", deviceNamespace, typeof(double), Unit.NONE);
			listField.Add(new DeviceFieldProperty(field, true));
			
            base.InstallMessageFields(deviceNamespace, listField);

        }


        /// <summary>
        /// Same "IMEI" label as MVT340.
        /// </summary>
        [Serialize]
        public override string DeviceIdentifierLabel
        {
            get { return "IMEI"; }
        }

        public override JalneriaProtocolVersion ProtocolVersion
        {
            // Shares the second-generation protocol with MVT100 and MVT340.
            get { return JalneriaProtocolVersion.GenerationTwo; }
        }
	}
}
