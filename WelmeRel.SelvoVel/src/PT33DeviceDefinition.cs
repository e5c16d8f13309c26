/*
 * Declares the catalogue entry for a tracker model that extends the base field set with six
 * battery, alarm, geofence and speed fields, and accepts four named commands. InstallMessageFields
 * runs the base method first and then appends its own entries, so the base entries come first in
 * the list. RegisterCommad maps a command name to a property listing one or two channels, and
 * returns null for any other name.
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
	/// Device definition for the EvleTec PT33. Its own fields are added after the base fields.
	/// </summary>
	[SerializeAttribute()]
	[Loadable(Description = "EvleTec PT33", Installable = true)]
	public class PT33DeviceDefinition : SelvoVelDeviceDefinition
	{
		[SerializeAttribute()]
		public override Guid DefaultGuid
		{
			get { return new Guid("{6C46125D-223B-4790-9904-4F52CF377261}"); }
		}

		[SerializeAttribute()]
		public override string Name
		{
			get { return "EvleTec PT33"; }
		}

		public override string Description
		{
			get { return "EvleTec PT33"; }
		}

		protected override void InstallMessageFields(
			MessageNamespace deviceNamespace,
			List<DeviceFieldProperty> listEntries)
		{
			// Runs first so the base entries come before these six. Moving the call below the adds
			// would reverse that order.
			base.InstallMessageFields(deviceNamespace, listEntries);

			MessageField field;

			field = new MessageField("BatteryLevel", "Battery level 0 to 100%", deviceNamespace, typeof(double), Unit.NONE);
			listEntries.Add(new DeviceFieldProperty(field, true));

			field = new MessageField("BatteryLow", "Battery low", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			listEntries.Add(new DeviceFieldProperty(field, true));

			// MotionAlertAlarm and PanicButtonActivated are wrapped with false, and the other four
			// fields with true.
			field = new MessageField("MotionAlertAlarm", "Motion alert", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			listEntries.Add(new DeviceFieldProperty(field, false));

			field = new MessageField("LeftGeoFence", "Left geo fence", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			listEntries.Add(new DeviceFieldProperty(field, true));

			field = new MessageField("PanicButtonActivated", "SOS button", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			listEntries.Add(new DeviceFieldProperty(field, false));

            // Speed limit
            field = new MessageField("SpeedLimit", "Speed limit", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listEntries.Add(new DeviceFieldProperty(field, true));
		}

		/// <summary>
		/// Matches gateCommand.Name exactly and case-sensitively against four names; any other
		/// name, including a different letter case, leaves s null. For example, "_StopTracking"
		/// yields a property listing "sms" and "gprs", while "_PollPosition" yields "sms" only.
		/// </summary>
		protected override DeviceDefinitionCommandProperty? RegisterCommad(GateCmd gateCommand)
		{
			DeviceDefinitionCommandProperty? s = null;

			switch (gateCommand.Name)
			{
				case "_StartTracking": s = new DeviceDefinitionCommandProperty(gateCommand.Name, new string[] { "sms" }); break;
				case "_StopTracking": s = new DeviceDefinitionCommandProperty(gateCommand.Name, new string[] { "sms", "gprs" }); break;
				case "_PollPosition": s = new DeviceDefinitionCommandProperty(gateCommand.Name, new string[] { "sms" }); break;
				case "_GprsSettings": s = new DeviceDefinitionCommandProperty(gateCommand.Name, new string[] { "sms" }); break;
				default: break;
			}

			return s;
		}
	}
}
