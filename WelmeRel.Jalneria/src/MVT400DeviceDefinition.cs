/*
 * Defines the VT400 tracker model on VTDeviceDefinition rather than MVTDeviceDefinition, and it
 * reports the Legacy protocol. The class does not override CustomInputs, so no battery or external
 * voltage conversion happens here. Its fields are two inputs, one output, seven analog channels
 * and two alarms, listed ahead of those the base class adds.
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


namespace WelmeRel.Jalneria
{
	[Serialize]
    [Loadable(Description="Meitrack VT400", Installable=true)]

    public class MVT400DeviceDefinition : VTDeviceDefinition
    {
  		[Serialize]
		public override Guid DefaultGuid
		{
			// A constant GUID, parsed again on every get but always the same value.
			get { return new Guid("{05B8A082-978F-42e3-97E6-F568461F6F49}"); }
		}

        [Serialize]
        public override string Name
        {
            get { return "Meitrack VT400"; }
        }

        public override string Description
        {
            get { return "Meitrack VT400"; }
        }


        protected override void InstallMessageFields(MessageNamespace deviceNamespace, List<DeviceFieldProperty> listField)
        {

            // Fields from this override come first, and the base call at the end of the method
            // appends its own after them.
            MessageField field = new MessageField("Input1", "Status of Input 1", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listField.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("Input2", "Status of Input 2", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listField.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("Out1", "Status of Out 1", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listField.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("AD1", "AD1", deviceNamespace, typeof(double), Unit.VOLT);
            listField.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("AD2", "AD2", deviceNamespace, typeof(double), Unit.VOLT);
            listField.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("AD3", "AD3", deviceNamespace, typeof(double), Unit.VOLT);
            listField.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("AD4", "AD4", deviceNamespace, typeof(double), Unit.VOLT);
            listField.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("AD5", "AD5", deviceNamespace, typeof(double), Unit.VOLT);
            listField.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("AD6", "AD6", deviceNamespace, typeof(double), Unit.VOLT);
            listField.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("AD7", "AD7", deviceNamespace, typeof(double), Unit.VOLT);
            listField.Add(new DeviceFieldProperty(field, true));

            // The two alarm fields pass false as the second DeviceFieldProperty argument, while
            // the input, output and analog fields pass true.
            field = new MessageField("ExternalPowerCut", "Power cut alarm", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listField.Add(new DeviceFieldProperty(field, false));

            field = new MessageField("Overspeed", "Overspeed alarm", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listField.Add(new DeviceFieldProperty(field, false));
             
            base.InstallMessageFields(deviceNamespace, listField);

        }

        public override JalneriaProtocolVersion ProtocolVersion
        {
            // Legacy, unlike the GenerationTwo reported by the MVT-based models.
            get { return JalneriaProtocolVersion.Legacy; }
        }
    }
}
