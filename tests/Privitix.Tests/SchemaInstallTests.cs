using System;
using System.IO;
using System.Text.RegularExpressions;
using Privitix.Install.DB;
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
			// Each line that starts with CREATE TABLE in any MySQL script counts as one table, so
			// a script that creates the same table twice would make the expected count too high.
			foreach (string strFile in System.IO.Directory.GetFiles(TestDatabase.PackagesPath, "*.MySQL.sql"))
			{
				iExpected += Regex.Matches(File.ReadAllText(strFile), @"^\s*CREATE TABLE", RegexOptions.Multiline | RegexOptions.IgnoreCase).Count;
			}
			// The version table is left out of the count, so the scripts' CREATE TABLE lines must
			// account for every other table in the schema.
			long lTables = Convert.ToInt64(TestDatabase.Scalar("SELECT COUNT(*) FROM information_schema.tables WHERE table_schema = DATABASE() AND table_name <> 'version'"));
			Assert.Equal(iExpected, lTables);
			int iModules = System.IO.Directory.GetFiles(TestDatabase.PackagesPath, "*.Module.xml").Length;
			// One row in version is expected for each Module.xml file in the packages folder.
			Assert.Equal((long)iModules, Convert.ToInt64(TestDatabase.Scalar("SELECT COUNT(*) FROM version")));
		}

		/// <summary>A module whose Dependency element begins with an XML comment still checks its dependencies.</summary>
		[Fact]
		public void ModuleWithACommentBeforeItsDependencyIsChecked()
		{
			// The XML comment sits inside Dependency ahead of the Module element, so the
			// dependency check has to skip it to reach the Module element.
			string strFile = WriteModule("Commented", "<!-- needs the core -->" + ModuleXml("Privitix"));
			Assert.True(new Module(strFile, false, "MySQL").CheckDependencies());
		}

		/// <summary>A package of two base modules and a module on the second one has its dependencies met.</summary>
		[Fact]
		public void PackageWithTwoBaseModulesMeetsItsDependencies()
		{
			WriteModule("BaseA", null);
			WriteModule("BaseB", null);
			// OnB depends on BaseB, the second base module, so its dependency is met only if the
			// check looks past BaseA.
			WriteModule("OnB", ModuleXml("BaseB"));
			string strPackage = Path.Combine(Path.GetTempPath(), "SchemaInstallTests.Package.xml");
			// The FilePath entries are bare names of the files that WriteModule puts in the same
			// temp folder as this package.
			File.WriteAllText(strPackage, "<Privitix.Install.Package><Package Name=\"SchemaInstallTests\"><Module>" +
				"<FilePath>SchemaInstallTests.BaseA.Module.xml</FilePath><FilePath>SchemaInstallTests.BaseB.Module.xml</FilePath>" +
				"<FilePath>SchemaInstallTests.OnB.Module.xml</FilePath></Module></Package></Privitix.Install.Package>");
			Assert.True(new Package(strPackage, "MySQL").CheckDependencies());
		}

		/// <summary>
		/// Writes to a fixed name in the temp folder, so each run overwrites the file; a null
		/// dependency leaves out the Dependency element.
		/// </summary>
		private static string WriteModule(string strName, string strDependency)
		{
			string strFile = Path.Combine(Path.GetTempPath(), "SchemaInstallTests." + strName + ".Module.xml");
			File.WriteAllText(strFile, "<Privitix.Install.Module><Install>" + ModuleXml(strName) + "</Install>" +
				(strDependency == null ? "" : "<Dependency>" + strDependency + "</Dependency>") + "</Privitix.Install.Module>");
			return strFile;
		}

		private static string ModuleXml(string strName)
		{
			// Every module written here has version 1.0.0.0.
			return "<Module Name=\"" + strName + "\"><Version><Major>1</Major><Minor>0</Minor><Build>0</Build><Revision>0</Revision></Version></Module>";
		}
	}
}
