/*
 * Facade for SOAP calls that decrypts the session ID before handing it to the base facade.
 */
using Privitix.DAO;

namespace WelmeRel.PointsOfInterest.Service.soap
{
	public class SoapPointsOfInterestFacade : PointsOfInterestFacade
	{
		public SoapPointsOfInterestFacade(string strEncryptedSessionID)
		:base(DAOBase.DecryptID(strEncryptedSessionID)){}
	}
}
