using System.Collections.Generic;
namespace Privitix.Localization
{
using Privitix.Directory;
using Privitix.DAO;

	/// <summary>The BO read class for reporting modules.</summary>
	public class ReportModuleReader : BOReaderBase
	{
		/// <summary>Accesses the DAO for report modules.</summary>
        public ReportModuleReader()
		{
            // The reader depends on the DAO factory supplying a ReportModuleReaderDAO; DAO casts
            // to that type and throws if another object is set.
            DaoBaseObject = Localization.DAO.LocalizationDAOFactory.GetDAOFactory().GetReportsReaderDAO();
		}

		public Privitix.Localization.DAO.ReportModuleReaderDAO DAO
		{
			get
			{
                return (Privitix.Localization.DAO.ReportModuleReaderDAO)DaoBaseObject;
			}
		}

		/// <summary>
		/// Returns all the report definition names for a given application ID.
		/// </summary>
		public IEnumerable<string> GetReportDefinitionByApplication (int iAppID)
		{
			return this.DAO.GetReportDefinitionByApplication (iAppID);
		}
	}
}
