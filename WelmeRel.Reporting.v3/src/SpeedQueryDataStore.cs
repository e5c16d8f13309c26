/*
 * Forwards table creation, row insertion, clearing, dropping, cleanup and update calls to a
 * SpeedQueryDataStoreDAO. The DAO is fetched from the reporting DAO factory on first use and kept
 * for the instance's lifetime, so every call on one instance reaches the same DAO.
 */
using System;
using System.Collections.Generic;
using System.Data;
using WelmeRel.Reporting.v3.DAO;

namespace WelmeRel.Reporting.v3
{
    public class SpeedQueryDataStore
    {
        private SpeedQueryDataStoreDAO m_dao;

        public SpeedQueryDataStore()
        {
        }

        /// <summary>
        /// Created on first access, so constructing the store touches no DAO.
        /// </summary>
        protected SpeedQueryDataStoreDAO DAO
        {
            get
            {
                if (m_dao == null)
                {
                    m_dao = ReportingDAOFactory.GetDAOFactory().GetSpeedQueryStoreDAO();
                }

                return m_dao;
            }
        }

        public void ClearTable(
            string strQueryName,
            int iVersion,
            int iApplicationID,
            DateTime dtPeriodStart,
            DateTime dtPeriodEnd,
            int iUserID)
        {
            DAO.ClearTable(
                strQueryName,
                iVersion,
                iApplicationID,
                dtPeriodStart,
                dtPeriodEnd,
                iUserID);
        }

        public void DropTable(
            string strQueryName,
            int iVersion)
        {
            DAO.DropTable(strQueryName, iVersion);
        }

        public void CreateTable(
            string strQueryName,
            int iVersion,
            List<DbColumn> defaultColumns,
            IEnumerable<DbColumn> queryColumns,
            List<Index> indexes)
        {
            DAO.CreateTable(strQueryName, iVersion, defaultColumns, queryColumns, indexes);
        }

        public void AddRows(DataTable table)
        {
            DAO.AddRows(table);
        }

        /// <summary>
        /// Returns the DAO's result unchanged.
        /// </summary>
        public int Cleanup(
            string strQueryName,
            int iVersion,
            int iApplicationID,
            DateTime dtOlderThan,
            int iCount)
        {
            return DAO.Cleanup(
                strQueryName,
                iVersion,
                iApplicationID,
                dtOlderThan,
                iCount);
        }

        /// <summary>
        /// Goes to the same DAO the earlier calls on this instance used.
        /// </summary>
        public void Update()
        {
            DAO.Update();
        }
    }
}
