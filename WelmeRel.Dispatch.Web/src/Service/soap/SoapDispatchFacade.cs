/*
 * Supplies the dispatch facade with a session ID decrypted once at construction from the given
 * string and then kept fixed.
 */
using Privitix.DAO;
using Privitix.Web.Services;

namespace WelmeRel.Dispatch.Web.Service.soap
{
	public class SoapDispatchFacade : DispatchFacade
	{
		private int m_iSessionID;

		public SoapDispatchFacade(string strEncryptedSessionID)
		{
			m_iSessionID = DAOBase.DecryptID(strEncryptedSessionID);
		}

		protected override int GetSessionID
		{
			get
			{
				return m_iSessionID;
			}
		}
	}
}
