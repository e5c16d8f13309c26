/*
 * Device definition that adds SOS, GeofenceExit and GeofenceArrival boolean fields ahead of the
 * shared fields and maps only SOS to the default namespace. It restricts four gate commands to
 * "sms", always reports "http" as the transport and raises time filters to at least 180.
 * HoluxProtocol.m_AckOK checks for this type before replying "OK" over TCP.
 */
using System;
using System.Collections.Generic;

using WelmeRel.Online.Directory;
using Privitix.Message;
using WelmeRel.Online.Command;


namespace WelmeRel.Holux
{
	[Privitix.Serialization.Serialize]
	[Privitix.Reflection.Loadable(Description = "Holux Tracker005", Installable = true)]
	public class Tracker005DeviceDefinition : HoluxDeviceDefinition
	{
		[Privitix.Serialization.Serialize]		
		public override Guid DefaultGuid
		{
			get
			{
				return new Guid("{B0D3C425-6BD6-438c-8D81-34CB2C64EE3C}");
			}
		}

		[Privitix.Serialization.Serialize]
		public override string Name
		{
			get
			{
				return "Holux Tracker005";
			}
		}

		public override string Description
		{
			get
			{
				return "Holux Tracker005";
			}
		}

		/// <summary>
		/// Only three event fields are registered here. Event types such as LowBattery or ParkExit
		/// have no field of their own for this model, unlike Track007DeviceDefinition.
		/// </summary>
		protected override void InstallMessageFields(
			MessageNamespace deviceNamespace,
			List<DeviceFieldProperty> listField)
		{
			MessageField newField = new MessageField(
			"SOS", "EM: Emergency, SOS request", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);

			listField.Add(new DeviceFieldProperty(newField, false));

			newField = new MessageField(
			"GeofenceExit", "GFX: Geofence exit event", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);

			listField.Add(new DeviceFieldProperty(newField, false));

			newField = new MessageField(
			"GeofenceArrival", "GFA: Geofence arrival event", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);

			listField.Add(new DeviceFieldProperty(newField, false));

			base.InstallMessageFields(deviceNamespace, listField);
		}

		/// <summary>
		/// Only SOS receives a default mapping, to the default namespace's "SOS" field. Every other
		/// name, including LowBattery, returns null.
		/// </summary>
		protected override MessageFieldDictionaryEntry? InstallDefaultMapperEntryFor(
			Privitix.Message.MessageField inField, MessageFieldDictionary defaultMapper)
		{
			MessageFieldDictionaryEntry? rv = null;

			MessageNamespace welmeRelNamespace = MessageNamespace.GetDefaultNamespace();
			MessageFieldReader mfReader = MessageFieldReader.GetReader();

			switch (inField.Name)
			{
				case "SOS":
					rv = defaultMapper.NewFieldEntry(
					inField,
					mfReader.FindMessageField("SOS", welmeRelNamespace).Value,
					false);
					break;
			}

			return rv;
		}

		/// <summary>
		/// The same four commands as Track007DeviceDefinition are registered for the "sms"
		/// transport only, and other names return null.
		/// </summary>
		protected override DeviceDefinitionCommandProperty? RegisterCommad(GateCmd gateCommand)
		{
			DeviceDefinitionCommandProperty? ddcp = null;

			switch (gateCommand.Name)
			{
				case "_StartTracking":
					ddcp = new DeviceDefinitionCommandProperty(gateCommand.Name, new string[] { "sms" });
					break;
				case "_StopTracking":
					ddcp = new DeviceDefinitionCommandProperty(gateCommand.Name, new string[] { "sms" });
					break;
				case "_PollPosition":
					ddcp = new DeviceDefinitionCommandProperty(gateCommand.Name, new string[] { "sms" });
					break;
				case "_GprsSettings":
					ddcp = new DeviceDefinitionCommandProperty(gateCommand.Name, new string[] { "sms" });
					break;
			}
			
			return ddcp;
		}

		#region "Overridden methods"		
		/// <summary>
		/// False here, whereas Track007DeviceDefinition returns true.
		/// </summary>
		public override bool SupportsTM
		{
			get
			{
				return false;
			}
		}
		
		/// <summary>
		/// Clamps to a minimum of 180: 60 becomes 180, while 180 and 300 are returned as given.
		/// </summary>
		public override int AdjustTimeFilter(int iTimeFilter)
		{
			if (iTimeFilter < 180)
				return 180;
			else
				return iTimeFilter;	
		}
		
		public override string HoluxTechnicalName
		{
			get
			{
				return "GR530";
			}
		}
		
		/// <summary>
		/// Ignores strTransport and returns "http" for any input, including null.
		/// </summary>
		public override string AdjustDeviceTransport(string strTransport)
		{
			return "http";
		}
		#endregion
		
		
		[Privitix.Serialization.Serialize]
		public override bool SupportsDevicePassword
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Same default device password as Track007DeviceDefinition.
		/// </summary>
		[Privitix.Serialization.Serialize]
		public override string DefaultDevicePassword
		{
			get
			{
				return "12345";
			}
		}
	}
}
