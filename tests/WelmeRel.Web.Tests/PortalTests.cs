using System;
using System.Collections.Generic;
using System.Threading;
using Privitix.Nmea;
using Xunit;

namespace WelmeRel.Web.Tests
{
	[Collection("Site")]
	public class PortalTests
	{
		private readonly SiteFixture m_site;

		public PortalTests(SiteFixture site)
		{
			m_site = site;
		}

		/// <summary>
		/// W5: the portal's Index.aspx logs a user in through 098's LoginControl: a wrong password stays on the page
		/// with the control's error, the right one goes on to AppGateway.aspx with the session cookie.
		/// </summary>
		[Fact]
		public void PortalLoginRefusesAWrongPasswordAndReachesTheAppGateway()
		{
			string strUsername = SiteUser.User.Username;
			SiteClient client = new SiteClient();
			client.Get("Index.aspx");
			client.PostBack(Login(strUsername, "wrong"));
			Assert.EndsWith("/Index.aspx", client.Url);
			Assert.False(string.IsNullOrEmpty(client.Text("LoginControl_LabelError")));

			client.PostBack(Login(strUsername, SiteUser.PASSWORD));
			Assert.True(string.Join(" ", client.Visited).Contains("/AppGateway.aspx"), client.Text("LoginControl_LabelError") + " " + client.Url);
		}

		/// <summary>
		/// G4: a device reports over HTTP to AspxListener.aspx (061's WelmeRelAspxConnection): the page logs in to the
		/// gateway with the device user's credentials and the position is stored in the user's track.
		/// </summary>
		[Fact]
		public void AspxListenerStoresADevicesReport()
		{
			int iUserID = SiteUser.User.ID;
			SiteClient client = new SiteClient();
			client.Get("AspxListener.aspx?username=" + SiteUser.USERNAME + "&pw=" + Uri.EscapeDataString(FRLIN.InvertString(SiteUser.PASSWORD)) +
				"&lat=57.7089&lon=11.9746&speed=5&course=180");
			Assert.StartsWith("OK", client.Html);

			string strTrackSql = "SELECT COUNT(*) FROM track_data_v6 d JOIN track_info i ON i.track_info_id = d.track_info_id WHERE i.owner_id = ? " +
				"AND ROUND(d.latitude / 10000000, 4) = 57.7089 AND ROUND(d.longitude / 10000000, 4) = 11.9746";
			for (int i = 0; i < 60 && Convert.ToInt64(SiteFixture.Scalar(strTrackSql, iUserID)) == 0; i++)
			{
				Thread.Sleep(500);
			}
			Assert.Equal(1L, Convert.ToInt64(SiteFixture.Scalar(strTrackSql, iUserID)));
		}

		/// <summary>
		/// The service and the site side by side: the service's mirrored changes reach the site's Services/System.ashx
		/// through the front (no failed propagation in the service's start log).
		/// </summary>
		[Fact]
		public void ServiceMirrorsToTheSitesSystemHandler()
		{
			Assert.DoesNotContain("Failed to propagate", m_site.ServiceLog);
		}

		private static Dictionary<string, string> Login(string strUsername, string strPassword)
		{
			return new Dictionary<string, string>
			{
				{ "LoginControl$TextBoxUsername", strUsername },
				{ "LoginControl$TextBoxPassword", strPassword },
				{ "LoginControl$btnLogin", "Login" },
			};
		}
	}
}
