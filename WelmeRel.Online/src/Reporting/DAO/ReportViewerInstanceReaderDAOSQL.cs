/*
 * Prepares the query that the base reader runs. Each Load or Get method only stores SQL text, and
 * GetSqlCommand hands that text to the base class, so one of these methods must be called first or
 * the command is null. Every row bag from the base class gets an extra application_id entry, taken
 * from the last stored application ID.
 */
using System.Data;
using System.Collections.Generic;
using Privitix.DAO;
using Privitix.Reflection;
using Privitix.Reflection.DAO;

namespace WelmeRel.Online.Reporting.DAO
{
    /// <summary>
    /// Summary description for ReportViewerInstanceReaderDAOSQL.
    /// </summary>
    public abstract class ReportViewerInstanceReaderDAOSQL : TypeInstanceReaderDAOSQL
    {
        private static readonly string TABLE_LOADABLE_TYPE = "loadable_type";
        private static readonly string TABLE_REPORT_VIEWER = "report_viewer";
        private static readonly string TABLE_APP_DEF_REPORT_VIEWER = "application_def_report_viewer";
        private static readonly string TABLE_REPORT_VIEWER_GROUPS = "report_viewer_groups";
        private static readonly string TABLE_GROUPS = "groups";

        private string m_strSQL;
        private int m_iAppID = 0;

        public ReportViewerInstanceReaderDAOSQL() : base()
        {
        }

        public virtual void LoadByApplicationDefinition(string strAppDefName)
        {
            m_strSQL = "SELECT * " +
                "FROM " + TABLE_LOADABLE_TYPE + " lt " +
                "JOIN " + TABLE_REPORT_VIEWER + " rv ON lt.type_id = rv.type_id " +
                "JOIN " + TABLE_APP_DEF_REPORT_VIEWER + "  rvad ON rvad.report_viewer_id = rv.report_viewer_id " +
                "WHERE rvad.application_def_name = '" + DAOBase.EscapeString(strAppDefName) + "'";
            m_iAppID = 0;
        }

        public virtual void LoadByApplication(int iAppId)
        {
            // WHERE 1 = 0 returns no rows, so loading by application reads nothing from the
            // database and only the ID is kept for the bags.
            m_strSQL = "SELECT * FROM " + TABLE_REPORT_VIEWER + " WHERE 1 = 0";
            m_iAppID = iAppId;
        }

        public virtual void LoadAll()
        {
            // Like GetByID, this does not reset m_iAppID, so the bags keep the application ID set
            // by an earlier LoadByApplication.
            m_strSQL = "SELECT * " +
                "FROM " + TABLE_LOADABLE_TYPE + " lt " +
                "JOIN " + TABLE_REPORT_VIEWER + " rv ON lt.type_id = rv.type_id";
        }

        public virtual void GetByID(int iID)
        {
            m_strSQL = "SELECT * FROM " + TABLE_LOADABLE_TYPE + " lt " +
                "JOIN " + TABLE_REPORT_VIEWER + " rv ON lt.type_id = rv.type_id WHERE report_viewer_id = " + iID;
        }

        protected override string GetSqlCommand()
        {
            return m_strSQL;
        }

        protected override object CreateBag(IDataReader reader)
        {
            Dictionary<string, object> dicBag = base.CreateBag(reader) as Dictionary<string, object>;
            // Added to every bag; after LoadByApplicationDefinition, for example, it is 0.
            dicBag["application_id"] = m_iAppID;

            return dicBag;
        }
    }    
} // End of namespace
