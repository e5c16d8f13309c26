/*
 * Lets a client process ask the server to clear its custom field value cache. Install registers
 * this class for "Clear" events published for CustomFieldValueCache; OnEvent then opens a trusted
 * TCP connection, sends a Cache command with the Clear action, and disconnects. Load and Upgrade
 * do nothing.
 */
using System;
using System.Collections.Generic;
using Privitix.ObjectEvent;
using Privitix.Reflection;
using WelmeRel.CustomFields;

namespace WelmeRel.Online
{	
	[Loadable(Installable=true, Description="Sends command to clear custom field value cache service-side")]
	public class CustomFieldValueCacheManager : ILoadable, ISubscriber
	{
		#region ISubscriber Members

		public int ID
		{
			get { return 0; }
		}

		public virtual void OnEvent(int iSubscriberID, IPublisher sender, string strOperation, object arg)
		{
			if (strOperation == "Clear")
			{
				// Only non-service processes send the command; in the service the branch is
				// skipped.
				if (!GateApplication.IsService)
				{
					WelmeRel.Online.Net.Tcp.WelmeRelClientTrust c = new WelmeRel.Online.Net.Tcp.WelmeRelClientTrust();
					c.ConnectTrusted();

					Privitix.Nmea.Command.GenericCmd cmd = c.CmdToServer(new Privitix.Nmea.Command.Cache(new CustomFieldValueCache(), Privitix.Nmea.Command.ICacheAction.Clear, null));
					c.Disconnect();
				}
			}
		}

		#endregion

		#region ILoadable Members

		public void Load(LoadableType loadableType)
		{
		}

		public void Install(LoadableType loadableType)
		{
			ObjectEventManager eventManager = new ObjectEventManager();
			// Subscribes with ID 0, the value the ID property returns, and with the "Clear"
			// operation that OnEvent tests for.
			eventManager.Subscribe(0, typeof(CustomFieldValueCache), 0, GetType(), "Clear");
		}

		public void Upgrade(LoadableType loadableType)
		{
		}


		#endregion

		#region ILoadable Members

		public List<Type> Dependencies
		{
			get { return new List<Type>(); }
		}

		#endregion
	}
}
