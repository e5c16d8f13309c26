/*
 * Read-only query front end for applications. Each method forwards to the reader DAO that the
 * constructor gets from the factory and returns ApplicationBag results. Paging is given as a start
 * index and a count, and the predicate overload of GetAll filters one fetched page in memory.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Privitix.DAO;
using Privitix.Directory.Security;
using Privitix.Directory.DAO;

namespace Privitix.Directory
{
	/// <summary>
	/// Application reader object.
	/// </summary>
	public class ApplicationReader: BOReaderBase
	{
        public ApplicationReader() {
            DaoBaseObject = Privitix.Directory.DAO.DirDAOFactory.GetDAOFactory().GetApplicationReaderDAO();
        }

		public virtual IEnumerable<ApplicationBag> QueryWithMatch(string strQuery, bool bTemplates, int iIndex, int iCount)
		{
			return DAO.QueryWithMatch(strQuery, bTemplates, iIndex, iCount);
		}

		public virtual IEnumerable<ApplicationBag> GetAll(int iIndex, int iCount)
		{
			return DAO.GetAll(iIndex, iCount);
		}

        /// <summary>
        /// Filtering happens after paging, so a page of iCount rows can yield fewer matches. The
        /// page is fetched through a new ApplicationReader, not this instance, and the iterator is
        /// lazy, so nothing is queried until it is enumerated.
        /// </summary>
        public virtual IEnumerable<ApplicationBag> GetAll(int iIndex, int iCount, Predicate<ApplicationBag> match)
        {
            ApplicationReader reader = new ApplicationReader();

            foreach (ApplicationBag data in reader.GetAll(iIndex, iCount))
                if (match(data))
                    yield return data;
        }

        public virtual IEnumerable<int> GetRemovedIDs()
        {
            return DAO.GetRemovedIDs();
        }

        public virtual IEnumerable<ApplicationBag> GetTemplates(string strType)
		{
            return DAO.GetTemplates(strType);
		}

        /// <summary>
        /// Get all literal Applications privileges not via groups
        /// User ID
        /// </summary>
        /// <param name="iUserID">User id</param>
        /// <returns>application collection</returns>
        public virtual IEnumerable<ApplicationBag> GetApplicationsByUserWithPrivileges(int iUserID)
        {
            // Passes a null privilege on to the DAO.
            return GetApplicationsByUserWithPrivileges(iUserID, null);
        }

        /// <summary>
        /// Get all literal Applications privileges not via groups
        /// User ID
        /// </summary>
        /// <param name="iUserID">User id</param>
        /// <returns>application collection</returns>
        public IEnumerable<ApplicationBag> GetApplicationsByUserWithPrivileges(int iUserID, string strPrivilege)
        {
            return DAO.GetApplicationsByUserWithPrivileges(iUserID, strPrivilege);
        }

        public virtual IEnumerable<ApplicationBag> GetApplicationsByUser(int iUserID)
        {
            return DAO.GetApplicationsByUser(iUserID);
        }

       

        public virtual IEnumerable<ApplicationBag> GetByBOType(string strBOType)
        {
            return DAO.GetByBOType(strBOType);
        }

        #region DAO Property
        /// <summary>
        /// Casts the stored DAO on each access; a DaoBaseObject of any other type throws
        /// InvalidCastException on first use.
        /// </summary>
        protected virtual ApplicationReaderDAOSQL DAO
        {
            get { return (ApplicationReaderDAOSQL)DaoBaseObject; }
        }
        #endregion
    }
}
