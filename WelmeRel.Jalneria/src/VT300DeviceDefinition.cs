using System;
using System.Collections.Generic;
using Privitix.Message;
using WelmeRel.Online.Directory;
using Privitix.Serialization;
using Privitix.Reflection;

namespace WelmeRel.Jalneria
{
	/// <summary>
	/// Jalneria VT300 device definition.
	/// </summary>
	[Serialize]
	[Loadable(Description = "Meitrack VT300", Installable=true) ]
	public class VT300DeviceDefinition : VTDeviceDefinition
	{
		#region Properties
		/// <summary>
		/// Gets the default GUID for the device.
		/// </summary>
		/// <value>The default GUID.</value>
		[Serialize]
		public override Guid DefaultGuid
		{
			get { return new Guid("{3ED721DA-51A9-4133-9E3A-EFBEDB7C8F03}"); }
		}
		/// <summary>
		/// Gets the unique identifying name for the device definition.
		/// </summary>
		/// <value>The name.</value>
		[Serialize]
		public override string Name
		{
			get { return "Meitrack VT300"; }
		}

		public override string Description
		{
			get { return "Meitrack VT300"; }
		}
		

		protected override void InstallMessageFields(MessageNamespace deviceNamespace, List<DeviceFieldProperty> listField)
		{
			// VT300 adds a single input, a single output and the power-cut alarm on top of the
			// VTDeviceDefinition fields.
			MessageField field = new MessageField("Input1", "Status of Input 1", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
			listField.Add(new DeviceFieldProperty(field, true));

			field = new MessageField("Out1", "Status of Out 1", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
			listField.Add(new DeviceFieldProperty(field, true));

			// ExternalPowerCut passes false as the second argument, unlike the two fields before
			// it.
			field = new MessageField("ExternalPowerCut", "Power cut alarm", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
			listField.Add(new DeviceFieldProperty(field, false));

			base.InstallMessageFields(deviceNamespace, listField);
		}
		/// <summary>
		/// Gets the protocol version.
		/// </summary>
		/// <value>The protocol version.</value>
		public override JalneriaProtocolVersion ProtocolVersion
		{
			// Legacy protocol, unlike the other models, which use GenerationTwo. This choice
			// determines how the incoming sentences are interpreted.
			get { return JalneriaProtocolVersion.Legacy; }
		}
		#endregion
	}
}
