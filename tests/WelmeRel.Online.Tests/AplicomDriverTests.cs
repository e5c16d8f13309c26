using System;
using Xunit;

namespace WelmeRel.Online.Tests
{
	[Collection("Gateway")]
	public class AplicomDriverTests
	{
		public AplicomDriverTests(GatewayFixture gateway)
		{
		}

		/// <summary>
		/// 030 (definitions only): the start installs the A1 and A9 definitions with the D-protocol fields in the
		/// Aplicom namespace (protocol Aplicom), their default mappers map IGN to the server's ignition, and a device
		/// can be registered in the application. No listener or protocol of the tree names Aplicom.
		/// </summary>
		[Fact]
		public void A1AndA9DefinitionsAreInstalled()
		{
			Assert.Equal("40 1", AdminPageDevices.InstalledDefinition(new Guid("{53ACBAAC-F125-464E-8A49-959A6BFACEEE}"), "Aplicom", "Ignition"));
			Assert.Equal("40 1", AdminPageDevices.InstalledDefinition(new Guid("{532A3F54-1DAF-403A-90BE-216711AFAAFC}"), "Aplicom", "Ignition"));
			Assert.Equal("Aplicom", AdminPageDevices.Register("APLICOM0001", new Guid("{532A3F54-1DAF-403A-90BE-216711AFAAFC}")).ProtocolID);
		}
	}
}
