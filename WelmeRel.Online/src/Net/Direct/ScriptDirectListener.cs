/*
 * Listener for the script transport that opens no port: OnStart and OnStop do nothing. Connections
 * are created on demand by CreateConnection, which starts each one before returning it.
 */
using System.Net.Sockets;

using WelmeRel;
using Privitix;
using WelmeRel.Online.Net.DAO;
using WelmeRel.Online.Message;
using WelmeRel.Online.Net.Command;
using Privitix.Reflection;

namespace WelmeRel.Online.Net.Direct
{
	[LoadableAttribute(Installable = true, Description = "Protocol over Direct for Scripts")]
	public class ScriptDirectListener : NmeaListener
	{
		public ScriptDirectConnection CreateConnection()
		{
			ScriptDirectConnection conn = new ScriptDirectConnection();
			// The connection is started here so callers always receive a started connection.
			StartConnection(conn);
			return conn;
		}


		#region NmeaListener Members
		public override string Transport
		{
			get { return "script"; }
		}

		public override string ProtocolID
		{
			get { return "Script"; }
		}

		public override void Install(Privitix.Reflection.LoadableType typeInfo)
		{
			// Enabled is set before base.Install runs, so the listener is already enabled during
			// installation.
			Enabled = true;
			base.Install(typeInfo);
		}

		protected override void OnStart()
		{
		}

		protected override void OnStop()
		{
		}
		#endregion
	}
}
