using System;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace Privitix.Tests
{
	[Collection("Database")]
	public class SchemaInstallTests
	{
		/// <summary>Every table the packages' scripts create is there, and each module is recorded in table version.</summary>
		[Fact]
		public void PackageManagerInstallsEveryModuleOfThePackages()
		{
			int iExpected = 0;
			foreach (string strFile in System.IO.Directory.GetFiles(TestDatabase.PackagesPath, "*.MySQL.sql"))
			{
				iExpected += Regex.Matches(File.ReadAllText(strFile), @"^\s*CREATE TABLE", RegexOptions.Multiline | RegexOptions.IgnoreCase).Count;
			}
			long lTables = Convert.ToInt64(TestDatabase.Scalar("SELECT COUNT(*) FROM information_schema.tables WHERE table_schema = DATABASE() AND table_name <> 'version'"));
			Assert.Equal(iExpected, lTables);
			int iModules = System.IO.Directory.GetFiles(TestDatabase.PackagesPath, "*.Module.xml").Length;
			Assert.Equal((long)iModules, Convert.ToInt64(TestDatabase.Scalar("SELECT COUNT(*) FROM version")));
		}
	}
}
