using System;
using System.Net.Sockets;
using Xunit;

namespace WelmeRel.Online.Tests
{
	[Collection("Gateway")]
	public class GatewayStartTests
	{
		private readonly GatewayFixture m_gateway;

		public GatewayStartTests(GatewayFixture gateway)
		{
			m_gateway = gateway;
		}

		/// <summary>
		/// The start installs the schema, creates the system users, registers the plug-in types of the DLLs beside
		/// it and opens the server's own TCP listener.
		/// </summary>
		[Fact]
		public void StartRegistersTypesCreatesSystemUsersAndListens()
		{
			Assert.True(m_gateway.Application.IsStarted);
			Assert.Equal(1L, Convert.ToInt64(GatewayFixture.Scalar("SELECT COUNT(*) FROM users WHERE username = '_SYSTEM'")));
			Assert.True(Convert.ToInt64(GatewayFixture.Scalar("SELECT COUNT(*) FROM loadable_type WHERE type_name = 'WelmeRel.Online.Net.Tcp.WelmeRelTcpListener'")) == 1);
			Assert.True(Convert.ToInt64(GatewayFixture.Scalar("SELECT COUNT(*) FROM device_def")) > 0);
			using (TcpClient client = new TcpClient())
			{
				client.Connect("127.0.0.1", 30175);
				Assert.True(client.Connected);
			}
		}

		/// <summary>A listener saved with a blank address, as the listeners page sends an emptied field, listens on every address.</summary>
		[Fact]
		public void ListenerSavedWithABlankAddressListensOnEveryAddress()
		{
			int iListenerID = Convert.ToInt32(GatewayFixture.Scalar("SELECT l.listener_id FROM listener l JOIN loadable_type t ON t.type_id = l.type_id WHERE t.type_name = 'WelmeRel.Robustel.RobustelTcpListener'"));
			m_gateway.Application.UnregisterListener(iListenerID);
			try
			{
				m_gateway.Application.UpdateListener(new WelmeRel.Online.Net.NmeaListenerBag(iListenerID, false, "", GatewayFixture.ROBUSTEL_PORT, 0, null));
			}
			finally
			{
				m_gateway.Application.RegisterListener(iListenerID);
			}
			Assert.Equal("0.0.0.0", GatewayFixture.Scalar("SELECT server_address FROM listener WHERE listener_id = ?", iListenerID));
		}
	}
}
