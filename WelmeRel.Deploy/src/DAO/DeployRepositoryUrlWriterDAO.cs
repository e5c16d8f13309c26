/*
 * Keeps the list of deploy repository URLs in the deploy_repository_url table. Saving adds a row
 * only when the exact URL is not already present, deleting removes it, and reading returns every
 * stored URL. Each method fills the base table with its own query before acting on it.
 */
using System.Collections.Generic;
using NLog;
using Privitix.DAO;
using System.Data;

namespace WelmeRel.Deploy.DAO
{
    public class DeployRepositoryUrlWriterDAO : DAOBase
    {
        static private Logger m_nlog = LogManager.GetCurrentClassLogger();

        public DeployRepositoryUrlWriterDAO() :
            base("deploy_repository_url")
        {
            base.DataSet.Tables["deploy_repository_url"].Columns["deploy_repository_url_id"].AutoIncrement = true;
            base.DataSet.Tables["deploy_repository_url"].Columns["deploy_repository_url_id"].AutoIncrementSeed = -1;
            base.DataSet.Tables["deploy_repository_url"].Columns["deploy_repository_url_id"].AutoIncrementStep = -1;
        }

        /// <summary>
        /// Saving the same URL again leaves a single row.
        /// </summary>
        public void SaveDeployRepositoryUrl(string strRepositoryUrl)
        {
            Fill("SELECT * FROM deploy_repository_url WHERE repository_url = '" + DAOBase.EscapeString(strRepositoryUrl) + "'");
            
            if (IsBaseEmpty)
            {
                DataRow dr = base.BaseTable.NewRow();
                // The stored value is the unescaped URL, which is what the lookup compares against.
                base.SetString(dr, "repository_url", strRepositoryUrl);
                base.BaseTable.Rows.Add(dr);
                Update();
            }
        }

        public void DeleteDeployRepositoryUrl(string strRepositoryUrl)
        {
            Fill("SELECT * FROM deploy_repository_url WHERE repository_url = '" + DAOBase.EscapeString(strRepositoryUrl) + "'");
            // Deletes only when exactly one row matches; with no match, or with several, nothing
            // is removed.
            if (base.BaseTable.Rows.Count == 1)
            {
                base.BaseTable.Rows[0].Delete();
                Update();
            }
        }

        public List<string> GetDeployRepositoryUrls()
        {
            List<string> lstRepositoryUrls = new List<string>();

            // Reads all rows with no filter, ordering or de-duplication. An empty table gives an
            // empty list.
            Fill("SELECT * FROM deploy_repository_url");

            foreach (DataRow dataRow in base.BaseTable.Rows)
            {
                // Returned as stored.
                lstRepositoryUrls.Add(GetString("repository_url", dataRow));
            }

            return lstRepositoryUrls;
        }
    }
}
