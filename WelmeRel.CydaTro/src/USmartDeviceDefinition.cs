/*
 * The CAREU Usmart is declared as an A-family device with a fixed GUID, a name, a description and
 * the list of message fields it reports. Nothing is computed here. InstallMessageFields only
 * appends field descriptors to the list the caller passes in, and the base class decides when that
 * list is built and used.
 */
using System;
using System.Collections.Generic;
using WelmeRel.Online.Directory;
using Privitix.Message;
using Privitix.Reflection;
using Privitix.Serialization;
using static Privitix.Unit;

namespace WelmeRel.CydaTro
{
	/// <summary>
	/// CydaTro CAREU Usmart
	/// </summary>
    [Serialize, Loadable(Description = "CydaTro CAREU Usmart", Installable = true)]
    public class USmartDeviceDefinition : AFamilyDeviceDefinition
	{
        /// <summary>
        /// Fixed GUID returned on every read, distinct from the UeCo and Ugo definitions.
        /// </summary>
        [Serialize]
        public override Guid DefaultGuid
		{
			get
			{
				return new Guid("{C2FE1849-2913-4863-A52B-28DFF99F3643}");
			}
		}

        /// <summary>
        /// Name and Description both return "CAREU Usmart".
        /// </summary>
        [Serialize]
        public override string Name
		{
			get
			{
				return "CAREU Usmart";
			}
		}

        public override string Description
		{
			get
			{
				return "CAREU Usmart";
			}
		}

        /// <summary>
        /// Installs all fields used by this device.
        /// Called when this device has been selected.
        /// </summary>
        /// <param name="deviceNamespace"></param>
        /// <param name="listFields"></param>
        protected override void InstallMessageFields(MessageNamespace deviceNamespace, List<DeviceFieldProperty> listFields)
        {
            // Fields are appended in a fixed order to the caller's list, and nothing is cleared or
            // de-duplicated first. The second DeviceFieldProperty argument is true for every field
            // except the three Harsh* events.
            MessageField fld = new MessageField("Ignition", "Ignition", deviceNamespace, typeof(System.Boolean), BOOLEAN);
            listFields.Add(new DeviceFieldProperty(fld, true));
            fld = new MessageField("Input1", "Input1", deviceNamespace, typeof(System.Boolean), BOOLEAN);
            listFields.Add(new DeviceFieldProperty(fld, true));
            fld = new MessageField("Input2", "Input2", deviceNamespace, typeof(System.Boolean), BOOLEAN);
            listFields.Add(new DeviceFieldProperty(fld, true));
            fld = new MessageField("Input3", "Input3", deviceNamespace, typeof(System.Boolean), BOOLEAN);
            listFields.Add(new DeviceFieldProperty(fld, true));
            fld = new MessageField("Output1", "Output1", deviceNamespace, typeof(System.Boolean), BOOLEAN);
            listFields.Add(new DeviceFieldProperty(fld, true));
            fld = new MessageField("Output2", "Output2", deviceNamespace, typeof(System.Boolean), BOOLEAN);
            listFields.Add(new DeviceFieldProperty(fld, true));
            // Declared as a Double in VOLT, as are the power and battery voltages below.
            fld = new MessageField("AnalogInput1", "Analog input 1 in volt", deviceNamespace, typeof(System.Double), VOLT);
            listFields.Add(new DeviceFieldProperty(fld, true));
            // The message ID is typed Double, with no unit.
            fld = new MessageField("MessageID", "Message ID field.", deviceNamespace, typeof(System.Double), NONE);
            listFields.Add(new DeviceFieldProperty(fld, true));
            // Odometer is declared in METER, so any value stored under this name is taken to be in
            // meters.
            fld = new MessageField("OdometerAcc", "Odometer", deviceNamespace, typeof(System.Double), METER);
            listFields.Add(new DeviceFieldProperty(fld, true));
            fld = new MessageField("HDOP", "HDOP", deviceNamespace, typeof(System.Double), NONE);
            listFields.Add(new DeviceFieldProperty(fld, true));
            fld = new MessageField("SatelliteCount", "Number of satellites", deviceNamespace, typeof(System.Double), NONE);
            listFields.Add(new DeviceFieldProperty(fld, true));
            fld = new MessageField("Engine", "Vehicle status engine", deviceNamespace, typeof(System.Boolean), BOOLEAN);
            listFields.Add(new DeviceFieldProperty(fld, true));
            fld = new MessageField("Motion", "Vehicle status motion", deviceNamespace, typeof(System.Boolean), BOOLEAN);
            listFields.Add(new DeviceFieldProperty(fld, true));
            // The three ExtraData_ fields have empty descriptions; only the name and unit separate
            // them.
            fld = new MessageField("ExtraData_GsmSignalLevel", "", deviceNamespace, typeof(System.Double), NONE);
            listFields.Add(new DeviceFieldProperty(fld, true));
            fld = new MessageField("ExtraData_PowerVoltage", "", deviceNamespace, typeof(System.Double), VOLT);
            listFields.Add(new DeviceFieldProperty(fld, true));
            fld = new MessageField("ExtraData_BatteryVoltage", "", deviceNamespace, typeof(System.Double), VOLT);
            listFields.Add(new DeviceFieldProperty(fld, true));
            // Acceleration, braking and cornering are Boolean fields, and the only ones here added
            // with false as the second argument.
            fld = new MessageField("HarshAcceleration", "", deviceNamespace, typeof(System.Boolean), BOOLEAN);
            listFields.Add(new DeviceFieldProperty(fld, false));
            fld = new MessageField("HarshBraking", "", deviceNamespace, typeof(System.Boolean), BOOLEAN);
            listFields.Add(new DeviceFieldProperty(fld, false));
            fld = new MessageField("HarshCornering", "", deviceNamespace, typeof(System.Boolean), BOOLEAN);
            listFields.Add(new DeviceFieldProperty(fld, false));
        }
	}
}
