/*
 * Defines another tracker model on MVTDeviceDefinition, with its own GUID and names, the
 * second-generation protocol and IMEI as its identifier label. Its field set is smaller than
 * MVT100's: an event ID, two inputs, one output, one analog channel, the two derived voltages,
 * external power and an odometer. CustomInputs converts AD fields 3 and 4 into battery and
 * external voltages and then hands off to the base class, which sees the new entries.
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
    [Loadable(Description = "Meitrack MVT340", Installable = true)]
    public class MVT340DeviceDefinition : MVTDeviceDefinition
    {
		[Serialize]
		public override Guid DefaultGuid
		{
			get { return new Guid("{5F7304B8-90CB-490e-A84B-E4B6D6674217}"); }
		}

        [Serialize]
        public override string Name
        {
            get { return "Meitrack MVT340"; }
        }

        public override string Description
        {
            get { return "Meitrack MVT340"; }
        }

        public override void CustomInputs(Jalneria2Sentence meiSen, Dictionary<string, object> dicStatus)
        {
        int nBatteryVoltage=0;
        int nExternalVoltage=0;
        // If the field text is empty or not hexadecimal, BatteryVoltage is left unset. A raw "400"
        // is 1024, and 1024 / 1024 * 3 * 2 = 6.0 volts.
        if (Int32.TryParse(meiSen.GetAdField(3),NumberStyles.HexNumber,NumberFormatInfo.InvariantInfo,out nBatteryVoltage))
        {
            dicStatus["BatteryVoltage"]=Math.Round(((double)nBatteryVoltage)/1024*3*2,2);
        }
        // The factor here is 16 instead of 2, so the same raw "400" gives 48.0. Both results are
        // rounded to two decimal places.
        if (Int32.TryParse(meiSen.GetAdField(4),NumberStyles.HexNumber,NumberFormatInfo.InvariantInfo,out nExternalVoltage))
        {
            dicStatus["ExternalVoltage"]=Math.Round(((double)nExternalVoltage)/1024*3*16,2);
        }
        base.CustomInputs(meiSen,dicStatus);
        }
 
        protected override void InstallMessageFields(MessageNamespace deviceNamespace, List<DeviceFieldProperty> listField)
        {

            // The fields added here come before the ones the base call adds at the end of the
            // method.
            MessageField field = new MessageField("EventID", "", deviceNamespace, typeof(double), Unit.NONE);
            listField.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("Input1", "Status of Input 1", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listField.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("Input2", "Status of Input 2", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listField.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("Out1", "Status of Out 1", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listField.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("AD1", "AD1", deviceNamespace, typeof(double), Unit.VOLT);
            listField.Add(new DeviceFieldProperty(field, true));

            // These names match the keys that CustomInputs writes.
            field = new MessageField("ExternalVoltage", "", deviceNamespace, typeof(double), Unit.VOLT);
            listField.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("BatteryVoltage", "", deviceNamespace, typeof(double), Unit.VOLT);
            listField.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("ExternalPower", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listField.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("OdometerAcc", "", deviceNamespace, typeof(double), Unit.METER);
            listField.Add(new DeviceFieldProperty(field, true));
         
           
            base.InstallMessageFields(deviceNamespace, listField);

        }


        /// <summary>
        /// Reports "IMEI" as the device identifier label. MVT100 does not override this property
        /// and keeps the label from its base class.
        /// </summary>
        [Serialize]
        public override string DeviceIdentifierLabel
        {
            get { return "IMEI"; }
        }

        public override JalneriaProtocolVersion ProtocolVersion
        {
            get { return JalneriaProtocolVersion.GenerationTwo; }
        }
	}
}
