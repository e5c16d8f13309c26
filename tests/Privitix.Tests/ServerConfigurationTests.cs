using System;
using System.IO;
using Privitix.Configuration;
using Xunit;

namespace Privitix.Tests
{
	public class ServerConfigurationTests
	{
		/// <summary>The service and the web site share one installation root: the parent of the program's folder.</summary>
		[Fact]
		public void FoldersHangOffTheParentOfTheBaseDirectory()
		{
			string strRoot = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Parent.FullName;
			Assert.Equal(strRoot, ServerConfiguration.InstallationRootAbsolutePath);
			Assert.Equal(strRoot + @"\IIS\Packages", ServerConfiguration.PackagesAbsolutePath);
			Assert.Equal(strRoot + @"\Privitix NMEA Service", ServerConfiguration.NMEAServiceAbsolutePath);
		}
	}
}
