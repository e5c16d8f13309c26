/*
 * Describes the ATrack AY5 device type to the host framework through a fixed GUID, a name and
 * description, and the list of device-specific message fields installed in the device namespace.
 * Command registration is inherited from the camera and crash base classes, so this type handles
 * _TakePicture and _GetCrashData before deferring to the ATrack base. InstallMessageFields only
 * appends to the caller's list and neither clears it nor checks for duplicates, so calling it
 * twice on one list adds every field twice.
 */
namespace WelmeRel.ATrack
{
	using System;
	using System.Collections.Generic;

	using Privitix.Reflection;
	using Privitix.Serialization;

	using WelmeRel.Online.Command;
	using WelmeRel.Online.Directory;

	using Message = Privitix.Message;
	using Unit = Privitix.Unit;

	/// <summary>
	/// Concrete end of the chain AY5, then WithCamera, then WithCrash, then ATrackDeviceDefinition;
	/// it adds only identity and message fields.
	/// </summary>
	[Serialize]
	[Loadable(Description = "ATrack AY5", Installable = true)]
	public class ATrackDeviceDefinitionAY5 : ATrackDeviceDefinitionWithCamera
	{
		/// <summary>
		/// A new Guid is parsed from the same literal on every read, so all instances and reads
		/// report an equal value, and the literal must stay unchanged for that to hold.
		/// </summary>
		[Serialize]
		public override Guid DefaultGuid
		{
			get
			{
				return new Guid("{6FCFB043-AE84-40d2-8601-2461516DC51C}");
			}
		}

		/// <summary>
		/// Name is marked for serialization while Description is not, although both return the same
		/// text.
		/// </summary>
		[Serialize]
		public override string Name
		{
			get
			{
				return "ATrack AY5";
			}
		}

		public override string Description
		{
			get
			{
				return "ATrack AY5";
			}
		}

