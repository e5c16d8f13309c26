/*
 * Describes one tracker model to the host: fixed identity values, the message fields it reports,
 * and a data upgrade for older installs. The sixteen tyre-sensor names from OneWireVariables feed
 * both SupportedOneWireVariables and InstallMessageFields, where each name grows five suffixed
 * fields. Upgrade compares the previously installed version with 4.0.0.3491 and, at or below it,
 * renames stored tyre fields of this device type through the nested UpgradeDAO before handing over
 * to the base upgrade.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Diagnostics.CodeAnalysis;

using Privitix.Reflection;
using Privitix.Message;
using Unit = Privitix.Unit;
using Privitix.Serialization;
using Privitix.DAO;

using WelmeRel.Online.Directory;

namespace WelmeRel.SelvoVel
{
	/// <summary>
	/// Registers the EvleTec RV-8 model: five inputs, six outputs, battery, sixteen tyre sensors and
	/// driving-event flags.
	/// </summary>
	[Loadable(Description = "EvleTec RV-8", Installable = true)]
	[Serialize]
	public class RV8DeviceDefinition : SelvoVelDeviceDefinition
	{

		/// <summary>
		/// Builds a fresh Guid from the same literal on every get, so callers always see an equal
		/// value; Name and Description likewise return one fixed string each.
		/// </summary>
		[Serialize]
		public override Guid DefaultGuid
		{
			get { return new Guid("{96625C72-8975-4FAD-9F62-B203A6225151}"); }
		}

		[Serialize]
		public override string Name
		{
			get { return "EvleTec RV-8"; }
		}

		/// <summary>
		/// Returns the same text as Name but carries no Serialize attribute, unlike Name and
		/// DefaultGuid.
		/// </summary>
		public override string Description
		{
			get { return "EvleTec RV-8"; }
		}

		/// <summary>
		/// Re-yields OneWireVariables lazily; each enumeration restarts the iterator and produces
		/// the same sixteen names in the same order, so this public list and the field names built
		/// in InstallMessageFields stay in step.
		/// </summary>
		public override IEnumerable<string> SupportedOneWireVariables
		{
			get
			{
				var oneWireVariables = OneWireVariables;
				foreach (var v in oneWireVariables)
					yield return v;
			}
		}

		/// <summary>
		/// Sixteen names, SensorTyre01 to SensorTyre16, always with two digits; the upgrade SQL
		/// renames old fields to exactly these spellings for the first four sensors, so stored
		/// fields would stop matching if a name here changed.
		/// </summary>
		protected IEnumerable<string> OneWireVariables
		{
			get
			{
				yield return "SensorTyre01";
				yield return "SensorTyre02";
				yield return "SensorTyre03";
				yield return "SensorTyre04";
				yield return "SensorTyre05";
				yield return "SensorTyre06";
				yield return "SensorTyre07";
				yield return "SensorTyre08";
				yield return "SensorTyre09";
				yield return "SensorTyre10";
				yield return "SensorTyre11";
				yield return "SensorTyre12";
				yield return "SensorTyre13";
				yield return "SensorTyre14";
				yield return "SensorTyre15";
				yield return "SensorTyre16";
			}
		}


		/// <summary>
		/// Appends entries to listEntries without clearing it, in a fixed order: fix quality, five
		/// inputs, six outputs, roaming, four power values, odometer, five fields per tyre sensor,
		/// IButton, then ten event and GSM flags, 110 entries in all. Arguments are not checked, so
		/// a null listEntries throws NullReferenceException at the first Add.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Don't understand this VS code analysis error")]
		protected override void InstallMessageFields(MessageNamespace deviceNamespace, List<DeviceFieldProperty> listEntries)
		{


			MessageField fieldHDOP = new MessageField("HDOP", "", deviceNamespace, typeof(double), Unit.NONE);
			listEntries.Add(new DeviceFieldProperty(fieldHDOP, true));
			MessageField fieldSatellites = new MessageField("SatelliteCount", "", deviceNamespace, typeof(double), Unit.NONE);
			listEntries.Add(new DeviceFieldProperty(fieldSatellites, true));

			MessageField fieldInput1 = new MessageField("IN1", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			listEntries.Add(new DeviceFieldProperty(fieldInput1, true));
			MessageField fieldInput2 = new MessageField("IN2", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			listEntries.Add(new DeviceFieldProperty(fieldInput2, true));
			MessageField fieldInput3 = new MessageField("IN3", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			listEntries.Add(new DeviceFieldProperty(fieldInput3, true));
			MessageField fieldInput4 = new MessageField("IN4", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			listEntries.Add(new DeviceFieldProperty(fieldInput4, true));
			MessageField fieldInput5 = new MessageField("IN5", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			listEntries.Add(new DeviceFieldProperty(fieldInput5, true));

			MessageField fieldOutput1 = new MessageField("OUT1", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			listEntries.Add(new DeviceFieldProperty(fieldOutput1, true));
			MessageField fieldOutput2 = new MessageField("OUT2", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			listEntries.Add(new DeviceFieldProperty(fieldOutput2, true));
			MessageField fieldOutput3 = new MessageField("OUT3", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			listEntries.Add(new DeviceFieldProperty(fieldOutput3, true));
			MessageField fieldOutput4 = new MessageField("OUT4", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			listEntries.Add(new DeviceFieldProperty(fieldOutput4, true));
			MessageField fieldOutput5 = new MessageField("OUT5", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			listEntries.Add(new DeviceFieldProperty(fieldOutput5, true));
			MessageField fieldOutput6 = new MessageField("OUT6", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			listEntries.Add(new DeviceFieldProperty(fieldOutput6, true));

			MessageField fieldRoaming = new MessageField("Roaming", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			listEntries.Add(new DeviceFieldProperty(fieldRoaming, true));

			MessageField fieldBatteryLow = new MessageField("BatteryLow", "Battery low", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			listEntries.Add(new DeviceFieldProperty(fieldBatteryLow, true));
			MessageField fieldExtVoltage = new MessageField("ExternalVoltage", "", deviceNamespace, typeof(double), Unit.VOLT);
			listEntries.Add(new DeviceFieldProperty(fieldExtVoltage, true));
			MessageField fieldBatteryVoltage = new MessageField("BatteryVoltage", "", deviceNamespace, typeof(double), Unit.VOLT);
			listEntries.Add(new DeviceFieldProperty(fieldBatteryVoltage, true));
			MessageField fieldBatteryLevel = new MessageField("BatteryLevel", "%", deviceNamespace, typeof(double), Unit.NONE);
			listEntries.Add(new DeviceFieldProperty(fieldBatteryLevel, true));

			MessageField fieldOdometer = new MessageField("OdometerAcc", "", deviceNamespace, typeof(double), Unit.METER);
			listEntries.Add(new DeviceFieldProperty(fieldOdometer, true));


			// Each sensor name gets five fields in the order ID, Status, Pressure, Temp,
			// BatteryLevel; e.g. SensorTyre07 yields SensorTyre07_ID as a string and the other
			// four as doubles, so sixteen sensors give 80 entries.
			foreach (string name in OneWireVariables)
			{
				listEntries.Add(new DeviceFieldProperty(new MessageField(name + "_ID", "", deviceNamespace, typeof(string), Unit.NONE), true));
				listEntries.Add(new DeviceFieldProperty(new MessageField(name + "_Status", "", deviceNamespace, typeof(double), Unit.NONE), true));
				listEntries.Add(new DeviceFieldProperty(new MessageField(name + "_Pressure", "", deviceNamespace, typeof(double), Unit.PASCAL), true));
				listEntries.Add(new DeviceFieldProperty(new MessageField(name + "_Temp", "", deviceNamespace, typeof(double), Unit.CELCIUS), true));
				listEntries.Add(new DeviceFieldProperty(new MessageField(name + "_BatteryLevel", "", deviceNamespace, typeof(double), Unit.VOLT), true));
			}
			listEntries.Add(new DeviceFieldProperty(new MessageField("IButton", "", deviceNamespace, typeof(string), Unit.NONE), true));

			// The remaining ten boolean flags cover driving events, online mode and GSM signal
			// state; each is added once, so the list order matches the order of the code.
			MessageField fieldSuddenAcceleration = new MessageField("SuddenAcceleration", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			listEntries.Add(new DeviceFieldProperty(fieldSuddenAcceleration, true));
			MessageField fieldHarshBraking = new MessageField("HarshBraking", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			listEntries.Add(new DeviceFieldProperty(fieldHarshBraking, true));
			MessageField fieldGForce = new MessageField("GForce", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			listEntries.Add(new DeviceFieldProperty(fieldGForce, true));
			MessageField fieldHarshTurnRight = new MessageField("HarshTurnRight", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			listEntries.Add(new DeviceFieldProperty(fieldHarshTurnRight, true));
			MessageField fieldHarshTurnLeft = new MessageField("HarshTurnLeft", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			listEntries.Add(new DeviceFieldProperty(fieldHarshTurnLeft, true));
			MessageField fieldSpeedLimitAlert = new MessageField("SpeedLimitAlert", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			listEntries.Add(new DeviceFieldProperty(fieldSpeedLimitAlert, true));
			MessageField fieldOnlineMode = new MessageField("OnlineMode", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			listEntries.Add(new DeviceFieldProperty(fieldOnlineMode, true));
			MessageField fieldGsmLowSignal = new MessageField("GsmLowSignal", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			listEntries.Add(new DeviceFieldProperty(fieldGsmLowSignal, true));
			MessageField fieldGsmNoSignal = new MessageField("GsmNoSignal", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			listEntries.Add(new DeviceFieldProperty(fieldGsmNoSignal, true));
			MessageField fieldGsmNoNetworkService = new MessageField("GsmNoNetworkService", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
			listEntries.Add(new DeviceFieldProperty(fieldGsmNoNetworkService, true));

		}


		public override void Upgrade(LoadableType typeInfo)
		{
			System.Version old = new System.Version(typeInfo.OldVersion);
			if (old <= new System.Version(4, 0, 0, 3491))
			{
				new UpgradeDAO().Upgrade_4_0_0_3491();
			}
			base.Upgrade(typeInfo);
		}

		/// <summary>
		/// Private nested data-access helper used by Upgrade; the (string)null cast selects the
		/// DAOBase constructor overload that takes a string.
		/// </summary>
		class UpgradeDAO : DAOBase
		{
			public UpgradeDAO() : base((string)null)
			{

			}

			#region Upgrades

			/// <summary>
			/// Runs five UPDATE statements for each of sensors 1 to 4, renaming msg_field rows
			/// joined on msg_ns_id to a device_def whose bo_type is this class. For i = 2, the row
			/// named 2_TPMSID becomes SensorTyre02_ID with localization key SIGNAL_SENSORTYRE02_ID.
			/// The literal 0 before {0} gives two-digit names only while i stays below 10. Once
			/// renamed, the old names no longer exist, so a rerun matches no rows.
			/// </summary>
			public void Upgrade_4_0_0_3491()
			{
				for (int i = 1; i <= 4; ++i)
				{
					ExecuteNonQuery(string.Format("UPDATE msg_field AS mf INNER JOIN device_def AS dd on mf.msg_ns_id = dd.msg_ns_id \r\n\t\t\t\t\t\t\tSET mf.name = 'SensorTyre0{0}_ID', mf.localization_key = 'SIGNAL_SENSORTYRE0{0}_ID', mf.name_localization_key = 'SensorTyre0{0}_ID' \r\n\t\t\t\t\t\t\tWHERE mf.name = '{0}_TPMSID' AND dd.bo_type = 'WelmeRel.SelvoVel.RV8DeviceDefinition'", i));					
					ExecuteNonQuery(string.Format("UPDATE msg_field AS mf INNER JOIN device_def AS dd on mf.msg_ns_id = dd.msg_ns_id \r\n\t\t\t\t\t\t\tSET mf.name = 'SensorTyre0{0}_Status', mf.localization_key = 'SIGNAL_SENSORTYRE0{0}_STATUS', mf.name_localization_key = 'SensorTyre0{0}_Status' \r\n\t\t\t\t\t\t\tWHERE mf.name = '{0}_TPMSStatus' AND dd.bo_type = 'WelmeRel.SelvoVel.RV8DeviceDefinition'", i));					
					ExecuteNonQuery(string.Format("UPDATE msg_field AS mf INNER JOIN device_def AS dd on mf.msg_ns_id = dd.msg_ns_id \r\n\t\t\t\t\t\t\tSET mf.name = 'SensorTyre0{0}_Pressure', mf.localization_key = 'SIGNAL_SENSORTYRE0{0}_PRESSURE', mf.name_localization_key = 'SensorTyre0{0}_Pressure' \r\n\t\t\t\t\t\t\tWHERE mf.name = '{0}_TPMSPressure' AND dd.bo_type = 'WelmeRel.SelvoVel.RV8DeviceDefinition'", i));					
					ExecuteNonQuery(string.Format("UPDATE msg_field AS mf INNER JOIN device_def AS dd on mf.msg_ns_id = dd.msg_ns_id \r\n\t\t\t\t\t\t\tSET mf.name = 'SensorTyre0{0}_Temp', mf.localization_key = 'SIGNAL_SENSORTYRE0{0}_TEMP', mf.name_localization_key = 'SensorTyre0{0}_Temp' \r\n\t\t\t\t\t\t\tWHERE mf.name = '{0}_TPMSTEMP' AND dd.bo_type = 'WelmeRel.SelvoVel.RV8DeviceDefinition'", i));					
					ExecuteNonQuery(string.Format("UPDATE msg_field AS mf INNER JOIN device_def AS dd on mf.msg_ns_id = dd.msg_ns_id \r\n\t\t\t\t\t\t\tSET mf.name = 'SensorTyre0{0}_BatteryLevel', mf.localization_key = 'SIGNAL_SENSORTYRE0{0}_BATTERYLEVEL', mf.name_localization_key = 'SensorTyre0{0}_BatteryLevel' \r\n\t\t\t\t\t\t\tWHERE mf.name = '{0}_TPMSVoltage' AND dd.bo_type = 'WelmeRel.SelvoVel.RV8DeviceDefinition'", i));
				}
			}

			#endregion

		}
	}
}
