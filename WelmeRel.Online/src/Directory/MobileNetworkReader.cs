/*
 * Reads mobile network settings through the DAO that the GateDAOFactory supplies; each method
 * passes its argument straight to that DAO and returns its sequence of MobileNetworkBag values or
 * country names.
 */
using System.Collections.Generic;
using Privitix.DAO;
using WelmeRel.Online.DAO;
using WelmeRel.Online.Directory.DAO;

namespace WelmeRel.Online.Directory
{
    public class MobileNetworkReader : BOReaderBase
    {
        #region constructor

        public MobileNetworkReader()
        {
            DaoBaseObject = GateDAOFactory.GetDAOFactory().GetMobileNetworkReaderDAO();
        }

        /// <summary>
        /// Virtual so a subclass can supply another DAO; the base version casts DaoBaseObject and
        /// throws InvalidCastException if it is not a MobileNetworkReaderDAOSQL.
        /// </summary>
        protected virtual MobileNetworkReaderDAOSQL DAO
        {
            get { return ((MobileNetworkReaderDAOSQL)(DaoBaseObject)); }
        }

        #endregion
        #region methods

        /// <summary>
        /// Returns a sequence rather than one bag, so callers must handle zero or several matches
        /// for an id.
        /// </summary>
        public IEnumerable<MobileNetworkBag> GetByID(int iID)
        {
            return DAO.GetByID(iID);
        }

        public IEnumerable<MobileNetworkBag> GetByCountry(string strCountry)
        {
            return DAO.GetByCountry(strCountry);
        }

        public IEnumerable<MobileNetworkBag> GetByOperator(string strOperator)
        {
            return DAO.GetByOperator(strOperator);
        }
        public IEnumerable<string> GetAvailableCountries()
        {
            return DAO.GetAvailableCountries();
        }
        #endregion
    }
}
