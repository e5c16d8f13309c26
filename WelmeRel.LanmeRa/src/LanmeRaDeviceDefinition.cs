using System;
using Privitix.Reflection;
using WelmeRel.Online.Directory;
using WelmeRel.Tracks;


namespace WelmeRel.LanmeRa
{
	/// <summary>
	/// Base definition of the tracker devices. Maps the alarm and ignition fields of
	/// incoming messages and registers the commands that are sent to the devices by SMS.
	/// </summary>
	public abstract class LanmeRaDeviceDefinition : DeviceDefinition
	{
		#region DeviceDefinition members

		/// <exclude/>
        protected override string NamespaceName { get { return "LanmeRa"; } }

		#endregion DeviceDefinition members


		#region Database

		[Privitix.Serialization.Serialize]
		public override bool SupportsDevicePassword
		{
			get { return true; }
		}

		/// <summary>
		/// Returns an empty nullable for every field not listed, so those fields get no default
		/// mapping from here.
		/// </summary>
		protected override System.Nullable<Privitix.Message.MessageFieldDictionaryEntry> InstallDefaultMapperEntryFor(Privitix.Message.MessageField inField, Privitix.Message.MessageFieldDictionary defaultMapper)
		{
			// Maps the alarm and ignition fields onto the matching fields of the default namespace.
			System.Nullable<Privitix.Message.MessageFieldDictionaryEntry> retnull = new System.Nullable<Privitix.Message.MessageFieldDictionaryEntry>();

			Privitix.Message.MessageNamespace ns = Privitix.Message.MessageNamespace.GetDefaultNamespace();
			Privitix.Message.MessageFieldReader mfr = Privitix.Message.MessageFieldReader.GetReader();
			switch (inField.Name)
			{
                case "SOS":
                    // Value is read without a check, so each named field must exist in the default
                    // namespace or this throws.
                    return defaultMapper.NewFieldEntry(inField, mfr.FindMessageField("SOS", ns).Value, false);
                case "Low Battery":
                    return defaultMapper.NewFieldEntry(inField, mfr.FindMessageField("Low Battery", ns).Value, false);
                case "PowerOn":
                    return defaultMapper.NewFieldEntry(inField, mfr.FindMessageField("PowerOn", ns).Value, false);
                case "PowerOff":
                    return defaultMapper.NewFieldEntry(inField, mfr.FindMessageField("PowerOff", ns).Value, false);
				case "Ignition":
                    // Ignition alone is mapped with true as the last argument; the alarm fields
                    // use false.
                    return defaultMapper.NewFieldEntry(inField, mfr.FindMessageField("Ignition", ns).Value, true);
			}

			return retnull;
		}

		/// <summary>
		/// Call to register a command that is to be sent to the device by a given method.
		/// 
		/// <para>
		/// Determines what method a command should be sent with based on its name.
		/// </para>
		/// </summary>
		protected override System.Nullable<DeviceDefinitionCommandProperty> RegisterCommad(WelmeRel.Online.Command.GateCmd gateCommand)
		{
			// Commands not listed stay unregistered, because the empty nullable is returned for
			// them.
			System.Nullable<DeviceDefinitionCommandProperty> ret = new System.Nullable<DeviceDefinitionCommandProperty>();

			switch (gateCommand.Name)
			{
				case "_StartTracking":
					// All four commands go out only by SMS, matching the "sms" channel passed in
					// SendToDevice.
					ret = new DeviceDefinitionCommandProperty(gateCommand.Name, new string[] { "sms" });
					break;

				case "_StopTracking":
					ret = new DeviceDefinitionCommandProperty(gateCommand.Name, new string[] { "sms" });
					break;

				case "_PollPosition":
					ret = new DeviceDefinitionCommandProperty(gateCommand.Name, new string[] { "sms" });
					break;

			    case "_GprsSettings":	// This is an SMS command.
			        ret = new DeviceDefinitionCommandProperty(gateCommand.Name, new string[] { "sms" });
					break;
			}

			return ret;
		}

	    #endregion Database
    }
}
