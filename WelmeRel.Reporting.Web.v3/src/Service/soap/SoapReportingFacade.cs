/*
 * Reporting facade for SOAP callers; the constructor decrypts the encrypted session ID once, and
 * GetSessionID returns that stored value.
 */
using System.Data.SqlClient;
using System.Web;
using System.Web.Caching;

using WelmeRel.Reporting.v3;
using WelmeRel.Reporting.v3.Rendering;

using Privitix.Directory;

namespace WelmeRel.Reporting.Web.v3.Service.soap
{
	public class SoapReportingFacade : ReportingFacade
	{
		public SoapReportingFacade(string strEncryptedSessionID)
		{
            m_iSessionID = Privitix.DAO.DAOBase.DecryptID (strEncryptedSessionID);
		}

		protected override int GetSessionID
		{
			get
			{
				return m_iSessionID;
			}
		}

		int m_iSessionID;
	}
}
