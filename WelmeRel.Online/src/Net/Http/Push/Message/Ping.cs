/*
 * A field-less push message whose only serialized value is Type "ping"; its ID is zero and it uses
 * the shared broadcast route.
 */
using System;
using Privitix.Serialization;

namespace WelmeRel.Online.Net.Http.Push.Message
{
	[Serialize]
	internal struct Ping : IPushMessage
	{
		private static readonly string _name = "ping";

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

		public Route Route
		{
			get
			{
				return WelmeRel.Online.Net.Http.Push.Route.CreateBroadcasRoute();
			}
		}
		#endregion
	}
}
