/*
 * Lets SOAP callers build a GeocoderFacade from an encrypted session ID, which is decrypted and
 * handed straight to the base constructor.
 */
using WelmeRel.Online.Services.Geo;

namespace WelmeRel.Directory.Service.soap
{
    public class SoapGeocoderFacade : WelmeRel.Online.Services.Geo.GeocoderFacade
    {
        // constructor
        public SoapGeocoderFacade(string strEncryptedSessionID): 
            base(Privitix.DAO.DAOBase.DecryptID(strEncryptedSessionID))
        { }
    }
}
