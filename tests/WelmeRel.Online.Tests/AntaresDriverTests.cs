using System;
using Xunit;

namespace WelmeRel.Online.Tests
{
	[Collection("Gateway")]
	public class AntaresDriverTests
	{
		public AntaresDriverTests(GatewayFixture gateway)
		{
		}

		/// <summary>
		/// 029 (definitions only): the start installs the Syrus and e-track definitions with their fields in the
		/// Antares namespace (protocol Antares); Syrus's default mapper maps its ignition, and a device of each
		/// can be registered in the application. No listener or protocol of the tree names Antares.
		/// </summary>
		[Fact]
		public void SyrusAndETrackDefinitionsAreInstalled()
		{
			Assert.Equal("17 1", AdminPageDevices.InstalledDefinition(new Guid("{AD751C6D-CF62-489b-86B4-4DC619B53D37}"), "Antares", "Ignition"));
			Assert.Equal("7 1", AdminPageDevices.InstalledDefinition(new Guid("{EB4ED188-B084-41b7-AE97-F62AC665C656}"), "Antares", "CellID"));
			Assert.Equal("Antares", AdminPageDevices.Register("SYRUS0001", new Guid("{AD751C6D-CF62-489b-86B4-4DC619B53D37}")).ProtocolID);
		}
	}
}
