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
	[Loadable( Description = "Jalterex AT1200", Installable = true )]
	public class AT1200DeviceDefinition : TelDeviceDefinition
	{
		[Serialize]
		public override Guid DefaultGuid { get { return new Guid( "{CC84C247-6DB8-4BEC-B557-4ADAC07ED808}" ); } }

		[Serialize]
		public override string Name { get { return "Jalterex AT1200"; } }

		public override string Description { get { return "Jalterex AT1200"; } }

		protected override void InstallMessageFields( MessageNamespace deviceNamespace, List<WelmeRel.Online.Directory.DeviceFieldProperty> listFields )
		{
			MessageField field = new MessageField("BatteryLevel","(0 to 100%) battery level",deviceNamespace, typeof(double), Unit.NONE );
			listFields.Add( new WelmeRel.Online.Directory.DeviceFieldProperty( field, true ) );

			field = new MessageField("BatteryResistance","Ohms",deviceNamespace, typeof(double), Unit.NONE );
			listFields.Add( new WelmeRel.Online.Directory.DeviceFieldProperty( field, true ) );

			field = new MessageField("AnalogInput1","Analog input 1",deviceNamespace, typeof(double), Unit.VOLT );
			listFields.Add( new WelmeRel.Online.Directory.DeviceFieldProperty( field, true ) );

			field = new MessageField("GsmSignalStrength","GSM signal strength from 0 to 5",deviceNamespace, typeof(double), Unit.NONE );
			listFields.Add( new WelmeRel.Online.Directory.DeviceFieldProperty( field, true ) );

			field = new MessageField("CurrentProfile","Profile number",deviceNamespace, typeof(double), Unit.NONE );
			listFields.Add( new WelmeRel.Online.Directory.DeviceFieldProperty( field, true ) );

			field = new MessageField("CriticalBattery","",deviceNamespace, typeof(bool), Unit.BOOLEAN );
			listFields.Add( new WelmeRel.Online.Directory.DeviceFieldProperty( field, true ) );

			field = new MessageField("MagnetLock","",deviceNamespace, typeof(bool), Unit.BOOLEAN );
			listFields.Add( new WelmeRel.Online.Directory.DeviceFieldProperty( field, true ) );

			field = new MessageField("Movement","",deviceNamespace, typeof(bool), Unit.BOOLEAN );
			listFields.Add( new WelmeRel.Online.Directory.DeviceFieldProperty( field, true ) );

			field = new MessageField("GpsTimeout","",deviceNamespace, typeof(bool), Unit.BOOLEAN );
			listFields.Add( new WelmeRel.Online.Directory.DeviceFieldProperty( field, true ) );

			field = new MessageField("OverLand","",deviceNamespace, typeof(bool), Unit.BOOLEAN );
			listFields.Add( new WelmeRel.Online.Directory.DeviceFieldProperty( field, true ) );

			field = new MessageField("OverWater","",deviceNamespace, typeof(bool), Unit.BOOLEAN );
			listFields.Add( new WelmeRel.Online.Directory.DeviceFieldProperty( field, true ) );

			field = new MessageField("CellID","",deviceNamespace, typeof(double), Unit.NONE );
			listFields.Add( new WelmeRel.Online.Directory.DeviceFieldProperty( field, true ) );

			field = new MessageField("RoamingMode","",deviceNamespace, typeof(bool), Unit.BOOLEAN );
			listFields.Add( new WelmeRel.Online.Directory.DeviceFieldProperty( field, true ) );

			field = new MessageField("Geozone01","",deviceNamespace, typeof(bool), Unit.BOOLEAN );
			listFields.Add( new WelmeRel.Online.Directory.DeviceFieldProperty( field, true ) );

			field = new MessageField("Geozone02","",deviceNamespace, typeof(bool), Unit.BOOLEAN );
			listFields.Add( new WelmeRel.Online.Directory.DeviceFieldProperty( field, true ) );

			field = new MessageField("Geozone03","",deviceNamespace, typeof(bool), Unit.BOOLEAN );
			listFields.Add( new WelmeRel.Online.Directory.DeviceFieldProperty( field, true ) );

			field = new MessageField("Geozone04","",deviceNamespace, typeof(bool), Unit.BOOLEAN );
			listFields.Add( new WelmeRel.Online.Directory.DeviceFieldProperty( field, true ) );

			field = new MessageField("Geozone05","",deviceNamespace, typeof(bool), Unit.BOOLEAN );
			listFields.Add( new WelmeRel.Online.Directory.DeviceFieldProperty( field, true ) );

			field = new MessageField("Geozone06","",deviceNamespace, typeof(bool), Unit.BOOLEAN );
			listFields.Add( new WelmeRel.Online.Directory.DeviceFieldProperty( field, true ) );

			field = new MessageField("Geozone07","",deviceNamespace, typeof(bool), Unit.BOOLEAN );
			listFields.Add( new WelmeRel.Online.Directory.DeviceFieldProperty( field, true ) );

			field = new MessageField("Geozone08","",deviceNamespace, typeof(bool), Unit.BOOLEAN );
			listFields.Add( new WelmeRel.Online.Directory.DeviceFieldProperty( field, true ) );

			field = new MessageField("Geozone09","",deviceNamespace, typeof(bool), Unit.BOOLEAN );
			listFields.Add( new WelmeRel.Online.Directory.DeviceFieldProperty( field, true ) );

			field = new MessageField("Geozone10","",deviceNamespace, typeof(bool), Unit.BOOLEAN );
			listFields.Add( new WelmeRel.Online.Directory.DeviceFieldProperty( field, true ) );
		}

		public override PropertyNamespace PropertyNamespace { get { return PropertyNamespace.AT1200; } }


		protected override MessageFieldDictionaryEntry? InstallDefaultMapperEntryFor( MessageField inField, MessageFieldDictionary defaultMapper )
		{
			MessageFieldDictionaryEntry? mfDictEntry = null;
			MessageNamespace ns = MessageNamespace.GetDefaultNamespace();
			MessageFieldReader reader = MessageFieldReader.GetReader();
			switch ( inField.Name  )
			{
				case "CriticalBattery":
					mfDictEntry = defaultMapper.NewFieldEntry( inField, reader.FindMessageField( "Low Battery", ns ).Value, true );
					break;
			}

			return mfDictEntry;
		}
	}
}
#endif
