/*
 * Describes one device model to the platform: a fixed identity (GUID, display name, description)
 * and the list of message fields its messages may carry. The protected InstallMessageFields
 * override builds each field against the namespace it is given, with a value type and a unit, and
 * appends it to the caller's list wrapped in a DeviceFieldProperty. The override does not call the
 * base implementation. The fields registered for this model are therefore the ones built here,
 * then one temperature field per name from the inherited OneWireTemperatureVariables, then four
 * connection flags.
 */
using System;
using System.Collections.Generic;
using Privitix;
using Privitix.Message;
using Privitix.Reflection;
using Privitix.Serialization;
using WelmeRel.Online.Directory;

namespace WelmeRel.CydaTro
{
    /// <summary>
    /// So-called "U1 Lite Plus" is recognized by the name prefix "AU1".
    /// </summary>
    [Serialize]
    [Loadable(Description = "CydaTro CAREU U1 Lite Plus", Installable = true)]
    public class U1LitePlusDeviceDefinition : AFamilyDeviceDefinition
    {
        #region IDeviceDefinitionStaticInfo Members
        /// <summary>
        /// A new Guid is parsed from the same constant string on each read, so every call returns
        /// an equal value and the getter keeps no state.
        /// </summary>
        [Serialize]
        public override Guid DefaultGuid
        {
            get { return new Guid("{4967E4D0-71BF-4F4C-B91E-9D0C9163FEF6}"); }
        }

        [Serialize]
        public override string Name
        {
            // Name and Description return the same text; only Name carries the Serialize
            // attribute.
            get { return "CAREU U1 Lite Plus"; }
        }

        public override string Description
        {
            get { return "CAREU U1 Lite Plus"; }
        }
        #endregion

        /// <summary>
        /// Appends to listFields rather than replacing it, so anything the caller already put in
        /// the list stays ahead of these entries. One local fld is reused for every field, so each
        /// assignment must stay paired with its Add, or the earlier field never reaches the list.
        /// </summary>
        protected override void InstallMessageFields(MessageNamespace deviceNamespace, List<DeviceFieldProperty> listFields)
        {
            MessageField fld = new MessageField("Ignition", "Ignition", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(fld, true));

            //Digitial I/O            
            fld = new MessageField("Input1", "Input1", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
            // Inputs and outputs are all Boolean with Unit.BOOLEAN, and each passes true as the
            // second DeviceFieldProperty argument, as most fields here do.
            listFields.Add(new DeviceFieldProperty(fld, true));

            fld = new MessageField("Input2", "Input2", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(fld, true));

            fld = new MessageField("Input3", "Input3", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(fld, true));

            fld = new MessageField("Output1", "Output1", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(fld, true));

            fld = new MessageField("Output2", "Output2", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(fld, true));

            //Analog Input fields.
            fld = new MessageField("AnalogInput1", "Analog input 1 in volt", deviceNamespace, typeof(double), Unit.VOLT);
            // Besides this analog input, only the two ExtraData voltage fields below are
            // registered in volts.
            listFields.Add(new DeviceFieldProperty(fld, true));

            //"MessageID" field, for differentiate data messages from diagnostic messages.
            fld = new MessageField("MessageID", "Message ID field.", deviceNamespace, typeof(double), Unit.NONE);
            // MessageID is typed double with no unit, so consumers receive the identifier as a
            // number, not as text.
            listFields.Add(new DeviceFieldProperty(fld, true));
            // OdometerAcc is registered in meters under the display text Odometer.
            fld = new MessageField("OdometerAcc", "Odometer", deviceNamespace, typeof(double), Unit.METER);
            listFields.Add(new DeviceFieldProperty(fld, true));

            //HDOP
            fld = new MessageField("HDOP", "HDOP", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(fld, true));

            //satellites
            fld = new MessageField("SatelliteCount", "Number of satellites", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(fld, true));

            //Engine on/off status
            fld = new MessageField("Engine", "Vehicle status engine", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(fld, true));

            //Motion on/off status
            fld = new MessageField("Motion", "Vehicle status motion", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(fld, true));

            //GSM related Extra Data
            fld = new MessageField("ExtraData_GsmSignalLevel", "", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(fld, true));

            //External voltage input            
            fld = new MessageField("ExtraData_PowerVoltage", "", deviceNamespace, typeof(double), Unit.VOLT);
            listFields.Add(new DeviceFieldProperty(fld, true));

            //Internal battery voltage
            fld = new MessageField("ExtraData_BatteryVoltage", "", deviceNamespace, typeof(double), Unit.VOLT);
            listFields.Add(new DeviceFieldProperty(fld, true));

            //Harsh behavior
            fld = new MessageField("HarshAcceleration", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            // The three harsh-driving flags are the first entries here to pass false as the second
            // DeviceFieldProperty argument; Text and Barcode below are the only others.
            listFields.Add(new DeviceFieldProperty(fld, false));

            fld = new MessageField("HarshBraking", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(fld, false));

            fld = new MessageField("HarshCornering", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listFields.Add(new DeviceFieldProperty(fld, false));

            //MCC MNC LAC CellID
            fld = new MessageField("MCC", "Mobile Country Code", deviceNamespace, typeof(double), Unit.NONE);
            // The cell identity values are doubles without a unit, so they are held as numbers,
            // not as text codes.
            listFields.Add(new DeviceFieldProperty(fld, true));

            fld = new MessageField("MNC", "Mobile Network Code", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(fld, true));

            fld = new MessageField("LAC", "Local Area Code", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(fld, true));

            fld = new MessageField("CellID", "", deviceNamespace, typeof(double), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(fld, true));

            //text barcode and iButton
            fld = new MessageField("Text", "", deviceNamespace, typeof(string), Unit.NONE);
            // Text and Barcode pass false as the second argument while iButton passes true, though
            // all three are unitless strings.
            listFields.Add(new DeviceFieldProperty(fld, false));
            fld = new MessageField("Barcode", "", deviceNamespace, typeof(string), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(fld, false));
            fld = new MessageField("iButton", "", deviceNamespace, typeof(string), Unit.NONE);
            listFields.Add(new DeviceFieldProperty(fld, true));


            // Adds one Celsius field per name in the inherited OneWireTemperatureVariables; if
            // that sequence yields no names, no temperature fields are added.
            foreach (string varName in this.OneWireTemperatureVariables)
            {
                listFields.Add(new DeviceFieldProperty(new MessageField(varName, "", deviceNamespace, typeof(double), Unit.CELCIUS), true));
            }

            // The four connection flags are added whatever the number of temperature names above,
            // so with two names the list still gets flags for sensors 1 through 4.
            listFields.Add(new DeviceFieldProperty(new MessageField("Sensor1Temperature_Connected", "", deviceNamespace, typeof(bool), Unit.BOOLEAN), true));
            listFields.Add(new DeviceFieldProperty(new MessageField("Sensor2Temperature_Connected", "", deviceNamespace, typeof(bool), Unit.BOOLEAN), true));
            listFields.Add(new DeviceFieldProperty(new MessageField("Sensor3Temperature_Connected", "", deviceNamespace, typeof(bool), Unit.BOOLEAN), true));
            listFields.Add(new DeviceFieldProperty(new MessageField("Sensor4Temperature_Connected", "", deviceNamespace, typeof(bool), Unit.BOOLEAN), true));
        }
    }
}
