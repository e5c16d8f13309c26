using System.Collections.Generic;
using System.Text.RegularExpressions;
using WelmeRel.BuddyTracker;
using Xunit;

namespace WelmeRel.Web.Tests
{
	[Collection("Site")]
	public class BuddyTrackerTests
	{
		/// <summary>
		/// In a BuddyTracker application (SiteUser its administrator, so still one licensed user) the user logs in
		/// on BuddyTracker/Index.aspx, creates a public group on GroupBrowser.aspx, sets a position on
		/// Preferences.aspx, and the group's public page gets the member's position from GpsTracking.ashx.
		/// </summary>
		[Fact]
		public void GroupShowsItsMembersPositions()
		{
			BuddyTrackerApplication app = new BuddyTrackerApplication();
			app.Name = "Buddies";
			app.AddAdministrator(SiteUser.User);
			app.Update();

			SiteClient client = new SiteClient();
			client.Get("BuddyTracker/Index.aspx?appid=" + app.ID);
			// The posted keys are the controls' form names, which use '$'. Text looks elements up
			// by client ID, which uses '_'.
			client.PostBack(new Dictionary<string, string>
			{
				{ "LoginControl$TextBoxUsername", SiteUser.USERNAME },
				{ "LoginControl$TextBoxPassword", SiteUser.PASSWORD },
				{ "LoginControl$btnLogin", "Login" },
			});
			// A login that succeeds leads to Home.aspx.
			Assert.Contains("/BuddyTracker/Home.aspx", client.Url);

			client.Get("BuddyTracker/GroupBrowser.aspx");
			client.PostBack(new Dictionary<string, string>
			{
				{ "ctl00$ContentPlaceHolderMain$TextBoxGroupName", "Hikers" },
				{ "ctl00$ContentPlaceHolderMain$TextBoxDescription", "Weekend walks" },
				{ "ctl00$ContentPlaceHolderMain$GroupVisibility", "RadioButtonPublic" },
				{ "ctl00$ContentPlaceHolderMain$ButtonCreateGroup", "Create" },
			});
			string strPublicGroup = client.Text("ctl00_ContentPlaceHolderMain_FormViewGroupInfo_HyperLinkGroupURL");
			// The public link is made of the site's base URL, the appid and the group name.
			Assert.Equal(SiteFixture.BASE_URL + "/BuddyTracker/PublicGroup.aspx?appid=" + app.ID + "&groupname=Hikers", strPublicGroup);

			client.Get("BuddyTracker/Preferences.aspx");
			client.PostBack(new Dictionary<string, string>
			{
				{ "ctl00$ContentPlaceHolderMain$tbNewLat", "59.3293" },
				{ "ctl00$ContentPlaceHolderMain$tbNewLon", "18.0686" },
				{ "ctl00$ContentPlaceHolderMain$ButtonChangeClickPosition", "Change" },
			});
			Assert.Equal("The position was updated.", client.Text("ctl00_ContentPlaceHolderMain_LabelClickPositionMessage"));

			client.Get(strPublicGroup);
			Assert.Equal("Hikers", client.Text("lblGroupName"));
			string strUsers = client.Post("Services/GpsTracking.ashx", "application/json",
				"{\"id\":1,\"method\":\"getUsersInGroup\",\"params\":{\"appId\":" + app.ID + ",\"groupName\":\"Hikers\"}}", strPublicGroup);
			// The Username has to come before Position, with Longitude listed before Latitude. The
			// '.' in the pattern does not match line breaks.
			Assert.Matches("\"Username\":\"" + SiteUser.USERNAME + "\".*\"Position\":\\{\"Longitude\":18.0686,\"Latitude\":59.3293", strUsers);
		}
	}
}
