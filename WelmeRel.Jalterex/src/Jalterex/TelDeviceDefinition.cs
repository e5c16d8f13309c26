/*
 * Supplies the Jalterex device settings shared by subclasses: the namespace name, the command sent
 * over SMS, the default field mapping and the TCP listener type this definition depends on.
 */
using System;
using System.Collections.Generic;

using Privitix.Message;
using Privitix.Serialization;
using WelmeRel.Online;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Command;
using WelmeRel.Online.Message;

namespace WelmeRel.Jalterex
{
	public abstract class TelDeviceDefinition : DeviceDefinition
	{
		protected override string	NamespaceName
		{
			get{ return "Jalterex"; }
		}

		/// <summary>
		/// Only _GprsSettings gets a command property, with the single channel "sms"; every other
		/// command name returns null.
		/// </summary>
		protected override DeviceDefinitionCommandProperty? RegisterCommad( GateCmd gateCommand )
		{
			DeviceDefinitionCommandProperty? result = null;

			switch ( gateCommand.Name )
			{
				case "_GprsSettings":
					result = new DeviceDefinitionCommandProperty( gateCommand.Name, new string[] { "sms" } );
					break;
			}

			return result;
		}

		[SerializeAttribute]
		public override bool	SupportsDevicePassword
		{
			get{ return true; }
		}

		[SerializeAttribute]
		public override string	DefaultDevicePassword
		{
			get{ return ""; }
		}

		public virtual PropertyNamespace	PropertyNamespace
		{
			get{ return PropertyNamespace.Default; }
		}

		/// <summary>
		/// Maps three incoming field names onto fields of the default namespace; each lookup must
		/// find its field because .Value is taken unchecked, and any other name returns null.
		/// </summary>
		protected override MessageFieldDictionaryEntry? InstallDefaultMapperEntryFor( MessageField inField, MessageFieldDictionary defaultMapper )
		{
			MessageFieldDictionaryEntry? result = null;
			MessageNamespace mapNamespace = MessageNamespace.GetDefaultNamespace();
			MessageFieldReader mfReader = MessageFieldReader.GetReader();

			switch( inField.Name )
			{
				case "SOS":
					result = defaultMapper.NewFieldEntry( inField, mfReader.FindMessageField( "SOS", mapNamespace ).Value, false );
					break;
				case "Ignition":
					result = defaultMapper.NewFieldEntry( inField, mfReader.FindMessageField( "Ignition", mapNamespace ).Value, true );
					break;
				// DigitalInput1 is mapped to the same Ignition field as Ignition itself.
				case "DigitalInput1":
					result = defaultMapper.NewFieldEntry( inField, mfReader.FindMessageField( "Ignition", mapNamespace ).Value, true );
					break;
			}
			return result;
		}

		/// <summary>
		/// Returns the DeviceDefinitions dependencies.
		/// </summary>
		public override List<Type> Dependencies
		{
			get
			{
				// Each get builds a new list, so a caller may change it without affecting later
				// reads.
				List<Type> lstDependencies = new List<Type>();

				lstDependencies.Add( typeof( TelTcpListener ) );

				return lstDependencies;
			}
		}
		
		public override bool TrustOdometerInFatPoint
		{
			get { return true; }
		}
	}
}
