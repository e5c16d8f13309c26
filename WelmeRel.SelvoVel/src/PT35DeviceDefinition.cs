/*
 * Declares the catalogue entry for a tracker model with a larger extension of the base field set:
 * motion and park alarms, sleep and inactivity flags, two auxiliary inputs, geofence, speed and
 * battery fields. InstallMessageFields calls the base method and then appends thirteen entries, so
 * base entries lead the list. RegisterCommad resolves four command names to channel lists and
 * returns null otherwise. Its switch is a separate copy inside this class, so an edit made here
 * does not reach any other definition.
 */
using System;
using System.Collections.Generic;

using Privitix;
using Privitix.Message;
using Privitix.Serialization;
using Privitix.Reflection;

using WelmeRel.Online.Directory;
using WelmeRel.Online;
using WelmeRel.Online.Command;

namespace WelmeRel.SelvoVel
{
	/// <summary>
	/// Device definition for the EvleTec PT35. Its fields are added after the base fields, and it
	/// registers the same commands as PT33.
	/// </summary>
	[SerializeAttribute()]
	[Loadable(Description = "EvleTec PT35", Installable = true)]
	public class PT35DeviceDefinition : SelvoVelDeviceDefinition
	{
		[SerializeAttribute()]
		public override Guid DefaultGuid
		{
			get { return new Guid("{11BB5666-CDAA-42fa-9E72-949802AADF18}"); }
		}

		[SerializeAttribute()]
		public override string Name
		{
			get { return "EvleTec PT35"; }
		}

		public override string Description
		{
			get { return "EvleTec PT35"; }
		}

		protected override void InstallMessageFields(
			MessageNamespace deviceNamespace,
			List<DeviceFieldProperty> listEntries)
		{
			// Called before the adds so the base entries occupy the front of listEntries, ahead of
			// the thirteen added here.
			base.InstallMessageFields(deviceNamespace, listEntries);

			MessageField field;

			// Eleven of the thirteen fields are bool with Unit.BOOLEAN; only BatteryLevel and AUX2
			// are doubles with Unit.NONE.
			field = new MessageField("BatteryLow", "Battery low", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			listEntries.Add(new DeviceFieldProperty(field, true));

			// Eight entries are wrapped with false: MotionAlertAlarm, ParkAlert, EnterSleepMode,
			// PanicButtonActivated, MotionDetection, ParkDetection, NoMotion24Hours and AUX1. The
			// remaining five, BatteryLow, SpeedLimit, LeftGeoFence, BatteryLevel and AUX2, use
			// true.
			field = new MessageField("MotionAlertAlarm", "Motion alert", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			listEntries.Add(new DeviceFieldProperty(field, false));

			field = new MessageField("ParkAlert", "Park alert", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			listEntries.Add(new DeviceFieldProperty(field, false));

			field = new MessageField("EnterSleepMode", "Entering sleep mode", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			listEntries.Add(new DeviceFieldProperty(field, false));

			field = new MessageField("PanicButtonActivated", "SOS button", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			listEntries.Add(new DeviceFieldProperty(field, false));

			field = new MessageField("MotionDetection", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			listEntries.Add(new DeviceFieldProperty(field, false));

			field = new MessageField("ParkDetection", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			listEntries.Add(new DeviceFieldProperty(field, false));

			field = new MessageField("NoMotion24Hours", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			listEntries.Add(new DeviceFieldProperty(field, false));

            // Speed limit
            field = new MessageField("SpeedLimit", "Speed limit", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listEntries.Add(new DeviceFieldProperty(field, true));

// Input 1
			field = new MessageField("AUX1", "AUX1 digital input", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			listEntries.Add(new DeviceFieldProperty(field, false));

            // Left geo fence
            field = new MessageField("LeftGeoFence", "Left geo fence", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listEntries.Add(new DeviceFieldProperty(field, true));

            // Battery level
            field = new MessageField("BatteryLevel", "Battery level 0 to 100%", deviceNamespace, typeof(double), Unit.NONE);
            listEntries.Add(new DeviceFieldProperty(field, true));

            // Analog input 2
            field = new MessageField("AUX2", "AUX2 analog input (0 to 255)", deviceNamespace, typeof(double), Unit.NONE);
            listEntries.Add(new DeviceFieldProperty(field, true));

		}

		/// <summary>
		/// Compares gateCommand.Name exactly, and any name outside the four cases returns null.
		/// Callers must handle that null rather than expect a property for every command.
		/// </summary>
		protected override DeviceDefinitionCommandProperty? RegisterCommad(GateCmd gateCommand)
		{
            DeviceDefinitionCommandProperty? s = null;

            switch (gateCommand.Name)
            {
                case "_StartTracking": s = new DeviceDefinitionCommandProperty(gateCommand.Name, new string[] { "sms" }); break;
                // "_StopTracking" is the only case that lists two channels, "sms" then "gprs"; the
                // other three list "sms" alone.
                case "_StopTracking": s = new DeviceDefinitionCommandProperty(gateCommand.Name, new string[] { "sms", "gprs" }); break;
                case "_PollPosition": s = new DeviceDefinitionCommandProperty(gateCommand.Name, new string[] { "sms" }); break;
                case "_GprsSettings": s = new DeviceDefinitionCommandProperty(gateCommand.Name, new string[] { "sms" }); break;
                default: break;
            }

            return s;
		}
	}
}
