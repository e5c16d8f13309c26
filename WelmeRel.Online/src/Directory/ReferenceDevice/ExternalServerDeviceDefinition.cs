/*
 * Describes a device type that stands for an external server rather than a physical device. It
 * shares the 'WelmeRelDevice' namespace and 'WelmeRel' protocol, installs no default field
 * mappings, turns off the device mapper and registers a single command.
 */
using System;
using System.Collections.Generic;

using Privitix.Message;
using Privitix.Reflection;
using Privitix.Serialization;

namespace WelmeRel.Online.Directory.ReferenceDevice
{
	[Serialize(), LoadableAttribute(Description = "WelmeRel External Server", Installable = true)]
	public class ExternalServerDeviceDefinition : DeviceDefinition
	{
		[Serialize()]
		public override Guid DefaultGuid
		{
			get { return new Guid("{A9D8089F-0D23-4072-981A-D8C85C5D81C9}"); }
		}

		[Serialize()]
		public override string Name
		{
			get { return "External server representation device"; }
		}

		public override string Description
		{
			get { return "Represents an external server."; }
		}

		protected override MessageFieldDictionaryEntry? InstallDefaultMapperEntryFor(MessageField inField, MessageFieldDictionary defaultMapper)
		{
			// No field mapping
			return null;
		}

		protected override string NamespaceName
		{
			get { return "WelmeRelDevice"; }
		}

		protected override string ProtocolID
		{
			get { return "WelmeRel"; }
		}

		protected override DeviceDefinitionCommandProperty? RegisterCommad(Online.Command.GateCmd gateCommand)
		{
			DeviceDefinitionCommandProperty? result = null;

			// Only '_ExternalNotification' is registered, with both 'tcp' and 'http' transports;
			// other commands yield null.
			switch (gateCommand.Name)
			{
				case "_ExternalNotification":
					result = new DeviceDefinitionCommandProperty(gateCommand.Name, "tcp", "http");
					break;
			}

			return result;
		}

		[Serialize()]
		public override bool SupportDeviceMapper
		{
			get { return false; }
		}

		[Serialize()]
		public override IEnumerable<string> RequireGuiInput
		{
			// Returns null rather than an empty sequence, so callers must handle null.
			get { return null; }
		}

	}
}
