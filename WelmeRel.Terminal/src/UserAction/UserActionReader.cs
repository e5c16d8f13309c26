/*
 * Reads stored user actions by forwarding each query to a UserActionReaderDAO created in the
 * constructor; it adds no filtering or caching of its own.
 */
using System;
using System.Collections.Generic;
using Privitix.DAO;
using WelmeRel.Terminal.UserAction.DAO;

namespace WelmeRel.Terminal.UserAction
{
    public class UserActionReader: BOReaderBase
    {
        public UserActionReader()
        {
            base.DaoBaseObject = new UserActionReaderDAO();
        }

        protected UserActionReaderDAO DAO
        {
            get { return (UserActionReaderDAO)base.DaoBaseObject; }
        }

        /// <summary>
        /// Get all UserActionBag objects
        /// </summary>
        public IEnumerable<UserActionBag> GetAll()
        {
            return this.DAO.GetAll();
        }

        /// <summary>
        /// All six criteria go to the DAO unchanged; how empty or default values are treated is
        /// left to the DAO.
        /// </summary>
        public IEnumerable<UserActionBag> GetFiltered(int iUserID, int iApplicationID, string strCategory, string strMessage, DateTime dtStart, DateTime dtEnd)
        {
            return this.DAO.GetFiltered(iUserID, iApplicationID, strCategory, strMessage, dtStart, dtEnd);
        }


        /// <summary>
        /// The categories are the strings that handlers set, such as Devices, Events or Deploy.
        /// </summary>
        public IEnumerable<string> GetCategories()
        {
            return this.DAO.GetCategories();
        }
    }
}
