using System;
using Privitix.Directory;
using Privitix.License;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Directory.ViewBags;
using WelmeRel.VehicleTracker;
using Xunit;

namespace WelmeRel.Online.Tests
{
	[Collection("Gateway")]
	public class LicenseTests
	{
		public LicenseTests(GatewayFixture gateway)
		{
		}

		/// <summary>
		/// Without a licence the server allows one user who needs a licence (one with _DeviceLogin). A second
		/// one, saved as the user editor saves a new user (GateUserManager.SaveUser), is refused and nothing is kept.
		/// </summary>
		[Fact]
		public void SecondUserNeedingALicenceIsRefusedWithoutLicence()
		{
			VehicleTrackerApplication app = new VehicleTrackerApplication();
			app.LoadByID(DeviceUser.Application.ID);
			// The editor saves in the session of the application's administrator.
			using (AuthenticationManager.SwitchUser(DeviceUser.User, app.ID))
			{
				GateUserManager manager = new GateUserManager();
				UserBag user = manager.LoadUser(app.ID, 0);
				user.Details.Username = "unit2";
				user.Details.Password = "Unit2Pass";
				user.Roles.Add(app.GetRoleTag("_Unit").ID.ToString());

				Assert.Throws<MaxAllowedUsersException>(() => manager.SaveUser(app, user, app.AddUser));
			}
			Assert.Equal(0L, Convert.ToInt64(GatewayFixture.Scalar("SELECT COUNT(*) FROM users WHERE username = 'unit2'")));
		}
	}
}
