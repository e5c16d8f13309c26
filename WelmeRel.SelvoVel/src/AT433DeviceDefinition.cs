/*
 * Declares the catalogue entry for one tracker model: a fixed identifier, a display name and
 * description, the full set of message fields the device can report, and odometer support tied to
 * one of those fields. When the framework asks for fields, InstallMessageFields appends entries to
 * the caller's list, each built against the namespace it passes in. The odometer link works by
 * name: OdometerAccSignals returns the same string used to create the OdometerAcc field, so the
 * two must stay spelled alike. Nothing in the class keeps state; every property is computed on
 * each read.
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
	/// Device definition for the EvleTec AT-433. Unlike PT33 and PT35, it lists all its own fields
	/// and never calls the base InstallMessageFields.
	/// </summary>
	[SerializeAttribute()]
	[Loadable(Description = "EvleTec AT-433", Installable =true)]
	public class AT433DeviceDefinition : SelvoVelDeviceDefinition
	{
		/// <summary>
		/// Parses the fixed literal into a new Guid on every read, so each call returns an equal
		/// value. Editing the literal changes the identifier this definition reports everywhere it
		/// is read.
		/// </summary>
		[SerializeAttribute()]
		public override Guid DefaultGuid
		{
			get { return new Guid("{43A446FA-4070-4A0A-8B14-21DEE5C48C7A}"); }
		}

		/// <summary>
		/// Name and Description return identical text, but they are separate literals, so changing
		/// one leaves the other as it was.
		/// </summary>
		[SerializeAttribute()]
		public override string Name
		{
			get { return "EvleTec AT-433"; }
		}

		public override string Description
		{
			get { return "EvleTec AT-433"; }
		}

		/// <summary>
		/// Appends 48 entries to listEntries in the order written, all built with the same
		/// deviceNamespace and all wrapped with a second argument of true. With no base call, the
		/// entries this method adds are exactly the ones listed here, so a field that is needed
		/// must be added here.
		/// </summary>
		protected override void InstallMessageFields(
			MessageNamespace deviceNamespace,
			List<DeviceFieldProperty> listEntries)
		{
			// Scratch variable reused by the two-line adds; the one-line adds in the region below
			// build their field inline and do not touch it.
			MessageField field;

			field = new MessageField("HDOP", "", deviceNamespace, typeof(double), Unit.NONE);
			listEntries.Add(new DeviceFieldProperty(field, true));

			field = new MessageField("SatelliteCount", "", deviceNamespace, typeof(double), Unit.NONE);
			listEntries.Add(new DeviceFieldProperty(field, true));

			// The name "OdometerAcc" must match the string returned by OdometerAccSignals;
			// renaming only one of them breaks the match between the signal and the field.
			field = new MessageField("OdometerAcc", "", deviceNamespace, typeof(double), Unit.METER);
			listEntries.Add(new DeviceFieldProperty(field, true));

			#region install fields

			// Thirty-two boolean fields follow, named CodeNEventM for N from 1 to 8 and M from 1
			// to 4, so Code3Event2 is the second event of code 3. Each uses typeof(bool) with
			// Unit.BOOLEAN.
			listEntries.Add(new DeviceFieldProperty(new MessageField("Code1Event1", "", deviceNamespace, typeof(bool), Unit.BOOLEAN), true));
			listEntries.Add(new DeviceFieldProperty(new MessageField("Code1Event2", "", deviceNamespace, typeof(bool), Unit.BOOLEAN), true));
			listEntries.Add(new DeviceFieldProperty(new MessageField("Code1Event3", "", deviceNamespace, typeof(bool), Unit.BOOLEAN), true));
			listEntries.Add(new DeviceFieldProperty(new MessageField("Code1Event4", "", deviceNamespace, typeof(bool), Unit.BOOLEAN), true));

			listEntries.Add(new DeviceFieldProperty(new MessageField("Code2Event1", "", deviceNamespace, typeof(bool), Unit.BOOLEAN), true));
			listEntries.Add(new DeviceFieldProperty(new MessageField("Code2Event2", "", deviceNamespace, typeof(bool), Unit.BOOLEAN), true));
			listEntries.Add(new DeviceFieldProperty(new MessageField("Code2Event3", "", deviceNamespace, typeof(bool), Unit.BOOLEAN), true));
			listEntries.Add(new DeviceFieldProperty(new MessageField("Code2Event4", "", deviceNamespace, typeof(bool), Unit.BOOLEAN), true));

			listEntries.Add(new DeviceFieldProperty(new MessageField("Code3Event1", "", deviceNamespace, typeof(bool), Unit.BOOLEAN), true));
			listEntries.Add(new DeviceFieldProperty(new MessageField("Code3Event2", "", deviceNamespace, typeof(bool), Unit.BOOLEAN), true));
			listEntries.Add(new DeviceFieldProperty(new MessageField("Code3Event3", "", deviceNamespace, typeof(bool), Unit.BOOLEAN), true));
			listEntries.Add(new DeviceFieldProperty(new MessageField("Code3Event4", "", deviceNamespace, typeof(bool), Unit.BOOLEAN), true));

			listEntries.Add(new DeviceFieldProperty(new MessageField("Code4Event1", "", deviceNamespace, typeof(bool), Unit.BOOLEAN), true));
			listEntries.Add(new DeviceFieldProperty(new MessageField("Code4Event2", "", deviceNamespace, typeof(bool), Unit.BOOLEAN), true));
			listEntries.Add(new DeviceFieldProperty(new MessageField("Code4Event3", "", deviceNamespace, typeof(bool), Unit.BOOLEAN), true));
			listEntries.Add(new DeviceFieldProperty(new MessageField("Code4Event4", "", deviceNamespace, typeof(bool), Unit.BOOLEAN), true));

			listEntries.Add(new DeviceFieldProperty(new MessageField("Code5Event1", "", deviceNamespace, typeof(bool), Unit.BOOLEAN), true));
			listEntries.Add(new DeviceFieldProperty(new MessageField("Code5Event2", "", deviceNamespace, typeof(bool), Unit.BOOLEAN), true));
			listEntries.Add(new DeviceFieldProperty(new MessageField("Code5Event3", "", deviceNamespace, typeof(bool), Unit.BOOLEAN), true));
			listEntries.Add(new DeviceFieldProperty(new MessageField("Code5Event4", "", deviceNamespace, typeof(bool), Unit.BOOLEAN), true));

			listEntries.Add(new DeviceFieldProperty(new MessageField("Code6Event1", "", deviceNamespace, typeof(bool), Unit.BOOLEAN), true));
			listEntries.Add(new DeviceFieldProperty(new MessageField("Code6Event2", "", deviceNamespace, typeof(bool), Unit.BOOLEAN), true));
			listEntries.Add(new DeviceFieldProperty(new MessageField("Code6Event3", "", deviceNamespace, typeof(bool), Unit.BOOLEAN), true));
			listEntries.Add(new DeviceFieldProperty(new MessageField("Code6Event4", "", deviceNamespace, typeof(bool), Unit.BOOLEAN), true));

			listEntries.Add(new DeviceFieldProperty(new MessageField("Code7Event1", "", deviceNamespace, typeof(bool), Unit.BOOLEAN), true));
			listEntries.Add(new DeviceFieldProperty(new MessageField("Code7Event2", "", deviceNamespace, typeof(bool), Unit.BOOLEAN), true));
			listEntries.Add(new DeviceFieldProperty(new MessageField("Code7Event3", "", deviceNamespace, typeof(bool), Unit.BOOLEAN), true));
			listEntries.Add(new DeviceFieldProperty(new MessageField("Code7Event4", "", deviceNamespace, typeof(bool), Unit.BOOLEAN), true));

			listEntries.Add(new DeviceFieldProperty(new MessageField("Code8Event1", "", deviceNamespace, typeof(bool), Unit.BOOLEAN), true));
			listEntries.Add(new DeviceFieldProperty(new MessageField("Code8Event2", "", deviceNamespace, typeof(bool), Unit.BOOLEAN), true));
			listEntries.Add(new DeviceFieldProperty(new MessageField("Code8Event3", "", deviceNamespace, typeof(bool), Unit.BOOLEAN), true));
			listEntries.Add(new DeviceFieldProperty(new MessageField("Code8Event4", "", deviceNamespace, typeof(bool), Unit.BOOLEAN), true));

			// Three boolean GSM status flags, added before the string and numeric network fields.
			listEntries.Add(new DeviceFieldProperty(new MessageField("GsmLowSignal", "", deviceNamespace, typeof(bool), Unit.BOOLEAN), true));
			listEntries.Add(new DeviceFieldProperty(new MessageField("GsmNoSignal", "", deviceNamespace, typeof(bool), Unit.BOOLEAN), true));
			listEntries.Add(new DeviceFieldProperty(new MessageField("GsmNoNetworkService", "", deviceNamespace, typeof(bool), Unit.BOOLEAN), true));

			// Network is the only string-typed field in this definition; every other field is a
			// bool or a double.
			listEntries.Add(new DeviceFieldProperty(new MessageField("Network", "", deviceNamespace, typeof(string), Unit.NONE), true));

			listEntries.Add(new DeviceFieldProperty(new MessageField("GsmSignalLevel", "", deviceNamespace, typeof(double), Unit.NONE), true));
            // MCC, MNC and LAC are the only fields here given a description. Like CellID, they are
            // stored as doubles with Unit.NONE.
            listEntries.Add(new DeviceFieldProperty(new MessageField("MCC", "Mobile Country Code", deviceNamespace, typeof(double), Unit.NONE), true));
            listEntries.Add(new DeviceFieldProperty(new MessageField("MNC", "Mobile Network Code", deviceNamespace, typeof(double), Unit.NONE), true));
            listEntries.Add(new DeviceFieldProperty(new MessageField("LAC", "Local Area Code", deviceNamespace, typeof(double), Unit.NONE), true));
            listEntries.Add(new DeviceFieldProperty(new MessageField("CellID", "", deviceNamespace, typeof(double), Unit.NONE), true));

			// The two voltages use Unit.VOLT, BatteryLevel has no unit, and Uncertainty uses
			// Unit.METER, the same unit as OdometerAcc.
			field = new MessageField("ExternalVoltage", "", deviceNamespace, typeof(double), Unit.VOLT);
			listEntries.Add(new DeviceFieldProperty(field, true));

			field = new MessageField("BatteryVoltage", "", deviceNamespace, typeof(double), Unit.VOLT);
			listEntries.Add(new DeviceFieldProperty(field, true));

			field = new MessageField("BatteryLevel", "", deviceNamespace, typeof(double), Unit.NONE);
			listEntries.Add(new DeviceFieldProperty(field, true));

			field = new MessageField("Uncertainty", "", deviceNamespace, typeof(double), Unit.METER);
			listEntries.Add(new DeviceFieldProperty(field, true));
			#endregion
		}

		/// <summary>
		/// Returns true unconditionally, so every instance reports odometer support.
		/// </summary>
		[SerializeAttribute()]
		public override bool SupportsOdometer
		{
			get { return true; }
		}

		[SerializeAttribute()]
		public override string[] OdometerAccSignals
		{
			// Builds a new one-element array on each read, so a caller that changes the array does
			// not affect later reads. The element must equal the OdometerAcc field name installed
			// above.
			get
			{
				return new string[] { "OdometerAcc" };
			}
		}
	}
}
