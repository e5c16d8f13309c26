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
	[Loadable( Description = "Jalterex AT2000", Installable = true )]
	public class AT2000DeviceDefinition : TelDeviceDefinition
	{
		[Serialize]
		public override Guid DefaultGuid { get { return new Guid( "{1096748D-5307-4EFF-AD7F-8D2F4C2523D5}" ); } }

		[Serialize]
		public override string Name { get { return "Jalterex AT2000"; } }

		public override string Description { get { return "Jalterex AT2000"; } }

		protected override void InstallMessageFields( MessageNamespace deviceNamespace, List<WelmeRel.Online.Directory.DeviceFieldProperty> listFields )
		{
			listFields.Add( new WelmeRel.Online.Directory.DeviceFieldProperty( new MessageField("IsRoaming","",deviceNamespace, typeof(bool), Unit.BOOLEAN ), true ) );
			listFields.Add( new WelmeRel.Online.Directory.DeviceFieldProperty( new MessageField("TemperatureThresholdExceeded","",deviceNamespace, typeof(bool), Unit.BOOLEAN ), true ) );
			listFields.Add( new WelmeRel.Online.Directory.DeviceFieldProperty( new MessageField("AccelerometerThresholdExceeded","",deviceNamespace, typeof(bool), Unit.BOOLEAN ), true ) );
			listFields.Add( new WelmeRel.Online.Directory.DeviceFieldProperty( new MessageField("ExternalVoltageConnected","",deviceNamespace, typeof(bool), Unit.BOOLEAN ), true ) );
			listFields.Add( new WelmeRel.Online.Directory.DeviceFieldProperty( new MessageField("AIN1ThresholdExceeded","",deviceNamespace, typeof(bool), Unit.BOOLEAN ), true ) );
			listFields.Add( new WelmeRel.Online.Directory.DeviceFieldProperty( new MessageField("AIN2ThresholdExceeded","",deviceNamespace, typeof(bool), Unit.BOOLEAN ), true ) );
			listFields.Add( new WelmeRel.Online.Directory.DeviceFieldProperty( new MessageField("DIN1","",deviceNamespace, typeof(bool), Unit.BOOLEAN ), true ) );
			listFields.Add( new WelmeRel.Online.Directory.DeviceFieldProperty( new MessageField("DIN2","",deviceNamespace, typeof(bool), Unit.BOOLEAN ), true ) );
			listFields.Add( new WelmeRel.Online.Directory.DeviceFieldProperty( new MessageField("CriticalBattery","",deviceNamespace, typeof(bool), Unit.BOOLEAN ), true ) );
			listFields.Add( new WelmeRel.Online.Directory.DeviceFieldProperty( new MessageField("LowBattery","",deviceNamespace, typeof(bool), Unit.BOOLEAN ), true ) );
			listFields.Add( new WelmeRel.Online.Directory.DeviceFieldProperty( new MessageField("MagneticSensorUnlocked","",deviceNamespace, typeof(bool), Unit.BOOLEAN ), true ) );
			listFields.Add( new WelmeRel.Online.Directory.DeviceFieldProperty( new MessageField("MinimumDistanceReached","",deviceNamespace, typeof(bool), Unit.BOOLEAN ), true ) );
			listFields.Add( new WelmeRel.Online.Directory.DeviceFieldProperty( new MessageField("MinimumAngleReached","",deviceNamespace, typeof(bool), Unit.BOOLEAN ), true ) );
			listFields.Add( new WelmeRel.Online.Directory.DeviceFieldProperty( new MessageField("AIN1","",deviceNamespace, typeof(double), Unit.VOLT ) , true ) );
			listFields.Add( new WelmeRel.Online.Directory.DeviceFieldProperty( new MessageField("AIN2","",deviceNamespace, typeof(double), Unit.VOLT ) , true ) );
			listFields.Add( new WelmeRel.Online.Directory.DeviceFieldProperty( new MessageField("ExternalPower","",deviceNamespace, typeof(double), Unit.VOLT ) , true ) );
			listFields.Add( new WelmeRel.Online.Directory.DeviceFieldProperty( new MessageField("CellID","",deviceNamespace, typeof(double), Unit.NONE ) , true ) );
			listFields.Add( new WelmeRel.Online.Directory.DeviceFieldProperty( new MessageField("GSMLevel","",deviceNamespace, typeof(double), Unit.NONE ) , true ) );
			listFields.Add( new WelmeRel.Online.Directory.DeviceFieldProperty( new MessageField("CurrentProfile","",deviceNamespace, typeof(double), Unit.NONE ) , true ) );
			listFields.Add( new WelmeRel.Online.Directory.DeviceFieldProperty( new MessageField("BatteryLevel","",deviceNamespace, typeof(double), Unit.NONE ) , true ) );
			listFields.Add( new WelmeRel.Online.Directory.DeviceFieldProperty( new MessageField("Temperature","",deviceNamespace, typeof(double), Unit.CELCIUS ) , true ) );
			listFields.Add( new WelmeRel.Online.Directory.DeviceFieldProperty( new MessageField("Satellites","",deviceNamespace, typeof(double), Unit.NONE ) , true ) );

			base.InstallMessageFields( deviceNamespace, listFields );
		}
	}
}
#endif
