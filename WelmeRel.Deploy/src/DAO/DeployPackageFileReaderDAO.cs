/*
 * Loads deploy package file rows, joined through a link table to their destination rows, and turns
 * them into DeployPackageFileBag objects, either for a list of IDs or for one ID. Each public
 * method writes its query into m_strSQL and then calls m_Execute, which iterates the base reader.
 * GetSqlCommand hands the stored text back to the base class, so the field must be set before each
 * execution. Because the joins can return several rows per file, m_Execute keeps only the first
 * row seen for each file ID.
 */
using System;
using System.Collections.Generic;
using Privitix.DAO;
using System.Data;

namespace WelmeRel.Deploy.DAO
{
    public class DeployPackageFileReaderDAO : DAOReaderBase
    {
        /// <summary>
        /// Query text for the next execution; it is shared between the public methods and
        /// GetSqlCommand and is overwritten on every call.
        /// </summary>
        private string m_strSQL = null;

        public DeployPackageFileReaderDAO() { }

        
        /// <summary>
        /// Returns a List of DeployPackageFile matching the specified ID list ordered by Created.
        /// </summary>
        /// <param name="lstDeployPackageFileIDs"></param>
        /// <returns>Returns the List of objects matching the specified IDs</returns>
        public List<DeployPackageFileBag> GetDeployPackageFiles(List<int> lstDeployPackageFileIDs)
        {
            // The helper's output is appended directly after IN, so it must produce the complete
            // value list for that clause.
            string strBuilding = BuildWhereInSQLString(lstDeployPackageFileIDs);
            m_strSQL = "SELECT dpf.*, dpfd.* FROM deploy_package_file dpf " +
                          " LEFT JOIN deploy_package_file_deploy_package_file_destination reldpf ON reldpf.deploy_package_file_id = dpf.deploy_package_file_id " +
                          " LEFT JOIN deploy_package_file_destination dpfd ON reldpf.deploy_package_file_destination_id = dpfd.deploy_package_file_destination_id " +
                          " WHERE dpf.deploy_package_file_id IN " + strBuilding +
                          " ORDER BY dpf.deploy_package_file_id, dpf.created";
            return m_Execute();
        }

        /// <summary>
        /// Gets a DeployPackageFile according to specified ID.
        /// </summary>
        /// <param name="iDeployPackageFileID"></param>
        /// <returns></returns>
        public DeployPackageFileBag GetDeployPackageFile(int iDeployPackageFileID)
        {
            DeployPackageFileBag bag = null;
            m_strSQL = "SELECT dpf.*, dpfd.* FROM deploy_package_file dpf " +
                          " LEFT JOIN deploy_package_file_deploy_package_file_destination reldpf ON reldpf.deploy_package_file_id = dpf.deploy_package_file_id " +
                          " LEFT JOIN deploy_package_file_destination dpfd ON reldpf.deploy_package_file_destination_id = dpfd.deploy_package_file_destination_id " +
                          " WHERE dpf.deploy_package_file_id = " + iDeployPackageFileID +
                          " ORDER BY dpf.deploy_package_file_id, dpf.created";
            List<DeployPackageFileBag> lst_bags = m_Execute();
            // Since m_Execute collapses joined rows to one bag per file ID, a single-ID query
            // yields zero or one bag; zero leaves the result null.
            if (lst_bags.Count == 1)
            {
                bag = lst_bags[0];
            }
            return bag;
        }

        

        private List<DeployPackageFileBag> m_Execute()
        {
            List<DeployPackageFileBag> lstBags = new List<DeployPackageFileBag>();
            List<int> lstAddedDeployPackageFileIDs = new List<int>();
            foreach (IDataReader reader in this.Execute())
            {
                int iDeployPackageFileID = GetInteger("deploy_package_file_id");
                // A file with two destinations comes back as two rows, e.g. ID 7 twice; the second
                // row is skipped, so the bag carries the destination columns of whichever joined
                // row arrives first, and ordering by ID and created does not decide between them
                // because both rows share the file's created value. Rows whose ID is not positive
                // are dropped.
                if (iDeployPackageFileID > 0 && !lstAddedDeployPackageFileIDs.Contains(iDeployPackageFileID))
                {
                    string strSource = GetString("source_file_path");
                    string strDestinationRootDirPath = GetString("destination_root_directory_path");
                    string strDestinationRootRelativeFilePath = GetString("destination_root_relative_file_path");
                    bool bCopied = GetBool("copied");
                    bool bExistedInitially = GetBool("existed_initially");
                    int iRefCount = GetInteger("ref_count");
                    lstBags.Add(new DeployPackageFileBag(iDeployPackageFileID, strSource, strDestinationRootDirPath, strDestinationRootRelativeFilePath, bCopied, bExistedInitially, iRefCount));
                    lstAddedDeployPackageFileIDs.Add(iDeployPackageFileID);
                }
            }
            return lstBags;
        }

        #region DAOBase Members

        protected override string GetSqlCommand()
        {
            return m_strSQL;
        }

        #endregion
    }
}
