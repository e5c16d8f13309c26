/*
 * Reads the installed, non-deleted rows of the deploy_package table and yields each one as a
 * SlimDeployPackageBag. GetInstalledPackages sets the SQL that GetSqlCommand hands to the base
 * reader, then enumerates through an iterator, so the query runs only when the result is iterated.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Privitix.DAO;

namespace WelmeRel.Online.License.DAO
{
	public class SlimDeployPackageReaderDAOSQL : DAOReaderBase
	{
		private string m_strSQL = null;

		protected override string GetSqlCommand()
		{
			return m_strSQL;
		}

		/// <summary>
		/// Queries the database and gets the installed deploy packages
		/// </summary>
		public IEnumerable<SlimDeployPackageBag> GetInstalledPackages()
		{
			m_strSQL = "SELECT * FROM deploy_package WHERE install_status <> 0 AND deleted = 0;";

			return m_ExecuteReader();
		}

		private IEnumerable<SlimDeployPackageBag> m_ExecuteReader()
		{
			foreach (IDataReader reader in Execute())
			{
				// The Version constructor throws if package_version is not a parsable version
				// string such as "1.2.3".
				yield return new SlimDeployPackageBag(
					GetString("name"),
					GetString("namespace"),
					GetString("category"),
					new Version(GetString("package_version"))
				);
			}
		}
	}
}
