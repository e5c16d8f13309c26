/*
 * Describes one tracker model to the platform through overrides of TelDeviceDefinition members: a
 * fixed identity (GUID, name, description), the message fields the model's data can carry, and
 * which of those fields feed the odometer. InstallMessageFields builds each field as a
 * MessageField in the namespace it is given, wraps it in a DeviceFieldProperty and appends it to
 * the caller's list. The odometer properties then refer back to two of those fields purely by
 * their name strings: VirtualOdometer as the delta signal and CAN200_VehicleDistance as the
 * accumulated signal. The class holds no state of its own, and every getter builds its value
 * afresh on each call.
 */
using System;
using System.Collections.Generic;

using Privitix.Message;
using Privitix.Serialization;
using Privitix.Reflection;

using WelmeRel.Online.Directory;
using Unit = Privitix.Unit;

using WelmeRel.Jalterex;

namespace WelmeRel.NmeaPipe
{
    /// <summary>
    /// Device definition for the Jalterex FM1100 tracker. It lists the signals the device reports
    /// and names the signals used to build the odometer. The field names listed here must match the
    /// names the odometer properties below refer to.
    /// </summary>
    [Serialize]
    [Loadable(Description="Jalterex FM1100", Installable=true)]

    public class FM1100DeviceDefinition : TelDeviceDefinition
    {
        /// <summary>
        /// Each call parses the same literal into a new Guid with identical contents. The FM1120
        /// definition uses a different literal, so the two models never share an identity value.
        /// </summary>
        [Serialize]
        public override Guid DefaultGuid
        {
            get
            {
                // FM1100_DEVICE_DEFINITION_GUID
				return new Guid("{F56E9A52-81F9-4fb6-BC89-E23C420D1775}");
            }
		}

        /// <summary>
        /// Returns a constant string. Description below returns the same text but carries no
        /// [Serialize] attribute, so only this one of the pair is marked for serialization.
        /// </summary>
        [Serialize]
        public override string Name     
        {
            get
            {
                return "Jalterex FM1100";
            }
        }
		
        public override string Description
        {
            get
            {
                return "Jalterex FM1100";
            }
        }

