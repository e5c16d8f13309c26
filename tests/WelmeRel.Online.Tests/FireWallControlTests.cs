using System;
using System.Threading;
using Privitix.Directory;
using WelmeRel.Net.Service;
using Xunit;

namespace WelmeRel.Online.Tests
{
	[Collection("Gateway")]
	public class FireWallControlTests
	{
		public FireWallControlTests(GatewayFixture gateway)
		{
		}

		/// <summary>
		/// The firewall control (016): the Net service's firewall calls (057) send _FireWallCMD to the gateway, which answers with the
		/// queue item: the support check records "false" (no Windows Firewall under Mono).
		/// </summary>
		[Fact]
		public void FirewallControlIsReportedUnsupported()
		{
			Facade facade = new Facade();
			long lCheck = Convert.ToInt64(facade.SupportsFirewallControl(SiteAdminUser.ApplicationID).ObjSerialize);
			Assert.Equal("2 false", ItemState(lCheck));
		}

		/// <summary>Delivery status and custom state of the queue item once it is no longer queued.</summary>
		private static string ItemState(long lItemID)
		{
			string strSql = "SELECT CONCAT(delivery_status, ' ', COALESCE(custom_state, '')) FROM cmd_queue_item WHERE cmd_queue_item_id = " + lItemID;
			for (int i = 0; i < 60 && !(GatewayFixture.Scalar(strSql) is string && !((string)GatewayFixture.Scalar(strSql)).StartsWith("1")); i++)
			{
				Thread.Sleep(500);
			}
			return (string)GatewayFixture.Scalar(strSql);
		}

		/// <summary>The Net service's facade in the SiteAdmin administrator's session.</summary>
		private class Facade : NetFacade
		{
			private readonly Session m_session = SiteAdminUser.Login();

			protected override int GetSessionID
			{
				get { return m_session.ID; }
			}
		}
	}
}