		/// <summary>
		/// Each entry is a MessageField in deviceNamespace with an empty second argument, a CLR
		/// value type and a unit, wrapped in a DeviceFieldProperty together with a flag, and the
		/// entries land in the list in the order of these Add calls.
		/// </summary>
		protected override void InstallMessageFields(Message.MessageNamespace deviceNamespace, List<WelmeRel.Online.Directory.DeviceFieldProperty> retListEntries)
		{
			// Numeric readings are all typed double, including counts such as ReportID,
			// SatelliteCount and PulseCount, which carry Unit.NONE because they have no physical
			// unit.
			Message.MessageField field = new Message.MessageField("ReportID", "", deviceNamespace, typeof(double), Unit.NONE);
			retListEntries.Add(new WelmeRel.Online.Directory.DeviceFieldProperty(field, true));
			field = new Message.MessageField("OdometerAcc", "", deviceNamespace, typeof(double), Unit.METER);
			retListEntries.Add(new DeviceFieldProperty(field, true));
			field = new Message.MessageField("HDOP", "", deviceNamespace, typeof(double), Unit.NONE);
			retListEntries.Add(new DeviceFieldProperty(field, true));
			// Ignition, the inputs and the outputs are typed bool and use Unit.BOOLEAN.
			field = new Message.MessageField("Ignition", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			retListEntries.Add(new DeviceFieldProperty(field, true));
			field = new Message.MessageField("Input0", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			retListEntries.Add(new DeviceFieldProperty(field, true));
			field = new Message.MessageField("Input1", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			retListEntries.Add(new DeviceFieldProperty(field, true));
			field = new Message.MessageField("Input2", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			retListEntries.Add(new DeviceFieldProperty(field, true));
			field = new Message.MessageField("Input3", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			retListEntries.Add(new DeviceFieldProperty(field, true));
			field = new Message.MessageField("Output1", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			retListEntries.Add(new DeviceFieldProperty(field, true));
			field = new Message.MessageField("Output2", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			retListEntries.Add(new DeviceFieldProperty(field, true));
			field = new Message.MessageField("Output4", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			retListEntries.Add(new DeviceFieldProperty(field, true));
			// The analog input, main power and backup battery voltages share Unit.VOLT and are
			// stored as double.
			field = new Message.MessageField("AnalogInput1", "", deviceNamespace, typeof(double), Unit.VOLT);
			retListEntries.Add(new DeviceFieldProperty(field, true));
			field = new Message.MessageField("SatelliteCount", "", deviceNamespace, typeof(double), Unit.NONE);
			retListEntries.Add(new DeviceFieldProperty(field, true));
			field = new Message.MessageField("MainPower", "", deviceNamespace, typeof(double), Unit.VOLT);
			retListEntries.Add(new DeviceFieldProperty(field, true));
			field = new Message.MessageField("MainPowerLost", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			retListEntries.Add(new DeviceFieldProperty(field, true));
			field = new Message.MessageField("BackupBattery", "", deviceNamespace, typeof(double), Unit.VOLT);
			retListEntries.Add(new DeviceFieldProperty(field, true));
			field = new Message.MessageField("PulseCount", "", deviceNamespace, typeof(double), Unit.NONE);
			retListEntries.Add(new DeviceFieldProperty(field, true));
			// MaxSpeed is declared in meters per second, so any value written to it is expected in
			// that unit rather than km/h.
			field = new Message.MessageField("MaxSpeed", "", deviceNamespace, typeof(double), Unit.METER_PER_SECOND);
			retListEntries.Add(new DeviceFieldProperty(field, true));
			field = new Message.MessageField("GpsAntennaDisconnected", "", deviceNamespace, typeof(bool), Unit.NONE);
			retListEntries.Add(new DeviceFieldProperty(field, true));
			field = new Message.MessageField("EngineRPM", "", deviceNamespace, typeof(double), Unit.NONE);
			retListEntries.Add(new DeviceFieldProperty(field, true));

			// Reports
			field = new Message.MessageField("Report101", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			// The report flags are the only entries created with false as the second
			// DeviceFieldProperty argument, and every other field in this method passes true.
			retListEntries.Add(new WelmeRel.Online.Directory.DeviceFieldProperty(field, false));
			field = new Message.MessageField("Report102", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			retListEntries.Add(new WelmeRel.Online.Directory.DeviceFieldProperty(field, false));
			field = new Message.MessageField("Report103", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			retListEntries.Add(new WelmeRel.Online.Directory.DeviceFieldProperty(field, false));
			field = new Message.MessageField("Report104", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			retListEntries.Add(new WelmeRel.Online.Directory.DeviceFieldProperty(field, false));
			field = new Message.MessageField("Report105", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			retListEntries.Add(new WelmeRel.Online.Directory.DeviceFieldProperty(field, false));
			field = new Message.MessageField("Report121", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			retListEntries.Add(new WelmeRel.Online.Directory.DeviceFieldProperty(field, false));
			field = new Message.MessageField("Report122", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			retListEntries.Add(new WelmeRel.Online.Directory.DeviceFieldProperty(field, false));
			field = new Message.MessageField("Report123", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			retListEntries.Add(new WelmeRel.Online.Directory.DeviceFieldProperty(field, false));
			field = new Message.MessageField("Report124", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			retListEntries.Add(new WelmeRel.Online.Directory.DeviceFieldProperty(field, false));
			field = new Message.MessageField("Report125", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			retListEntries.Add(new WelmeRel.Online.Directory.DeviceFieldProperty(field, false));
			field = new Message.MessageField("Report141", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			retListEntries.Add(new WelmeRel.Online.Directory.DeviceFieldProperty(field, false));
			field = new Message.MessageField("Report142", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			retListEntries.Add(new WelmeRel.Online.Directory.DeviceFieldProperty(field, false));
			field = new Message.MessageField("Report143", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			retListEntries.Add(new WelmeRel.Online.Directory.DeviceFieldProperty(field, false));
			field = new Message.MessageField("Report144", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			retListEntries.Add(new WelmeRel.Online.Directory.DeviceFieldProperty(field, false));
			field = new Message.MessageField("Report145", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			retListEntries.Add(new WelmeRel.Online.Directory.DeviceFieldProperty(field, false));
			// Motion and Impact sit after the report flags but go back to passing true.
			field = new Message.MessageField("Motion", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			retListEntries.Add(new DeviceFieldProperty(field, true));
			field = new Message.MessageField("Impact", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			retListEntries.Add(new DeviceFieldProperty(field, true));

			// The string fields, DriverID and the two text messages, use Unit.NONE.
			field = new Message.MessageField("DriverID", "", deviceNamespace, typeof(string), Unit.NONE);
			retListEntries.Add(new WelmeRel.Online.Directory.DeviceFieldProperty(field, true));
			// Same pattern as above, except that the MessageField is built inline instead of going
			// through the field variable.
			retListEntries.Add(new WelmeRel.Online.Directory.DeviceFieldProperty(new Message.MessageField("TextMessage", "", deviceNamespace, typeof(string), Unit.NONE), true));
			retListEntries.Add(new WelmeRel.Online.Directory.DeviceFieldProperty(new Message.MessageField("TextMessage2", "", deviceNamespace, typeof(string), Unit.NONE), true));
		}
	}
}
