/*
 * Device definition that registers one boolean field per reported event and then appends the
 * shared fields from HoluxDeviceDefinition. It maps its SOS and LowBattery fields onto
 * default-namespace fields and restricts four gate commands to the "sms" transport. It reports TM
 * support, device-password support and a default password, and it leaves time filters and
 * transports unchanged.
 */
using System;
using System.Collections.Generic;

using WelmeRel.Online.Directory;
using Privitix.Message;
using WelmeRel.Online.Command;


namespace WelmeRel.Holux
{
	[Privitix.Serialization.Serialize]
	[Privitix.Reflection.Loadable(Description = "Holux Tracker007", Installable = true)]
	public class Track007DeviceDefinition : HoluxDeviceDefinition
	{
		/// <summary>
		/// The GUID is built from a constant string, so every call returns the same identifier.
		/// </summary>
		[Privitix.Serialization.Serialize]		
		public override Guid DefaultGuid
		{
			get
			{
				return new Guid("{7C6DB37A-5C41-4462-9B67-85FDA1FDFDCA}");
			}
		}

		[Privitix.Serialization.Serialize]
		public override string Name
		{
			get
			{
				return "Holux Tracker007";
			}
		}

		public override string Description
		{
			get
			{
				return "Holux Tracker007";
			}
		}

		/// <summary>
		/// The model-specific boolean fields are added first, each with flag false, and
		/// base.InstallMessageFields then adds the five shared fields after them. Most descriptions
		/// start with the tag that HoluxParser.ParseHoluxEventType reads for that event, e.g. "GFX"
		/// for GeofenceExit.
		/// </summary>
		protected override void InstallMessageFields(
			MessageNamespace deviceNamespace,
			List<DeviceFieldProperty> listField)
		{
			MessageField newField = new MessageField(
			 "LowBattery",     "LB: Low battery",                          deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
			listField.Add(new DeviceFieldProperty(newField, false));

			newField = new MessageField(
			 "PowerOn",        "PO: Power on",                             deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
			listField.Add(new DeviceFieldProperty(newField, false));

			newField = new MessageField(
			 "PowerOff",       "PF: Power off",                            deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
			listField.Add(new DeviceFieldProperty(newField, false));

			newField = new MessageField(
			 "SystemOff",      "SO: System off",                           deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
			listField.Add(new DeviceFieldProperty(newField, false));

			newField = new MessageField(
			 "SOS",            "EM: Emergency, SOS request",               deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
			listField.Add(new DeviceFieldProperty(newField, false));

			newField = new MessageField(
			 "GeofenceExit",   "GFX: Geofence exit event",                 deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
			listField.Add(new DeviceFieldProperty(newField, false));

			newField = new MessageField(
			 "GeofenceArrival", "GFA: Geofence arrival event",   deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
			listField.Add(new DeviceFieldProperty(newField, false));

            newField = new MessageField(
			 "ParkExit", "PARKX: Park exit event",               deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
			listField.Add(new DeviceFieldProperty(newField, false));

            newField = new MessageField(
			 "ParkArrival", "PARKA: Park arrival event",         deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
			listField.Add(new DeviceFieldProperty(newField, false));

			newField = new MessageField(
			 "MotionSensorWakeUp", "MSX: Motion sensor wake up event", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
			listField.Add(new DeviceFieldProperty(newField, false));

			newField = new MessageField(
			 "SystemReset",    "SR: System reset",                         deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
			listField.Add(new DeviceFieldProperty(newField, false));

            // These four fields correspond to HoluxEventType entries HotaStart through
            // HotaFailChecksum, and their descriptions are empty.
            newField = new MessageField(
             "HotaStart", "", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
            listField.Add(new DeviceFieldProperty(newField, false));

            newField = new MessageField(
             "HotaSuccess", "", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
            listField.Add(new DeviceFieldProperty(newField, false));

            newField = new MessageField(
             "HotaFailDownload", "", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
            listField.Add(new DeviceFieldProperty(newField, false));

            newField = new MessageField(
             "HotaFailChecksum", "", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
            listField.Add(new DeviceFieldProperty(newField, false));

			base.InstallMessageFields(deviceNamespace, listField);
		}

		/// <summary>
		/// Only two fields get a default mapping. SOS maps to the default namespace's "SOS" field,
		/// and LowBattery maps to "Low Battery", whose name contains a space. Any other field name
		/// returns null.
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
				case "LowBattery":
					rv = defaultMapper.NewFieldEntry(
					inField,
					mfReader.FindMessageField("Low Battery", welmeRelNamespace).Value,
					false);
					break;
			}

			return rv;
		}

		/// <summary>
		/// The four listed gate commands are registered for the "sms" transport only. Any other
		/// command name returns null, so it is not registered for this model.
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
		/// True here, whereas Tracker005DeviceDefinition returns false.
		/// </summary>
		public override bool SupportsTM
		{
			get
			{
				return true;
			}
		}
		
		/// <summary>
		/// No lower limit is applied: a filter of 60 stays 60, where Tracker005DeviceDefinition
		/// would raise it to 180.
		/// </summary>
		public override int AdjustTimeFilter(int iTimeFilter)
		{
			return iTimeFilter;
		}
		
		public override string HoluxTechnicalName
		{
			get
			{
				return "GR515";
			}
		}
		
		/// <summary>
		/// The transport is passed through unchanged, unlike Tracker005DeviceDefinition, which
		/// always returns "http".
		/// </summary>
		public override string AdjustDeviceTransport(string strTransport)
		{
			return strTransport;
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
		/// Same default device password as Tracker005DeviceDefinition.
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