        /// <summary>
        /// Appends entries to the caller's list in the order of the statements below and never
        /// clears it, so entries already in the list stay ahead of these. Nothing here checks for
        /// repeated names, and every field is created in the same deviceNamespace. A name used
        /// twice would therefore give two entries with that name in one namespace. Calling the
        /// method twice on the same list would likewise add every field twice.
        /// </summary>
        protected override void InstallMessageFields(MessageNamespace deviceNamespace, List<DeviceFieldProperty> listFields)
		{
			// A single local is reused for every field. Each DeviceFieldProperty is built from the
			// current MessageField before the local is reassigned, so every list entry gets its
			// own field object.
			MessageField field;
			
			field = new MessageField("DigitalInput1", "Digital input status 1", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
			listFields.Add(new DeviceFieldProperty(field));
			
			field = new MessageField("DigitalInput2", "Digital input status 2", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
			listFields.Add(new DeviceFieldProperty(field));
			
			field = new MessageField("DigitalInput3", "Digital input status 3", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
			listFields.Add(new DeviceFieldProperty(field));
			
			field = new MessageField("DigitalOutput1", "Digital output status 1", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
			listFields.Add(new DeviceFieldProperty(field));
			
			field = new MessageField("DigitalOutput2", "Digital output status 2", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
			listFields.Add(new DeviceFieldProperty(field));
			
			// Every numeric field in this method is declared as Double, even counts and codes such
			// as SatelliteCount, CellID and MCC. All remaining fields are Boolean or String.
			field = new MessageField("AnalogInput1", "Analog input 1", deviceNamespace, typeof(Double), Unit.VOLT);
			listFields.Add(new DeviceFieldProperty(field));
			
			// This is the only field passed with false as a second DeviceFieldProperty argument;
			// every other field uses the one-argument form. Its name is the exact string that
			// OdometerDeltaSignals returns, so renaming it here would break that link.
			field = new MessageField("VirtualOdometer", "Virtual odometer", deviceNamespace, typeof(Double), Unit.METER);
			listFields.Add(new DeviceFieldProperty(field, false));
			
			field = new MessageField("Speedometer", "Speedometer", deviceNamespace, typeof(Double), Unit.METER_PER_SECOND);
			listFields.Add(new DeviceFieldProperty(field));
			
			field = new MessageField("TemperatureSensor", "Temperature sensor1 (72)", deviceNamespace, typeof(Double), Unit.DEGREE);
			listFields.Add(new DeviceFieldProperty(field));
			
			field = new MessageField("TemperatureSensor_Valid", "", deviceNamespace, typeof(Boolean), Unit.NONE);
			listFields.Add(new DeviceFieldProperty(field));
			
			field = new MessageField("IButton", "IButton in hex format", deviceNamespace, typeof(String), Unit.NONE);
			listFields.Add(new DeviceFieldProperty(field));
			
			// Shares its description text with IButton above, so the two entries can be told apart
			// only by their names.
			field = new MessageField("IButton_Reverse", "IButton in hex format", deviceNamespace, typeof(String), Unit.NONE);
			listFields.Add(new DeviceFieldProperty(field));
			
			field = new MessageField("IButton_Connected", "", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
			listFields.Add(new DeviceFieldProperty(field));
			
			field = new MessageField("PowerSupplyVoltage", "Power supply voltage", deviceNamespace, typeof(Double), Unit.VOLT);
			listFields.Add(new DeviceFieldProperty(field));
			
			field = new MessageField("Movement", "Movement", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
			listFields.Add(new DeviceFieldProperty(field));
			
			field = new MessageField("PDOP", "PDOP", deviceNamespace, typeof(Double), Unit.NONE);
			listFields.Add(new DeviceFieldProperty(field));
			
			field = new MessageField("HDOP", "HDOP", deviceNamespace, typeof(Double), Unit.NONE);
			listFields.Add(new DeviceFieldProperty(field));
			
			field = new MessageField("SatelliteCount", "Number of satellites used in fix", deviceNamespace, typeof(Double), Unit.NONE);
			listFields.Add(new DeviceFieldProperty(field));

			field = new MessageField("GsmSignalStrength", "GSM signal strength from 0 to 5", deviceNamespace, typeof(Double), Unit.NONE);
			listFields.Add(new DeviceFieldProperty(field));
			
			field = new MessageField("CellID", "", deviceNamespace, typeof(Double), Unit.NONE);
			listFields.Add(new DeviceFieldProperty(field));

			field = new MessageField("LAC", "", deviceNamespace, typeof(Double), Unit.NONE);
			listFields.Add(new DeviceFieldProperty(field));
			
			field = new MessageField("MCC", "Mobile Country Code", deviceNamespace, typeof(Double), Unit.NONE);
			listFields.Add(new DeviceFieldProperty(field));
			
			field = new MessageField("MNC", "Mobile Network Code", deviceNamespace, typeof(Double), Unit.NONE);
			listFields.Add(new DeviceFieldProperty(field));
			
			field = new MessageField("OperatorCode", "Current Operator Code", deviceNamespace, typeof(Double), Unit.NONE);
			listFields.Add(new DeviceFieldProperty(field));
			
			field = new MessageField("Trip", "", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
			listFields.Add(new DeviceFieldProperty(field));
			
			field = new MessageField("Immobilizer", "", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
			listFields.Add(new DeviceFieldProperty(field));
			
			field = new MessageField("AuthorizedDriving", "", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
			listFields.Add(new DeviceFieldProperty(field));
			
			field = new MessageField("CrashDetection", "", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
			listFields.Add(new DeviceFieldProperty(field));
			
			field = new MessageField("UnplugDetection", "", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
			listFields.Add(new DeviceFieldProperty(field));
			
			field = new MessageField("AutoGeofenceExit", "", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
			listFields.Add(new DeviceFieldProperty(field));			
			
			field = new MessageField("AutoGeofenceEnter", "", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
			listFields.Add(new DeviceFieldProperty(field));
			
			field = new MessageField("HarshAcceleration", "", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
			listFields.Add(new DeviceFieldProperty(field));
			
			field = new MessageField("HarshBraking", "", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
			listFields.Add(new DeviceFieldProperty(field));
			
			field = new MessageField("HarshCornering", "", deviceNamespace, typeof(Boolean), Unit.BOOLEAN);
			listFields.Add(new DeviceFieldProperty(field));			
			
			field = new MessageField("HarshAccelerationValue", "", deviceNamespace, typeof(Double), Unit.NONE);
			listFields.Add(new DeviceFieldProperty(field));
			
			field = new MessageField("HarshBrakingValue", "", deviceNamespace, typeof(Double), Unit.NONE);
			listFields.Add(new DeviceFieldProperty(field));
			
			field = new MessageField("HarshCorneringValue", "", deviceNamespace, typeof(Double), Unit.NONE);
			listFields.Add(new DeviceFieldProperty(field));			
			
			field = new MessageField("Priority", "Data priority", deviceNamespace, typeof(Double), Unit.NONE);
			listFields.Add(new DeviceFieldProperty(field));
			
			// Declared in meters. Its name is the string that OdometerAccSignals returns, so the
			// name and unit here define what that property points at.
			field = new MessageField("CAN200_VehicleDistance", "", deviceNamespace, typeof(Double), Unit.METER);
			listFields.Add(new DeviceFieldProperty(field));
			
			field = new MessageField("CAN200_TotalFuelUsed", "", deviceNamespace, typeof(Double), Unit.LITER);
			listFields.Add(new DeviceFieldProperty(field));
			
			field = new MessageField("CAN200_FuelLevelPerCent", "", deviceNamespace, typeof(Double), Unit.NONE);
			listFields.Add(new DeviceFieldProperty(field));
			
			field = new MessageField("CAN200_FuelLevel", "", deviceNamespace, typeof(Double), Unit.LITER);
			listFields.Add(new DeviceFieldProperty(field));
			
			field = new MessageField("CAN200_EngineRPM", "", deviceNamespace, typeof(Double), Unit.NONE);
			listFields.Add(new DeviceFieldProperty(field));
			
			field = new MessageField("CAN200_VehicleSpeed", "", deviceNamespace, typeof(Double), Unit.METER_PER_SECOND);
			listFields.Add(new DeviceFieldProperty(field));
			
			field = new MessageField("CAN200_AccPedalPosition", "", deviceNamespace, typeof(Double), Unit.NONE);
			listFields.Add(new DeviceFieldProperty(field));
			
			// The CAN300_ fields and A53_FuelLevel are declared only in this definition; the
			// FM1120 definition lists neither group.
			field = new MessageField("CAN300_VehicleSpeed", "", deviceNamespace, typeof(Double), Unit.METER_PER_SECOND);
			listFields.Add(new DeviceFieldProperty(field));
			
			field = new MessageField("CAN300_AccPedalPosition", "", deviceNamespace, typeof(Double), Unit.NONE);
			listFields.Add(new DeviceFieldProperty(field));
			
			field = new MessageField("CAN300_ProgramNumber", "", deviceNamespace, typeof(Double), Unit.NONE);
			listFields.Add(new DeviceFieldProperty(field));
			
			field = new MessageField("CAN300_ModuleID", "", deviceNamespace, typeof(Double), Unit.NONE);
			listFields.Add(new DeviceFieldProperty(field));
			
			field = new MessageField("CAN300_EngineWorkTime", "", deviceNamespace, typeof(Double), Unit.NONE);
			listFields.Add(new DeviceFieldProperty(field));
			
			field = new MessageField("CAN300_TotalMileage", "", deviceNamespace, typeof(Double), Unit.NONE);
			listFields.Add(new DeviceFieldProperty(field));
			
			field = new MessageField("CAN300_FuelConsumed", "", deviceNamespace, typeof(Double), Unit.LITER);
			listFields.Add(new DeviceFieldProperty(field));
			
			field = new MessageField("CAN300_FuelRate", "", deviceNamespace, typeof(Double), Unit.LITER);
			listFields.Add(new DeviceFieldProperty(field));
			
			field = new MessageField("A53_FuelLevel", "", deviceNamespace, typeof(Double), Unit.LITER);
			listFields.Add(new DeviceFieldProperty(field));
		}

        /// <summary>
        /// Returns true unconditionally; nothing in this class checks whether the named signals
        /// actually arrive.
        /// </summary>
        [Serialize]
        public override bool SupportsOdometer
        {
            get
            {
                return true;
            }
        }
        
        /// <summary>
        /// Builds a new one-element array on each call. A caller that modifies the returned array
        /// therefore cannot change what later calls return.
        /// </summary>
        [Serialize]
        public override string[] OdometerDeltaSignals
        {
            get 
            {
                return new string[] { "VirtualOdometer" };
            }
        }
        
        /// <summary>
        /// Names a single signal, declared above as a Double in meters. The FM1120 definition does
        /// not override this property, so it keeps the base class value instead.
        /// </summary>
        [Serialize]
        public override string[] OdometerAccSignals
        {
            get
            {
                return new string[] { "CAN200_VehicleDistance" };
            }
        }	

    }
}
