/*
 * A push message that reports a connection's state and ID. It serializes Type "connInfo", State
 * and ConnId; its ID is always zero and it uses the shared broadcast route.
 */
using System;
using Privitix.Serialization;


namespace WelmeRel.Online.Net.Http.Push.Message
{
	[Serialize]
	internal struct ConnectionInfo : IPushMessage
	{
		private static readonly string _name = "connInfo";
		private string _state;
		private string _connId;

		public ConnectionInfo(string state, string connId)
		{
			_state = state;
			_connId = connId;
		}


		#region IPushMessage Members

		public long ID
		{
			get { return 0; }
		}

		[Serialize()]
		public string Type
		{
			get
			{
				return _name;
			}
		}

		/// <summary>
		/// is the connection open or closed?
		/// </summary>
		[Serialize()]
		public string State
		{
			get
			{
				return _state;
			}
		}

		[Serialize()]
		public string ConnId
		{
			get
			{
				return _connId;
			}
		}

		public Route Route
		{
			get
			{
				return Route.CreateBroadcasRoute();
			}
		}
		#endregion
	}
}
