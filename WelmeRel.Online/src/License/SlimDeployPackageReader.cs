/*
 * Business-layer reader that binds a SlimDeployPackageReaderDAOSQL in its constructor and passes
 * GetInstalledPackages straight to it, so results stream lazily from the DAO's query.
 */
using Privitix.DAO;
using WelmeRel.Online.License.DAO;
using System.Collections.Generic;

namespace WelmeRel.Online.License
{
	public class SlimDeployPackageReader : BOReaderBase
	{
		public SlimDeployPackageReader()
		{
			DaoBaseObject = new SlimDeployPackageReaderDAOSQL();
		}

		protected virtual SlimDeployPackageReaderDAOSQL DAO
		{
			get { return (SlimDeployPackageReaderDAOSQL)DaoBaseObject; }
		}

		/// <summary>
		/// Get the installed deploy packages.
		/// </summary>
		public IEnumerable<SlimDeployPackageBag> GetInstalledPackages()
		{
			return DAO.GetInstalledPackages();
		}
	}
}
