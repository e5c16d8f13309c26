/*
 * Connection for the script transport with no device behind it. Start and DoProtocolToDevice do
 * nothing. Each instance takes a process-wide numeric address, and Equals and the list key
 * identify it by the logged-in user's ID.
 */
using System;
using System.Net.Sockets;
using Privitix.DAO;
using WelmeRel.Online;
using WelmeRel.Online.Net;
using Privitix.Message;
using Privitix.Nmea;
using WelmeRel.Online.Net.Command;
using Privitix.Reflection;

namespace WelmeRel.Online.Net.Direct
{
	public class ScriptDirectConnection : NmeaConnection
	{
		/// <summary>
		/// Shared by all instances; Interlocked.Increment gives each new connection a distinct
		/// value. The counter starts at 1, so the first connection's address is "2".
		/// </summary>
		private static long _lngClientAddress = 1;
		private string _strClientAddress = null;

		public ScriptDirectConnection() : base()
		{
			_strClientAddress = System.Threading.Interlocked.Increment(
				ref _lngClientAddress).ToString();
		}

		public override string Transport
		{
			get { return "script"; }
		}

		public override string ClientAddress
		{
			get { return _strClientAddress; }
		}

		protected override Protocol CreateProtocol()
		{
			return new ScriptDirectProtocol(this); 
		}

		public override bool Equals(object obj)
		{
			// Comparing with an int matches the logged-in user's ID, and gives false while no user
			// is set.
			if(obj is int)
				return GateUser != null ? GateUser.ID == (int)obj : false;
			else
				return base.Equals(obj);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		#region NmeaConnection.NmeaConnectionListKey Members

		public override string NmeaConnectionListKey
		{
			// Throws if GateUser is still null, so the connection must be authenticated before it
			// is keyed.
			get { return GateUser.ID.ToString(); }
		}

		#endregion

		public override void Start()
		{

		}

		protected override void DoProtocolToDevice(byte[] arrData)
		{
		}
	}
}
