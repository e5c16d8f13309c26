using System;
using System.Collections.Generic;
using Privitix.Message;
using WelmeRel.Online.Command;
using WelmeRel.Online.Directory;
using Unit = Privitix.Unit;

namespace WelmeRel.CydaTro
{
    /// <summary>
    /// Base of the CAREU A family (U1, U1 Plus, U1 Lite Plus, U3, Ux, uCAN, uSmart, uEco, ugo):
    /// AT$ commands, binary reports, four one-wire temperature sensors. Not a Loadable.
    /// </summary>
    public abstract class AFamilyDeviceDefinition : IntelliTracDeviceDefinition
    {
        private static readonly string[] m_arrOneWireTemperatureVariables = new string[] {
            "Sensor1Temperature", "Sensor2Temperature", "Sensor3Temperature", "Sensor4Temperature" };

        protected AFamilyDeviceDefinition()
        {
        }

        /// <summary>
        /// Status names the one-wire temperature sensors of a unit are given, in the order their
        /// IDs are first seen (Device.ResolveOneWire).
        /// </summary>
        public IEnumerable<string> OneWireTemperatureVariables
        {
            get { return m_arrOneWireTemperatureVariables; }
        }

        public override IEnumerable<string> SupportedOneWireVariables
        {
            get { return OneWireTemperatureVariables; }
        }

        /// <summary>
        /// The fields of the CAREU U1, which every model of the family reports.
        /// </summary>
        protected override void InstallMessageFields(MessageNamespace deviceNamespace, List<DeviceFieldProperty> listFields)
        {
            listFields.Add(new DeviceFieldProperty(new MessageField("Ignition", "Ignition", deviceNamespace, typeof(bool), Unit.BOOLEAN), true));
            for (int i = 1; i <= 4; i++)
            {
                listFields.Add(new DeviceFieldProperty(new MessageField("Input" + i, "Input" + i, deviceNamespace, typeof(bool), Unit.BOOLEAN), true));
            }
            for (int i = 1; i <= 4; i++)
            {
                listFields.Add(new DeviceFieldProperty(new MessageField("Output" + i, "Output" + i, deviceNamespace, typeof(bool), Unit.BOOLEAN), true));
            }
            listFields.Add(new DeviceFieldProperty(new MessageField("AnalogInput1", "Analog input 1 in volt", deviceNamespace, typeof(double), Unit.VOLT), true));
            listFields.Add(new DeviceFieldProperty(new MessageField("PowerVoltage", "Power voltage", deviceNamespace, typeof(double), Unit.VOLT), true));
            listFields.Add(new DeviceFieldProperty(new MessageField("BatteryVoltage", "Battery voltage", deviceNamespace, typeof(double), Unit.VOLT), true));
            listFields.Add(new DeviceFieldProperty(new MessageField("MessageID", "Message ID field.", deviceNamespace, typeof(double), Unit.NONE), true));
            listFields.Add(new DeviceFieldProperty(new MessageField("OdometerAcc", "Odometer", deviceNamespace, typeof(double), Unit.METER), true));
            listFields.Add(new DeviceFieldProperty(new MessageField("HDOP", "HDOP", deviceNamespace, typeof(double), Unit.NONE), true));
            listFields.Add(new DeviceFieldProperty(new MessageField("SatelliteCount", "Number of satellites", deviceNamespace, typeof(double), Unit.NONE), true));
            listFields.Add(new DeviceFieldProperty(new MessageField("Engine", "Vehicle status engine", deviceNamespace, typeof(bool), Unit.BOOLEAN), true));
            listFields.Add(new DeviceFieldProperty(new MessageField("Motion", "Vehicle status motion", deviceNamespace, typeof(bool), Unit.BOOLEAN), true));
            listFields.Add(new DeviceFieldProperty(new MessageField("RFID", "RFID tag.", deviceNamespace, typeof(string), Unit.NONE), false));
        }

        /// <summary>
        /// Tracking and position requests go over GPRS (AT$PDSR, AT$GETPDS); the GPRS settings by
        /// SMS, since the unit has no GPRS connection before them.
        /// </summary>
        protected override DeviceDefinitionCommandProperty? RegisterCommad(GateCmd gateCommand)
        {
            DeviceDefinitionCommandProperty? property = null;
            switch (gateCommand.Name)
            {
                case "_StartTracking":
                case "_StopTracking":
                case "_PollPosition":
                    property = new DeviceDefinitionCommandProperty(gateCommand.Name, new string[] { "gprs" });
                    break;
                case "_GprsSettings":
                    property = new DeviceDefinitionCommandProperty(gateCommand.Name, new string[] { "sms" });
                    break;
            }
            return property;
        }
    }
}
