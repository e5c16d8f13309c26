/*
 * The CAREU UeCo is declared as an A-family device with a fixed GUID, a name and a description.
 * Its field list repeats the Usmart set exactly and then adds cell network identifiers, an iButton
 * string and one-wire temperature fields. The number of temperature fields follows the inherited
 * OneWireTemperatureVariables collection, while the four sensor-connected flags are always added.
 * As in the sibling definitions, InstallMessageFields only appends to the list the caller
 * supplies.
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
	/// CydaTro CAREU UeCo
	/// </summary>
    [Serialize, Loadable(Description = "CydaTro CAREU UeCo", Installable = true)]
    public class UeCoDeviceDefinition : AFamilyDeviceDefinition
	{
        /// <summary>
        /// Fixed GUID returned on every read, distinct from the Usmart and Ugo definitions.
        /// </summary>
        [Serialize]
        public override Guid DefaultGuid
		{
			get
			{
				return new Guid("{8490BF4F-21B8-4682-BAFC-A8A2DCA1F64D}");
			}
		}

        /// <summary>
        /// Name and Description both return "CAREU UeCo".
        /// </summary>
        [Serialize]
        public override string Name
		{
			get
			{
				return "CAREU UeCo";
			}
		}

        public override string Description
		{
			get
			{
				return "CAREU UeCo";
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
            // Everything through HarshCornering matches the Usmart list in name, type, unit and
            // flag, so a change to the shared fields may need to be made in both files.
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
            // Declared as a Double in VOLT; the power and battery voltages below use the same
            // unit.
            fld = new MessageField("AnalogInput1", "Analog input 1 in volt", deviceNamespace, typeof(System.Double), VOLT);
            listFields.Add(new DeviceFieldProperty(fld, true));
            fld = new MessageField("MessageID", "Message ID field.", deviceNamespace, typeof(System.Double), NONE);
            listFields.Add(new DeviceFieldProperty(fld, true));
            // Odometer is declared in METER.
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
            fld = new MessageField("ExtraData_GsmSignalLevel", "", deviceNamespace, typeof(System.Double), NONE);
            listFields.Add(new DeviceFieldProperty(fld, true));
            fld = new MessageField("ExtraData_PowerVoltage", "", deviceNamespace, typeof(System.Double), VOLT);
            listFields.Add(new DeviceFieldProperty(fld, true));
            fld = new MessageField("ExtraData_BatteryVoltage", "", deviceNamespace, typeof(System.Double), VOLT);
            listFields.Add(new DeviceFieldProperty(fld, true));
            // The three Harsh* fields are the only ones in this list added with false as the
            // second argument.
            fld = new MessageField("HarshAcceleration", "", deviceNamespace, typeof(System.Boolean), BOOLEAN);
            listFields.Add(new DeviceFieldProperty(fld, false));
            fld = new MessageField("HarshBraking", "", deviceNamespace, typeof(System.Boolean), BOOLEAN);
            listFields.Add(new DeviceFieldProperty(fld, false));
            fld = new MessageField("HarshCornering", "", deviceNamespace, typeof(System.Boolean), BOOLEAN);
            listFields.Add(new DeviceFieldProperty(fld, false));
			// The MCC, MNC, LAC and CellID network identifiers are all typed Double with no unit;
			// CellID has an empty description.
			fld = new MessageField("MCC", "Mobile Country Code", deviceNamespace, typeof(System.Double), NONE);
			listFields.Add(new DeviceFieldProperty(fld, true));
			fld = new MessageField("MNC", "Mobile Network Code", deviceNamespace, typeof(System.Double), NONE);
			listFields.Add(new DeviceFieldProperty(fld, true));
			fld = new MessageField("LAC", "Local Area Code", deviceNamespace, typeof(System.Double), NONE);
			listFields.Add(new DeviceFieldProperty(fld, true));
			fld = new MessageField("CellID", "", deviceNamespace, typeof(System.Double), NONE);
			listFields.Add(new DeviceFieldProperty(fld, true));
			// OneWire measurements
			fld = new MessageField("iButton", "", deviceNamespace, typeof(System.String), NONE);
			listFields.Add(new DeviceFieldProperty(fld, true));
			// One Double field in CELCIUS is added per name in OneWireTemperatureVariables, using
			// that name unchanged. An empty collection adds none, and a repeated name adds a
			// second field with the same name.
			foreach(string t in OneWireTemperatureVariables)
            {
				fld = new MessageField(t, "", deviceNamespace, typeof(System.Double), CELCIUS);
				listFields.Add(new DeviceFieldProperty(fld, true));
			}
			// Exactly four sensor-connected flags are added, whatever the number of temperature
			// names added above.
			fld = new MessageField("Sensor1Temperature_Connected", "", deviceNamespace, typeof(System.Boolean), BOOLEAN);
			listFields.Add(new DeviceFieldProperty(fld, true));
			fld = new MessageField("Sensor2Temperature_Connected", "", deviceNamespace, typeof(System.Boolean), BOOLEAN);
			listFields.Add(new DeviceFieldProperty(fld, true));
			fld = new MessageField("Sensor3Temperature_Connected", "", deviceNamespace, typeof(System.Boolean), BOOLEAN);
			listFields.Add(new DeviceFieldProperty(fld, true));
			fld = new MessageField("Sensor4Temperature_Connected", "", deviceNamespace, typeof(System.Boolean), BOOLEAN);
			listFields.Add(new DeviceFieldProperty(fld, true));
		}
	}
}
