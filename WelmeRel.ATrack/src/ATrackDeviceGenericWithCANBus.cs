/*
 * The ATrack generic device definition is extended here with a fixed identity, a display name and
 * a set of engine-bus message fields. When the framework asks for the message fields, the base
 * class installs its own fields first, then thirty-three more are appended to the same list in a
 * set order. Each field is created in the device namespace passed in. UnitConstants is an alias
 * for the unit constants, so each field can name its unit briefly.
 */
using UnitConstants = Privitix.Unit;
using System;
using System.Collections.Generic;

using Privitix.Message;
using Privitix.Reflection;
using Privitix.Serialization;
using WelmeRel.Online.Directory;

namespace WelmeRel.ATrack
{
    /// <summary>
    /// Defines an ATrack generic device with CAN BUS support.
    /// </summary>
    [Serialize]
    [Loadable(Description = "ATrack Generic + CAN Bus", Installable = true)]
    public class ATrackDeviceGenericWithCANBus : ATrackDeviceDefinitionGeneric
    {
        /// <summary>
        /// This fixed identity must stay the same, or saved devices of this type will no longer
        /// match it.
        /// </summary>
        [Serialize]
        public override Guid DefaultGuid
        {
            get
            {
                // A new Guid is parsed from the same literal on each read, so every read gives an
                // equal value and comparisons by value still match.
                return new Guid("{03729055-A9DD-4B18-82B9-1079B8B766D0}");
            }
        }

        /// <summary>
        /// Name is serialized with the definition, but Description below has no such attribute.
        /// Both return the same text, so a change to one should be matched in the other.
        /// </summary>
        [Serialize]
        public override string Name
        {
            get { return "ATrack Generic + CAN Bus"; }
        }

        public override string Description
        {
            get { return "ATrack Generic + CAN Bus"; }
        }

        /// <summary>
        /// The fields added here add to those of the base class and come after them; each one is
        /// added with the flag set to true.
        /// </summary>
        protected override void InstallMessageFields(MessageNamespace deviceNamespace, List<DeviceFieldProperty> retListEntries)
        {
            //Install standard fields.
            base.InstallMessageFields(deviceNamespace, retListEntries);

            // This single local is reused for every field. Each assignment creates a new
            // MessageField object, so the field already handed to a DeviceFieldProperty is not
            // altered when the variable is reassigned.
            MessageField field;

            // Most engine-bus values use no unit, so the numbers are stored as the device sends
            // them; only IntakeAirTemperature and MIL have a unit.
            field = new MessageField("FuelPressure", "", deviceNamespace, typeof(double), UnitConstants.NONE);
            // The list keeps the order of the Add calls, so the engine fields come after the base
            // fields and in the order written here.
            retListEntries.Add(new DeviceFieldProperty(field, true));

            // Engine_RPM and Speed use no unit, so their values are stored in whatever scale the
            // device sends, with no conversion.
            field = new MessageField("Engine_RPM", "", deviceNamespace, typeof(double), UnitConstants.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("Speed", "", deviceNamespace, typeof(double), UnitConstants.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("CalculatedEngineLoad", "", deviceNamespace, typeof(double), UnitConstants.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("EngineCoolantTemperature", "", deviceNamespace, typeof(double), UnitConstants.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            // IntakeAirTemperature is the only field here with a temperature unit.
            // EngineCoolantTemperature above and EngineIntakeManifold1Temperature below use NONE.
            field = new MessageField("IntakeAirTemperature", "", deviceNamespace, typeof(double), UnitConstants.CELCIUS);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("ThrottlePosition", "", deviceNamespace, typeof(double), UnitConstants.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            // MIL is the only bool field in the list and the only one using the BOOLEAN unit.
            // Every field except it and VehicleID is a double.
            field = new MessageField("MIL", "", deviceNamespace, typeof(bool), UnitConstants.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("FuelLevel", "", deviceNamespace, typeof(double), UnitConstants.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            // The text "grams per second" is given here, but the unit is still NONE, so no unit
            // conversion is made.
            field = new MessageField("MassAirFlowRate", "grams per second", deviceNamespace, typeof(double), UnitConstants.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("FuelConsumption", "", deviceNamespace, typeof(double), UnitConstants.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            // The four axle weights are added in order, 1 to 4. A fifth would need its own entry,
            // because nothing here loops over a count.
            field = new MessageField("AxleWeight1", "", deviceNamespace, typeof(double), UnitConstants.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("AxleWeight2", "", deviceNamespace, typeof(double), UnitConstants.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("AxleWeight3", "", deviceNamespace, typeof(double), UnitConstants.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("AxleWeight4", "", deviceNamespace, typeof(double), UnitConstants.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("EngineTurbochargerBoostPressure", "", deviceNamespace, typeof(double), UnitConstants.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("EngineIntakeManifold1Temperature", "", deviceNamespace, typeof(double), UnitConstants.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("AcceleratorPedal", "", deviceNamespace, typeof(double), UnitConstants.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("BrakePedalPosition", "", deviceNamespace, typeof(double), UnitConstants.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("ParkingAndTrailerAirPressure", "", deviceNamespace, typeof(double), UnitConstants.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            // The two service brake circuits are separate fields with no unit, so their values are
            // never combined or converted here.
            field = new MessageField("ServiceBrakeAirPressureCircuit1", "", deviceNamespace, typeof(double), UnitConstants.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("ServiceBrakeAirPressureCircuit2", "", deviceNamespace, typeof(double), UnitConstants.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            // VehicleID is the only text field in this list.
            field = new MessageField("VehicleID", "", deviceNamespace, typeof(string), UnitConstants.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("ServiceDistance", "", deviceNamespace, typeof(double), UnitConstants.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            // EngineHours and the time counters that follow are doubles with no unit. Whatever
            // scale the device reports, such as hours or seconds, is stored as it arrives.
            field = new MessageField("EngineHours", "", deviceNamespace, typeof(double), UnitConstants.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            // EngineStartedMode is named as a mode but is declared a double like its neighbours,
            // so any value the device sends is kept as a number.
            field = new MessageField("EngineStartedMode", "", deviceNamespace, typeof(double), UnitConstants.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("TimeABSActive", "", deviceNamespace, typeof(double), UnitConstants.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            // Odometer and ServiceDistance also use NONE, so distances are stored in the device's
            // scale rather than converted to a distance unit.
            field = new MessageField("Odometer", "", deviceNamespace, typeof(double), UnitConstants.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("TotalFuelUsed", "", deviceNamespace, typeof(double), UnitConstants.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("BrakeSwitchApplyTime", "", deviceNamespace, typeof(double), UnitConstants.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("ClutchSwitchApplyTime", "", deviceNamespace, typeof(double), UnitConstants.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("TimeCruiseActive", "", deviceNamespace, typeof(double), UnitConstants.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("TimePTOActive", "", deviceNamespace, typeof(double), UnitConstants.NONE);
            // TimePTOActive is the last entry, so any field added after it lands at the end of the
            // list.
            retListEntries.Add(new DeviceFieldProperty(field, true));
        }
    }
}
