using WelmeRel.Online.Net.Udp;
using System;
using System.Net.Sockets;
using WelmeRel.CalAmp.Base;
using WelmeRel.Online.Net.Sms;
using Privitix.Reflection;
using Privitix.Message;
using Privitix.Serialization;


namespace WelmeRel.Renmelio
{
	#region CalAmp.Base

	#region RenmelioDeviceDefinitionGeneric

	/// <summary>
	/// Implements the CalAmp Generic device.
	/// </summary>
	[Loadable(Description = "Renmelio Generic", Installable = true)]
	[Serialize]
	public class RenmelioDeviceDefinitionGeneric : CalAmpDeviceDefinitionGenericBase
	{
		#region Property Name

		/// <summary>
		/// Gets the device name.
		/// </summary>
		[Serialize]
		public override string Name
		{
			get { return "Renmelio Generic"; }
		}

		#endregion

		#region Property Description

		/// <summary>
		/// Gets the device description.
		/// </summary>
		public override string Description
		{
			get { return "Renmelio Generic"; }
		}   

		#endregion

		#region Property Guid

		/// <summary>
		/// Gets the default Guid that identifies the device.
		/// </summary>
		[Serialize]
		public override Guid DefaultGuid
		{
			// This fixed Guid identifies the device type, so changing it makes this a different
			// device.
			get { return new Guid("{7D2D3FB1-15CE-485A-BAF5-BF343723F4EE}"); }
		}

		#endregion

		#region Property NamespaceName

		/// <summary>
		/// Gets the namespace used to generate the commands.
		/// </summary>
		protected override string NamespaceName
		{
			// Same string as the protocol StringID, the listeners' ProtocolID and the command
			// executer Namespace; changing one of them alone breaks the match between them.
			get { return "Renmelio"; }
		}

		#endregion
	}

	#endregion

	#region RenmelioProtocol
	/// <summary>
	/// Implements the CalAmp protocol.
	/// </summary>
	public class RenmelioProtocol : CalAmpProtocolBase
	{
		#region StringID

		/// <summary>
		/// Static string that identifies the protocol.
		/// </summary>
		public override string StringID
		{
			// Must match the ProtocolID returned by the UDP and SMS listeners.
			get { return "Renmelio"; }
		}
		#endregion
		#region Constructor with (NmeaConnection)

		/// <summary>
		/// Default constructor.
		/// </summary>
		/// <param name="conn">The connection the protocol belongs to.</param>
		public RenmelioProtocol(WelmeRel.Online.Net.NmeaConnection conn) : base(conn)
		{
		}
		#endregion
	}
	#endregion

	#region RenmelioUdpListener

	/// <summary>
	/// Implements the UDP listener class for the CalAmp Generic device.
	/// </summary>
	[Loadable(Installable = true, Description = "Renmelio Protocol over UDP")]
	public class RenmelioUdpListener : CalAmpUdpListenerBase
	{
		/// <summary>
		/// Installs the listener.
		/// </summary>
		/// <param name="typeInfo">The loadable type information.</param>
		public override void Install(LoadableType typeInfo)
		{
			// Both values are set before base.Install runs, so the base sees this port and the
			// enabled state when it installs the listener.
			ServerPort = 20501; // Default port
			Enabled = true;

			base.Install(typeInfo);
		}

		/// <summary>
		/// Create the UDP Connection
		/// </summary>
		/// <param name="wrapper">The UDP client wrapper.</param>
		/// <returns>The new UDP connection.</returns>
		protected override UdpConnection CreateUdpConnection(WelmeRel.Online.Net.Udp.UdpClientWrapper wrapper)
		{
			return new RenmelioUdpConnection(wrapper);
		}

		/// <summary>
		/// Raises the start event.
		/// </summary>
		protected override void OnStart()
		{
			// The protocol is built with no connection only so InstallProtocol can register it; it
			// decodes nothing itself. Registration comes before base.OnStart, so the protocol is
			// known before the listener starts.
			RenmelioProtocol protocol = new RenmelioProtocol(null);
			protocol.InstallProtocol();
			base.OnStart();
		}

