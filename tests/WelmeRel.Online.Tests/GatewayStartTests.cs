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
	}
}
