using System;
using System.Collections.Generic;
using Privitix.Message;
using Privitix.Reflection;
using Privitix.Serialization;
using NLog;


#if ENABLE_JALTEREX
namespace WelmeRel.Jalterex
{
	[Serialize]
	[Loadable( Description = "Jalterex FM1000", Installable = true )]
	public class FM1000DeviceDefinition : TelDeviceDefinition
	{
		[Serialize]
		public override Guid DefaultGuid { get { return new Guid( "{BD0397D8-5CCA-4045-87B7-06500DFE5A08}" ); } }

		[Serialize]
		public override string Name { get { return "Jalterex FM1000"; } }

		public override string Description { get { return "Jalterex FM1000"; } }

		protected override void InstallMessageFields( MessageNamespace deviceNamespace, List<WelmeRel.Online.Directory.DeviceFieldProperty> listFields )
		{
			MessageField field = new MessageField("DigitalInput1","Digital input status 1",deviceNamespace, typeof(bool), Unit.BOOLEAN );
			listFields.Add( new WelmeRel.Online.Directory.DeviceFieldProperty( field, true ) );

			field = new MessageField("GsmSignalStrength","GSM signal strength from 0 to 5",deviceNamespace, typeof(double), Unit.NONE );
			listFields.Add( new WelmeRel.Online.Directory.DeviceFieldProperty( field, true ) );

			field = new MessageField("VirtualOdometer","Virtual odometer",deviceNamespace, typeof(double), Unit.METER );
			listFields.Add( new WelmeRel.Online.Directory.DeviceFieldProperty( field, false ) );

			field = new MessageField("Speedometer","Speedometer",deviceNamespace, typeof(double), Unit.METER_PER_SECOND );
			listFields.Add( new WelmeRel.Online.Directory.DeviceFieldProperty( field, true ) );

			field = new MessageField("PowerSupplyVoltage","Power supply voltage",deviceNamespace, typeof(double), Unit.VOLT );
			listFields.Add( new WelmeRel.Online.Directory.DeviceFieldProperty( field, true ) );

			field = new MessageField("BatteryVoltage","Battery voltage",deviceNamespace, typeof(double), Unit.VOLT );
			listFields.Add( new WelmeRel.Online.Directory.DeviceFieldProperty( field, true ) );

			field = new MessageField("BatteryCurrent","Battery charge current",deviceNamespace, typeof(double), Unit.NONE );
			listFields.Add( new WelmeRel.Online.Directory.DeviceFieldProperty( field, true ) );

			field = new MessageField("Movement","Movement",deviceNamespace, typeof(bool), Unit.BOOLEAN );
			listFields.Add( new WelmeRel.Online.Directory.DeviceFieldProperty( field, true ) );

			field = new MessageField("PDOP","PDOP",deviceNamespace, typeof(double), Unit.NONE );
			listFields.Add( new WelmeRel.Online.Directory.DeviceFieldProperty( field, true ) );

			field = new MessageField("HDOP","HDOP",deviceNamespace, typeof(double), Unit.NONE );
			listFields.Add( new WelmeRel.Online.Directory.DeviceFieldProperty( field, true ) );

			field = new MessageField("SatelliteCount","Number of satellites used in fix",deviceNamespace, typeof(double), Unit.NONE );
			listFields.Add( new WelmeRel.Online.Directory.DeviceFieldProperty( field, true ) );

			field = new MessageField("CellID","Cell ID",deviceNamespace, typeof(double), Unit.NONE );
			listFields.Add( new WelmeRel.Online.Directory.DeviceFieldProperty( field, true ) );

			field = new MessageField("LAC","",deviceNamespace, typeof(double), Unit.NONE );
			listFields.Add( new WelmeRel.Online.Directory.DeviceFieldProperty( field, true ) );

			field = new MessageField("MCC","Mobile Country Code",deviceNamespace, typeof(double), Unit.NONE );
			listFields.Add( new WelmeRel.Online.Directory.DeviceFieldProperty( field, true ) );

			field = new MessageField("MNC","Mobile Network Code",deviceNamespace, typeof(double), Unit.NONE );
			listFields.Add( new WelmeRel.Online.Directory.DeviceFieldProperty( field, true ) );

			field = new MessageField("OperatorCode","Current Operator Code",deviceNamespace, typeof(double), Unit.NONE );
			listFields.Add( new WelmeRel.Online.Directory.DeviceFieldProperty( field, true ) );

			field = new MessageField("OBD_CoolantTemperature","",deviceNamespace, typeof(double), Unit.CELCIUS );
			listFields.Add( new WelmeRel.Online.Directory.DeviceFieldProperty( field, true ) );

			field = new MessageField("OBD_EngineRPM","",deviceNamespace, typeof(double), Unit.NONE );
			listFields.Add( new WelmeRel.Online.Directory.DeviceFieldProperty( field, true ) );

			field = new MessageField("OBD_ThrottlePosition","",deviceNamespace, typeof(double), Unit.NONE );
			listFields.Add( new WelmeRel.Online.Directory.DeviceFieldProperty( field, true ) );

			field = new MessageField("OBD_VehicleSpeed","",deviceNamespace, typeof(double), Unit.METER_PER_SECOND );
			listFields.Add( new WelmeRel.Online.Directory.DeviceFieldProperty( field, true ) );

			field = new MessageField("OBD_FuelLevel","",deviceNamespace, typeof(double), Unit.NONE );
			listFields.Add( new WelmeRel.Online.Directory.DeviceFieldProperty( field, true ) );

			field = new MessageField("OBD_MIL_Distance","",deviceNamespace, typeof(double), Unit.METER );
			listFields.Add( new WelmeRel.Online.Directory.DeviceFieldProperty( field, true ) );

			field = new MessageField("OBD_CodeClearDistance","",deviceNamespace, typeof(double), Unit.METER );
			listFields.Add( new WelmeRel.Online.Directory.DeviceFieldProperty( field, true ) );

			field = new MessageField("OBD_CalculatedEngineLoad","",deviceNamespace, typeof(double), Unit.NONE );
			listFields.Add( new WelmeRel.Online.Directory.DeviceFieldProperty( field, true ) );

			field = new MessageField("OBD_ShortTermFuelTrim1","",deviceNamespace, typeof(double), Unit.NONE );
			listFields.Add( new WelmeRel.Online.Directory.DeviceFieldProperty( field, true ) );

			field = new MessageField("OBD_IntakeManifoldAbsolutePressure","",deviceNamespace, typeof(double), Unit.NONE );
			listFields.Add( new WelmeRel.Online.Directory.DeviceFieldProperty( field, true ) );

			field = new MessageField("OBD_TimingAdvance","",deviceNamespace, typeof(double), Unit.NONE );
			listFields.Add( new WelmeRel.Online.Directory.DeviceFieldProperty( field, true ) );

			field = new MessageField("OBD_TimingAdvance","",deviceNamespace, typeof(double), Unit.NONE );
			listFields.Add( new WelmeRel.Online.Directory.DeviceFieldProperty( field, true ) );

			field = new MessageField("OBD_IntakeAirTemperature","",deviceNamespace, typeof(double), Unit.NONE );
			listFields.Add( new WelmeRel.Online.Directory.DeviceFieldProperty( field, true ) );

			field = new MessageField("OBD_RunTimeSinceEngineStart","",deviceNamespace, typeof(double), Unit.NONE );
			listFields.Add( new WelmeRel.Online.Directory.DeviceFieldProperty( field, true ) );

			field = new MessageField("DTC_Count","",deviceNamespace, typeof(double), Unit.NONE );
			listFields.Add( new WelmeRel.Online.Directory.DeviceFieldProperty( field, true ) );

			field = new MessageField("OBD_MAFAirFlowRate","",deviceNamespace, typeof(double), Unit.NONE );
			listFields.Add( new WelmeRel.Online.Directory.DeviceFieldProperty( field, true ) );

			field = new MessageField("OBD_BarometricPressure","",deviceNamespace, typeof(double), Unit.NONE );
			listFields.Add( new WelmeRel.Online.Directory.DeviceFieldProperty( field, true ) );

			field = new MessageField("OBD_DirectFuelRailPressure","",deviceNamespace, typeof(double), Unit.NONE );
			listFields.Add( new WelmeRel.Online.Directory.DeviceFieldProperty( field, true ) );

			field = new MessageField("OBD_CommandedEGR","",deviceNamespace, typeof(double), Unit.NONE );
			listFields.Add( new WelmeRel.Online.Directory.DeviceFieldProperty( field, true ) );

			field = new MessageField("OBD_EGRError","",deviceNamespace, typeof(double), Unit.NONE );
			listFields.Add( new WelmeRel.Online.Directory.DeviceFieldProperty( field, true ) );

			field = new MessageField("OBD_ControlModuleVoltage","",deviceNamespace, typeof(double), Unit.VOLT );
			listFields.Add( new WelmeRel.Online.Directory.DeviceFieldProperty( field, true ) );

			field = new MessageField("OBD_EngineOilTemperature","",deviceNamespace, typeof(double), Unit.CELCIUS );
			listFields.Add( new WelmeRel.Online.Directory.DeviceFieldProperty( field, true ) );

			field = new MessageField("Trip","",deviceNamespace, typeof(bool), Unit.BOOLEAN );
			listFields.Add( new WelmeRel.Online.Directory.DeviceFieldProperty( field, true ) );

			field = new MessageField("HarshAcceleration","",deviceNamespace, typeof(bool), Unit.BOOLEAN );
			listFields.Add( new WelmeRel.Online.Directory.DeviceFieldProperty( field, true ) );

			field = new MessageField("HarshBraking","",deviceNamespace, typeof(bool), Unit.BOOLEAN );
			listFields.Add( new WelmeRel.Online.Directory.DeviceFieldProperty( field, true ) );

			field = new MessageField("HarshCornering","",deviceNamespace, typeof(bool), Unit.BOOLEAN );
			listFields.Add( new WelmeRel.Online.Directory.DeviceFieldProperty( field, true ) );

			field = new MessageField("HarshAccelerationValue","",deviceNamespace, typeof(double), Unit.NONE );
			listFields.Add( new WelmeRel.Online.Directory.DeviceFieldProperty( field, true ) );

			field = new MessageField("HarshBrakingValue","",deviceNamespace, typeof(double), Unit.NONE );
			listFields.Add( new WelmeRel.Online.Directory.DeviceFieldProperty( field, true ) );

			field = new MessageField("HarshCorneringValue","",deviceNamespace, typeof(double), Unit.NONE );
			listFields.Add( new WelmeRel.Online.Directory.DeviceFieldProperty( field, true ) );

			field = new MessageField("OriginalSMS","",deviceNamespace, typeof(string), Unit.NONE );
			listFields.Add( new WelmeRel.Online.Directory.DeviceFieldProperty( field, false ) );

			listFields.Add( new WelmeRel.Online.Directory.DeviceFieldProperty( new MessageField("CrashDetection","",deviceNamespace, typeof(bool), Unit.BOOLEAN ), true ) );
			listFields.Add( new WelmeRel.Online.Directory.DeviceFieldProperty( new MessageField("UnplugDetection","",deviceNamespace, typeof(bool), Unit.BOOLEAN ), true ) );
		}

		public override PropertyNamespace PropertyNamespace { get { return PropertyNamespace.OBDII; } }
		
		[Serialize]
		public override bool SupportsOdometer { get { return true; } }
		
		[Serialize]
		public override string[] OdometerDeltaSignals { get { return new string[]{ "VirtualOdometer" }; } }
	}
}
#endif