		#region Property ProtocolID
		/// <summary>
		/// Gets the protocol identifier.
		/// </summary>
		public override string ProtocolID
		{
			get
			{
				// Must match RenmelioProtocol.StringID so this listener names the protocol its
				// connections create.
				return "Renmelio";
			}
		}
		#endregion

	}

	#endregion

	#region RenmelioUdpConnection

	/// <summary>
	/// Implements a UDP connection class for the CalAmp Generic device.
	/// </summary>
	public class RenmelioUdpConnection : CalAmpUdpConnectionBase
	{
		/// <summary>
		/// Default constructor.
		/// </summary>
		/// <param name="wrapper">The UDP client wrapper.</param>
		public RenmelioUdpConnection(UdpClientWrapper wrapper) : base(wrapper)
		{

		}

        /// <summary>
        /// Create the protocol decoder for this connection
        /// </summary>
        /// <returns>The protocol decoder.</returns>
        protected override WelmeRel.Online.Net.Protocol CreateProtocol()
        {
            // Each UDP connection gets its own protocol instance bound to that connection.
            return new RenmelioProtocol(this);
        }
	}
	#endregion

	#region RenmelioSmsListener

	/// <summary>
	/// Implements a SMS packet listener class for the CalAmp Generic device.
	/// </summary>
	[Loadable(Installable = true, Description = "Renmelio Protocol over SMS")]
	public class RenmelioSmsListener : CalAmpSmsListenerBase
	{
		#region Install

		/// <summary>
		/// Installs the SMS listener.
		/// </summary>
		/// <param name="typeInfo">The loadable type information.</param>
		public override void Install(LoadableType typeInfo)
		{
			// Set before base.Install so the listener is installed in the enabled state; no port
			// is needed for SMS.
			Enabled = true;
			base.Install(typeInfo);
		}
		#endregion

		#region OnStart
		/// <summary>
		/// Raises the start event.
		/// </summary>
		protected override void OnStart()
		{
			// As in the UDP listener, this instance has no connection and exists only to register
			// the protocol, which happens before base.OnStart.
			RenmelioProtocol protocol = new RenmelioProtocol(null);
			protocol.InstallProtocol();

			base.OnStart();
		}
        #endregion

        /// <summary>
        /// Create the SMS connection for this protocol
        /// </summary>
        /// <param name="msisdn">The phone number.</param>
        /// <returns>The new SMS connection.</returns>
        public override SmsConnection CreateSmsConnection(MSISDN msisdn)
        {
            return new RenmelioSmsConnection(msisdn);
        }
        #region Property ProtocolID
        /// <summary>
		/// Gets the protocol identifier.
		/// </summary>
		public override string ProtocolID
		{
			get
			{
				return "Renmelio";
			}
		}
		#endregion

	}
	#endregion

	#region RenmelioSmsConnection

	/// <summary>
	/// Implements a SMS connection class for the CalAmp Generic device.
	/// </summary>
	public class RenmelioSmsConnection : CalAmpSmsConnectionBase
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="RenmelioSmsConnection"/> class.
		/// </summary>
		/// <param name="numPhone">The phone number.</param>
		public RenmelioSmsConnection(Privitix.Message.MSISDN numPhone)
			: base(numPhone)
		{
		}

		/// <summary>
		/// Creates the protocol handler.
		/// </summary>
		/// <returns>The protocol handler.</returns>
		protected override WelmeRel.Online.Net.Protocol CreateProtocol()
		{
			// Each SMS connection gets its own protocol instance bound to that phone number's
			// connection.
			return new RenmelioProtocol(this);
		}
	}
	#endregion

	#region RenmelioGprsSettingsCmdExe
	/// <summary>
	/// Implements Gprs Settings Command Executer for CalAmp Generic type device.
	/// </summary>
	[Loadable(Installable = true, Description = "Renmelio implementation of _GprsSettings. Informs user to use Template Commands.")]
	public class RenmelioGprsSettingsCmdExe : CalAmpGprsSettingsCmdExeBase
    {
        #region Namespace

        /// <summary>
        /// Gets the namespace for the generated code.
        /// </summary>
        public override string Namespace
        {
            // Same namespace as the device definition's NamespaceName.
            get { return "Renmelio"; }
        }
        #endregion
    }
    #endregion
	#endregion

}
