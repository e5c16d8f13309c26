using System;
using System.Collections.Generic;
using Privitix.Serialization;
using System.Runtime.InteropServices;
using Privitix.Message;
using WelmeRel.Online.Directory;
using Privitix.Reflection;

namespace WelmeRel.Jalneria
{
	/// <summary>
	/// Meitrack T622 definition. It adds no custom decoding and relies entirely on
	/// JalneriaDeviceDefinition for parsing and fields.
	/// </summary>
	[Serialize]
	[Loadable(Description="Meitrack T622", Installable=true) ]
	public class T622DeviceDefinition : JalneriaDeviceDefinition
	{
		#region Properties
		/// <summary>
		/// Gets the default GUID for the device.
		/// </summary>
		/// <value>The default GUID.</value>
		[Serialize]
		public override Guid DefaultGuid
		{
			get { return new Guid("{1EF77083-CB4C-42C9-9976-02F6714D7AE7}"); }
		}
		/// <summary>
		/// Gets the unique identifying name for the device definition.
		/// </summary>
		/// <value>The name.</value>
		[Serialize]
		public override string Name
		{
			get { return "Meitrack T622"; }
		}

		public override string Description
		{
			get { return "Meitrack T622"; }
		}

		/// <summary>
		/// This override only forwards to the base method, so the T622 exposes exactly the base
		/// field set.
		/// </summary>
		protected override void InstallMessageFields(MessageNamespace deviceNamespace, List<DeviceFieldProperty> listField)
		{
			//Add base fields
			base.InstallMessageFields(deviceNamespace, listField);
		}
		/// <summary>
		/// Gets the device identifier label for use in the portal. Eg. IMEI, S/N, Unique ID etc.
		/// </summary>
		/// <value>The device identifier label.</value>
		[Serialize]
		public override string DeviceIdentifierLabel
		{
			get { return "IMEI"; }
		}

		/// <summary>
		/// Gets the protocol version.
		/// </summary>
		/// <value>The protocol version.</value>
		public override JalneriaProtocolVersion ProtocolVersion
		{
			get { return JalneriaProtocolVersion.GenerationTwo; }
		}
		#endregion
	}
}
