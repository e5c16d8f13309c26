/*
 * Declares the catalogue entry for a tracker model with power, digital and analog inputs, seven
 * outputs and several status alarms. InstallMessageFields builds the whole field list itself and
 * appends 28 entries in the order written, without calling the base method. The class overrides no
 * command, odometer or odometer-signal member, so for those it keeps whatever the base class
 * provides. Apart from the field list, it supplies only a fixed identifier, a name and an
 * identical description.
 */
using System;
using System.Collections.Generic;

using Privitix;
using Privitix.Message;
using Privitix.Serialization;
using Privitix.Reflection;

using WelmeRel.Online.Directory;
using WelmeRel.Online;

namespace WelmeRel.SelvoVel
{
	/// <summary>
	/// Device definition for the EvleTec R10. Like AT433, it lists all its own fields without
	/// calling the base method, and it registers no commands.
	/// </summary>
	[SerializeAttribute()]
	[Loadable(Description = "EvleTec R10", Installable = true)]
	public class R10DeviceDefinition : SelvoVelDeviceDefinition
	{
		[SerializeAttribute()]
		public override Guid DefaultGuid
		{
			// Parses the same literal on each read, so repeated calls return equal Guid values.
			get { return new Guid("{93A49B70-7141-4419-A7B8-8C33D8DBC308}"); }
		}

		[SerializeAttribute()]
		public override string Name
		{
			get { return "EvleTec R10"; }
		}

		public override string Description
		{
			get { return "EvleTec R10"; }
		}

		/// <summary>
		/// Every entry is wrapped with true except three: Collision, IButton and GpsDistance.
		/// Because the base method is not called, only the entries written here are added by this
		/// method.
		/// </summary>
		protected override void InstallMessageFields(
			MessageNamespace deviceNamespace, 
			List<DeviceFieldProperty> listEntries)
		{
			MessageField field;

			// The two supply readings are doubles in Unit.VOLT, while PowerOK is a separate
			// boolean rather than a value derived from them.
			field = new MessageField("PowerSupply", "", deviceNamespace, typeof(double), Unit.VOLT);
			listEntries.Add(new DeviceFieldProperty(field, true));

			field = new MessageField("BackupBattery", "", deviceNamespace, typeof(double), Unit.VOLT);
			listEntries.Add(new DeviceFieldProperty(field, true));

			field = new MessageField("PowerOK", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			listEntries.Add(new DeviceFieldProperty(field, true));

			// Seven boolean inputs follow, DIG1 to DIG3 and IN1 to IN4, each with typeof(bool),
			// Unit.BOOLEAN and true.
			field = new MessageField("DIG1", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			listEntries.Add(new DeviceFieldProperty(field, true));

			field = new MessageField("DIG2", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			listEntries.Add(new DeviceFieldProperty(field, true));

			field = new MessageField("DIG3", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			listEntries.Add(new DeviceFieldProperty(field, true));

			field = new MessageField("IN1", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			listEntries.Add(new DeviceFieldProperty(field, true));

			field = new MessageField("IN2", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			listEntries.Add(new DeviceFieldProperty(field, true));

			field = new MessageField("IN3", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			listEntries.Add(new DeviceFieldProperty(field, true));

			field = new MessageField("IN4", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			listEntries.Add(new DeviceFieldProperty(field, true));

			// AD1 and AD2 are the only inputs stored as doubles, both measured in Unit.VOLT.
			field = new MessageField("AD1", "", deviceNamespace, typeof(double), Unit.VOLT);
			listEntries.Add(new DeviceFieldProperty(field, true));

			field = new MessageField("AD2", "", deviceNamespace, typeof(double), Unit.VOLT);
			listEntries.Add(new DeviceFieldProperty(field, true));

			field = new MessageField("HDOP", "", deviceNamespace, typeof(double), Unit.NONE);
			listEntries.Add(new DeviceFieldProperty(field, true));

			field = new MessageField("Collision", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			listEntries.Add(new DeviceFieldProperty(field, false));

			// IButton is the only string-typed field in this list.
			field = new MessageField("IButton", "", deviceNamespace, typeof(string), Unit.NONE);
			listEntries.Add(new DeviceFieldProperty(field, false));

            field = new MessageField("SleepMode", "Sleep mode", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listEntries.Add(new DeviceFieldProperty(field, true));

            // Online
            field = new MessageField("Online", "Tracker online", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listEntries.Add(new DeviceFieldProperty(field, true));

			// Input voltage alarm
			field = new MessageField("InputVoltageAlarm", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			listEntries.Add(new DeviceFieldProperty(field, true));

			// Speed limit
			field = new MessageField("SpeedLimit", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			listEntries.Add(new DeviceFieldProperty(field, true));

			field = new MessageField("GpsFailure", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			listEntries.Add(new DeviceFieldProperty(field, true));

			// Seven boolean outputs follow, OUT1 to OUT7, added in numeric order and each wrapped
			// with true.
			field = new MessageField("OUT1", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			listEntries.Add(new DeviceFieldProperty(field, true));

			field = new MessageField("OUT2", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			listEntries.Add(new DeviceFieldProperty(field, true));

			field = new MessageField("OUT3", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			listEntries.Add(new DeviceFieldProperty(field, true));

			field = new MessageField("OUT4", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			listEntries.Add(new DeviceFieldProperty(field, true));

			field = new MessageField("OUT5", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			listEntries.Add(new DeviceFieldProperty(field, true));

			field = new MessageField("OUT6", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			listEntries.Add(new DeviceFieldProperty(field, true));

			field = new MessageField("OUT7", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			listEntries.Add(new DeviceFieldProperty(field, true));

			// GpsDistance is the only field in Unit.METER. It is the last entry and is wrapped
			// with false.
			field = new MessageField("GpsDistance", "", deviceNamespace, typeof(double), Unit.METER);
			listEntries.Add(new DeviceFieldProperty(field, false));
		}
	}
}
