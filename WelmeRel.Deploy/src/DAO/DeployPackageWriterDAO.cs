/*
 * Writes deploy package records: the deploy_package row, the files it installs, the destinations
 * those files land on, the links between files and destinations, and its dependencies. Most
 * methods run a single UPDATE or DELETE built from escaped values. The multi-statement methods
 * wrap their statements, plus a final Update of pending DataSet changes, in an AutoTransaction and
 * commit only at the end. RegisterDeployPackage is the main path: it finds or creates the package
 * row, then rebuilds its file, link and dependency rows from a DeployPackageBag, reusing a
 * destination row when one already points at the same path. The copied-flag list methods raise and
 * lower ref_count on destination rows, and a shared statement removes orphaned destinations after
 * file or package deletes.
 */
using System;
using System.Collections.Generic;
using Privitix.DAO;
using System.Data;
using NLog;

namespace WelmeRel.Deploy.DAO
{
    public class DeployPackageWriterDAO : DAOList
    {
        static private Logger m_nlog = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Loads deploy_package as the base table and adds the file, destination, link and
        /// dependency tables, so that RegisterDeployPackage can add new rows to each of them.
        /// </summary>
        public DeployPackageWriterDAO() :
            base("deploy_package")
        {
            AddTable("deploy_package_file");

            AddTable("deploy_package_file_destination");

            AddTable("deploy_package_file_deploy_package_file_destination");

            AddTable("deploy_package_dependency");

            // New rows in these three tables get local keys counting down from -1 (-1, -2, ...),
            // which keeps them apart from IDs at or above zero loaded from the database. The link
            // table gets no such setting, because its rows are added with both IDs set explicitly.
            DataSet.Tables["deploy_package_file"].Columns["deploy_package_file_id"].AutoIncrement = true;
            DataSet.Tables["deploy_package_file"].Columns["deploy_package_file_id"].AutoIncrementSeed = -1;
            DataSet.Tables["deploy_package_file"].Columns["deploy_package_file_id"].AutoIncrementStep = -1;
            DataSet.Tables["deploy_package_file_destination"].Columns["deploy_package_file_destination_id"].AutoIncrement = true;
            DataSet.Tables["deploy_package_file_destination"].Columns["deploy_package_file_destination_id"].AutoIncrementSeed = -1;
            DataSet.Tables["deploy_package_file_destination"].Columns["deploy_package_file_destination_id"].AutoIncrementStep = -1;
            DataSet.Tables["deploy_package_dependency"].Columns["deploy_package_dependency_id"].AutoIncrement = true;
            DataSet.Tables["deploy_package_dependency"].Columns["deploy_package_dependency_id"].AutoIncrementSeed = -1;
            DataSet.Tables["deploy_package_dependency"].Columns["deploy_package_dependency_id"].AutoIncrementStep = -1;
        }

        /// <summary>
        /// The items of this list are deploy_package rows.
        /// </summary>
        protected override Type GetItemType()
        {
            return typeof(DeployPackageItemDAO);
        }

        /// <summary>
        /// DAO of one deploy_package row.
        /// </summary>
        public class DeployPackageItemDAO : DAOItem
        {
            public DeployPackageItemDAO() : base("deploy_package")
            {
            }

            /// <summary>
            /// Loads the single deploy_package row whose key equals iID. An unknown ID loads
            /// nothing.
            /// </summary>
            public override void LoadByID(int iID)
            {
                Fill("SELECT * FROM deploy_package WHERE deploy_package_id = " + iID);
            }
        }

        /// <summary>
        /// Matches by name and namespace rather than by ID, so every row with that pair is updated,
        /// including rows marked deleted. The enum is stored as its integer value.
        /// </summary>
        public void SetDeployPackageInstallStatus(string strDeployPackageName, string strDeployPackageNamespace, InstallStatus installStatus)
        {
            int installStatusInt = (int)installStatus;
            string sql = 
                  "UPDATE deploy_package " +
                  "SET install_status = " + installStatusInt + " " + 
                  "WHERE name = '" + DAOBase.EscapeString(strDeployPackageName) + "' " + 
                  "AND namespace = '" + DAOBase.EscapeString(strDeployPackageNamespace) + "'";
            ExecuteNonQuery(sql);
        }

        /// <summary>
        /// Sets one column of the package with the given ID. An ID that has no row updates nothing
        /// and raises no error.
        /// </summary>
        public void SetDeployPackageServerVersion(int iDeployPackageID, string strDeployPackageServerVersion)
        {
            string sql = 
                  "UPDATE deploy_package " + 
                  "SET server_version = '" + DAOBase.EscapeString(strDeployPackageServerVersion) + "' " + 
                  "WHERE deploy_package_id = " + iDeployPackageID;
            ExecuteNonQuery(sql);
        }

        /// <summary>
        /// Follows the same single-column pattern as SetDeployPackageServerVersion, writing
        /// package_version.
        /// </summary>
        public void SetDeployPackagePackageVersion(int iDeployPackageID, string strDeployPackagePackageVersion)
        {
            string sql = 
                  "UPDATE deploy_package " +
                  "SET package_version = '" + DAOBase.EscapeString(strDeployPackagePackageVersion) + "' " + 
                  "WHERE deploy_package_id = " + iDeployPackageID;
            ExecuteNonQuery(sql);
        }

        /// <summary>
        /// Follows the same single-column pattern, writing repository_url.
        /// </summary>
        public void SetDeployPackageRepositoryUrl(int iDeployPackageID, string strRepositoryUrl)
        {
            string sql = 
                  "UPDATE deploy_package " +
                  "SET repository_url = '" + DAOBase.EscapeString(strRepositoryUrl) + "' " + 
                  "WHERE deploy_package_id = " + iDeployPackageID;
            ExecuteNonQuery(sql);
        }

        /// <summary>
        /// A null description is stored as an empty string. The text is cut to its first 255
        /// characters before escaping, so escaping lengthens only the SQL literal and not the
        /// stored value. For example, a 300-character description keeps characters 0 to 254.
        /// </summary>
        public void SetDeployPackageDescription(int iDeployPackageID, string strDescription)
        {
            if (strDescription == null)
            {
                strDescription = "";
            }

            string sql = 
                  "UPDATE deploy_package " +
                  "SET description = '" + DAOBase.EscapeString(m_TruncateToMaxLength(strDescription, 255)) + "' " + 
                  "WHERE deploy_package_id = " + iDeployPackageID;
            ExecuteNonQuery(sql);
        }

        /// <summary>
        /// Null also becomes an empty string here, but unlike the description, the notes are
        /// written at full length.
        /// </summary>
        public void SetDeployPackageInstallNotes(int iDeployPackageID, string strInstallNotes)
        {
            if (strInstallNotes == null)
            {
                strInstallNotes = "";
            }

            string sql =
                  "UPDATE deploy_package " +
                  "SET install_notes_text = '" + DAOBase.EscapeString(strInstallNotes) + "' " + 
                  "WHERE deploy_package_id = " + iDeployPackageID;
            ExecuteNonQuery(sql);
        }

        /// <summary>
        /// This is a soft delete: rows stay in the table with deleted = 1. They are matched by
        /// config_file_path through LIKE, so more than one row can be marked. RegisterDeployPackage
        /// resets the flag to false when the same name and namespace are registered again.
        /// </summary>
        public void MarkDeployPackageAsDeleted(string strPath)
        {
            if (strPath == null)
            {
                throw new ArgumentException("strPath can not be null");
            }

            string sql = "UPDATE deploy_package SET deleted = 1 WHERE config_file_path LIKE '" + DAOBase.EscapeLike(strPath) + "'";
            ExecuteNonQuery(sql);
        }

        /// <summary>
        /// Applies the same soft delete, keyed by name and namespace, which is the pair
        /// RegisterDeployPackage uses to find a package.
        /// </summary>
        public void MarkDeployPackageAsDeleted(DeployPackageBag deployPackageBag)
        {
            if (deployPackageBag == null)
            {
                throw new ArgumentException("deployPackageFileBag can not be null");
            }

            string sql = "UPDATE deploy_package SET deleted = 1 WHERE name = '" + DAOBase.EscapeString(deployPackageBag.Name) + "' AND namespace = '" + DAOBase.EscapeString(deployPackageBag.Namespace) + "'";
            ExecuteNonQuery(sql);
        }

        /// <summary>
        /// Removes every file row of the package and then, in the same transaction, every
        /// destination row no longer linked to any file. The orphan statement runs second so that
        /// it sees the state left by the file delete. Destination rows shared with other packages
        /// remain as long as a link to them remains.
        /// </summary>
        public void DeleteDeployPackageFiles(int iDeployPackageID)
        {
            string sql = "DELETE FROM deploy_package_file WHERE deploy_package_id = " + iDeployPackageID;

            // The deploy_package_file entry are being deleted so we need to delete all orphaned deploy_package_file_destination
            string sqlDeleteForDeployPackageFilesDestination = m_GetDeleteOrphanedDeployPackageFilesDestinationSQL();

            using (AutoTransaction transaction = new AutoTransaction())
            {
                ExecuteNonQuery(sql);
                ExecuteNonQuery(sqlDeleteForDeployPackageFilesDestination);
                // Update flushes any pending DataSet changes inside the same transaction, before
                // Commit.
                Update();
                transaction.Commit();
            }
        }

        /// <summary>
        /// Hard-deletes the package row and then runs the same orphaned-destination cleanup; unlike
        /// MarkDeployPackageAsDeleted, nothing is kept. No statement here deletes the package's
        /// file or dependency rows directly.
        /// </summary>
        public void DeleteDeployPackage(int iDeployPackageID)
        {
            string sql = "DELETE FROM deploy_package WHERE deploy_package_id = " + iDeployPackageID;
          
            // The deploy_package_file entry are being deleted so we need to delete all orphaned deploy_package_file_destination
            string sqlDeleteForDeployPackageFilesDestination = m_GetDeleteOrphanedDeployPackageFilesDestinationSQL();

            using (AutoTransaction transaction = new AutoTransaction())
            {
                ExecuteNonQuery(sql);
                ExecuteNonQuery(sqlDeleteForDeployPackageFilesDestination);
                Update();
                transaction.Commit();
            }
        }

        /// <summary>
        /// Sets or clears copied for one file, using the bag's ID, without touching ref_count,
        /// unlike the two list methods below.
        /// </summary>
        public void MarkDeployPackageFileCopied(DeployPackageFileBag deployPackageFileBag, bool bCopied)
        {
            if (deployPackageFileBag == null)
            {
                throw new ArgumentException("deployPackageFileBag can not be null");
            }
      
            int iCopied = bCopied ? 1 : 0;
            string sql = "UPDATE deploy_package_file SET copied = " + iCopied + " WHERE deploy_package_file_id = " + deployPackageFileBag.ID;
            ExecuteNonQuery(sql);
        }

        /// <summary>
        /// Marks the listed files as copied and adds one to the ref_count of each destination
        /// linked to them, both in one transaction. An empty list does nothing and opens no
        /// transaction.
        /// </summary>
        public void SetDeployPackageFilesCopiedIncreaseRefCount(List<int> lstDeployedPackageFileIDs)
        {
            if (lstDeployedPackageFileIDs == null)
            {
                throw new ArgumentException("lstDeployPackageFileIDs can not be null");
            }

            if (lstDeployedPackageFileIDs.Count > 0)
            {
                using (AutoTransaction transaction = new AutoTransaction())
                {
                    // One IN list serves both statements, so both act on the same IDs.
                    string whereInString = DAOBase.BuildWhereInSQLString<int>(lstDeployedPackageFileIDs);

                    // Set the copied flag
                    string sqlCopiedFlag = "UPDATE deploy_package_file SET copied = 1 WHERE deploy_package_file_id IN " + whereInString;
                    ExecuteNonQuery(sqlCopiedFlag);

                    // Increase ref counts
                    string sqlRefCount = "UPDATE deploy_package_file_destination SET ref_count = ref_count" + " + 1 WHERE deploy_package_file_destination_id IN (SELECT deploy_package_file_destination_id FROM deploy_package_file_deploy_package_file_destination dpfrel " + " INNER JOIN deploy_package_file dpf ON dpfrel.deploy_package_file_id = dpf.deploy_package_file_id WHERE dpf.deploy_package_file_id IN " + whereInString + ")";
                    // The increment ignores the previous copied value, so each call adds one
                    // again. A destination counts once per call even when several listed files
                    // link to it. For example, if files 4 and 7 both link to destination 12, then
                    // 12 appears twice in the subquery, but the IN test updates row 12 once, so
                    // its ref_count rises by 1.
                    ExecuteNonQuery(sqlRefCount);
                    Update();
                    transaction.Commit();
                }
            }
        }

        /// <summary>
        /// Reverses the method above. It lowers the ref_count of destinations linked to listed
        /// files that are still copied, then clears copied on all of them. An empty list does
        /// nothing.
        /// </summary>
        public void SetDeployPackageFilesNotCopiedDecreaseRefCount(List<int> lstDeployPackageFileIDs)
        {
            if (lstDeployPackageFileIDs == null)
            {
                throw new ArgumentException("lstDeployPackageFileIDs can not be null");
            }

            if (lstDeployPackageFileIDs.Count > 0)
            {
                using (AutoTransaction transaction = new AutoTransaction())
                {
                    string whereInString = DAOBase.BuildWhereInSQLString<int>(lstDeployPackageFileIDs);

                    // Decrease ref counts
                    string sqlRefCount = "UPDATE deploy_package_file_destination SET ref_count = ref_count" + " - 1 WHERE deploy_package_file_destination_id IN (SELECT deploy_package_file_destination_id FROM deploy_package_file_deploy_package_file_destination dpfrel " + " INNER JOIN deploy_package_file dpf ON dpfrel.deploy_package_file_id = dpf.deploy_package_file_id WHERE dpf.copied = 1 AND dpf.deploy_package_file_id IN " + whereInString + ")";
                    // This must run before the flag is cleared. The subquery picks only files with
                    // copied = 1, so clearing first would leave every count unchanged. A listed
                    // file that is already not copied lowers nothing, so one file cannot drop a
                    // count twice. As with the increment, a destination shared by several listed
                    // files drops by 1 per call.
                    ExecuteNonQuery(sqlRefCount);

                    // Clear the copied flag
                    string sqlCopiedFlag = "UPDATE deploy_package_file SET copied = 0 WHERE deploy_package_file_id IN " + whereInString;
                    // The flag is cleared for every listed ID, including files that were not
                    // copied.
                    ExecuteNonQuery(sqlCopiedFlag);
                    
                    Update();
                    transaction.Commit();
                }
            }
        }

        /// <summary>
        /// Moves one destination to a new root. Only rows whose root and relative path both match
        /// are rewritten, so moving a whole installation directory takes one call per relative file
        /// path. A null argument throws before the transaction starts.
        /// </summary>
        public void UpdateDestinationRootDirectoryPath(string strDestinationRootDirectoryPath, string strDestinationRootRelativeFilePath, string strNewDestinationRootDirectoryPath)
        {
            // Check input parameters
            if (strDestinationRootDirectoryPath == null)
            {
                throw new ArgumentException("strDestinationRootDirectoryPath can not be null");
            }

            if (strDestinationRootRelativeFilePath == null)
            {
                throw new ArgumentException("strDestinationRootRelativeFilePath can not be null");
            }

            if (strNewDestinationRootDirectoryPath == null)
            {
                throw new ArgumentException("strNewDestinationRootDirectoryPath can not be null");
            }

            using (AutoTransaction transaction = new AutoTransaction())
            {
                string sql = "UPDATE deploy_package_file_destination SET destination_root_directory_path = '" + DAOBase.EscapeString(strNewDestinationRootDirectoryPath) + "' WHERE destination_root_directory_path = '" + DAOBase.EscapeString(strDestinationRootDirectoryPath) + "' AND destination_root_relative_file_path = '" + DAOBase.EscapeString(strDestinationRootRelativeFilePath) + "'";
                ExecuteNonQuery(sql);
                Update();
                transaction.Commit();
            }
        }

        /// <summary>
        /// Takes file IDs, not destination IDs, and sets existed_initially on each destination
        /// linked to those files. An empty list does nothing, and this method only ever sets the
        /// flag to 1.
        /// </summary>
        public void SetDeployPackageFileDestinationExistedInitally(List<int> lstDeployPackageFileIDs)
        {
            if (lstDeployPackageFileIDs.Count > 0)
            {
                using (AutoTransaction transaction = new AutoTransaction())
                {
                    string whereInString = DAOBase.BuildWhereInSQLString<int>(lstDeployPackageFileIDs);

                    string sql = "UPDATE deploy_package_file_destination SET existed_initially = 1 WHERE deploy_package_file_destination_id IN (SELECT deploy_package_file_destination_id FROM deploy_package_file_deploy_package_file_destination dpfrel  INNER JOIN deploy_package_file dpf ON dpfrel.deploy_package_file_id = dpf.deploy_package_file_id WHERE dpf.deploy_package_file_id IN " + whereInString + ")";
                    ExecuteNonQuery(sql);
                    Update();
                    transaction.Commit();
                }
            }
        }

        /// <summary>
        /// Finds the package by name and namespace, then, inside one transaction, clears its
        /// deleted flag, writes metadata if the package is new, and rebuilds its file, link and
        /// dependency rows from the bag. For a package already in the table, only deleted and
        /// config_file_path change on its own row. Versions, description and the other metadata
        /// keep their stored values; the setters above change them. If any step throws, Commit is
        /// not reached.
        /// </summary>
        public void RegisterDeployPackage(DeployPackageBag deployPackageBag)
        {
            if (deployPackageBag == null)
            {
                throw new ArgumentException("Deploy package bag can not be null");
            }

            // Clear drops rows left from earlier calls on this instance, so IsBaseEmpty and the
            // reads below see only this package.
            Clear();
            Fill("SELECT * FROM deploy_package WHERE name = '" + DAOBase.EscapeString(deployPackageBag.Name) + "' AND namespace = '" + DAOBase.EscapeString(deployPackageBag.Namespace) + "'");

            bool bRegisterInDatabase = false;

            bool bDeployPackageMetaData = false;

            string strCurrentPackageVersion = null;
            if (IsBaseEmpty)
            {
                m_nlog.Info("Registering new deploy package {0}", deployPackageBag);
                bRegisterInDatabase = true;
                bDeployPackageMetaData = true;
            }
            else
            {
                // A non-null stored version only selects the update log message below.
                strCurrentPackageVersion = GetString("deploy_package", "package_version");
                bRegisterInDatabase = true;
           }

            if (bRegisterInDatabase)
            {
                using (AutoTransaction transaction = new AutoTransaction())
                {
                    if (strCurrentPackageVersion == null)
                    {
                        m_nlog.Info("Inserting new deploy package {0} package version {1}", deployPackageBag, deployPackageBag.PackageVersionString);
                    }
                    else
                    {
                        m_nlog.Trace("Updating deploy package {0} to 'not deleted'", deployPackageBag);
                    }

                    SetBool("deploy_package", "deleted", false);
                    SetString("config_file_path", deployPackageBag.ConfigFilePath);

                    if (bDeployPackageMetaData)
                    {
                        // Metadata is written only for a new package. The description is cut to
                        // 255 characters, as in SetDeployPackageDescription, and optional values
                        // that are null are left unset.
                        SetInteger("deploy_package", "install_status", (int)(deployPackageBag.InstallStatus));
                        SetString("deploy_package", "name", deployPackageBag.Name);
                        SetString("deploy_package", "namespace", deployPackageBag.Namespace);
                        SetString("deploy_package", "category", deployPackageBag.Category);
                        if (deployPackageBag.Description != null)
                        {
                            SetString("deploy_package", "description", m_TruncateToMaxLength(deployPackageBag.Description, 255));
                        }

                        if (deployPackageBag.InstallNotes != null)
                        {
                            SetString("deploy_package", "install_notes_text", (deployPackageBag.InstallNotes));
                        }

                        if (deployPackageBag.ConfigFilePath != null)
                        {
                            SetString("deploy_package", "config_file_path", (deployPackageBag.ConfigFilePath));
                        }

                        SetString("deploy_package", "package_version", deployPackageBag.PackageVersionString);

                        if (deployPackageBag.ServerVersionString != null)
                        {
                            SetString("deploy_package", "server_version", deployPackageBag.ServerVersionString);
                        }

                        if (deployPackageBag.RepositoryUrl != null)
                        {
                            SetString("deploy_package", "repository_url", deployPackageBag.RepositoryUrl);
                        }
                    }

                    // Saves the package row so that its deploy_package_id can be read and used as
                    // the owner key of every child row below.
                    Update();

                    int iDeployPackageID = GetInteger("deploy_package", "deploy_package_id");

                    string sqlDeleteD_P_F = "DELETE FROM deploy_package_file WHERE deploy_package_id = " + iDeployPackageID;

                    // The deploy_package_file entry are being deleted so we need to delete all orphaned deploy_package_file_destination
                    string sqlDeleteForDeployPackageFilesDestination = m_GetDeleteOrphanedDeployPackageFilesDestinationSQL();

                    // File rows are replaced rather than merged. The old rows are deleted, and the
                    // orphan cleanup drops destinations no longer linked anywhere, before the
                    // bag's files are added.
                    ExecuteNonQuery(sqlDeleteD_P_F);
                    ExecuteNonQuery(sqlDeleteForDeployPackageFilesDestination);

                    // If the bag has no files, the package ends up with no file rows.
                    if (deployPackageBag.DeployPackageFiles != null && deployPackageBag.DeployPackageFiles.Count > 0)
                    {
                        Fill("SELECT * FROM deploy_package_file WHERE deploy_package_id = " + iDeployPackageID, "deploy_package_file");

                        if (DataSet.Tables["deploy_package_file"].Rows.Count == 0) // Make sure that the delete query above has succeeded
                        {
                            foreach (DeployPackageFileBag deployPackageFileBag in deployPackageBag.DeployPackageFiles)
                            {
                                DataRow dataRowFile = DataSet.Tables["deploy_package_file"].NewRow();
                                SetInteger(dataRowFile, "deploy_package_id", iDeployPackageID);
                                SetBool(dataRowFile, "copied", deployPackageFileBag.Copied);
                                SetString(dataRowFile, "source_file_path", deployPackageFileBag.SourceFilePath);

                                DataSet.Tables["deploy_package_file"].Rows.Add(dataRowFile);
                            }
                            // Saves all new file rows in one Update. The table is then re-read so
                            // that the link rows take their file IDs from rows loaded from the
                            // database.
                            Update();

                            Fill("SELECT * FROM deploy_package_file WHERE deploy_package_id = " + iDeployPackageID, "deploy_package_file");

                            // Fill "deploy_package_file" and "deploy_package_file_destination" and "deploy_package_file_deploy_package_file_destination" rows. The two first tables are storing the file records, linking the destination and the source, whereas the last is the link between the two first.
                            foreach (DeployPackageFileBag deployPackageFileBag in deployPackageBag.DeployPackageFiles)
                            {
                                // Set the deploy_package_file_destination tables, check if there is an entry in the database with the requested combination of destination_root_directory_path and destination_root_relative_file_path
                                string sqlDestinationFileData = "SELECT * FROM deploy_package_file_destination WHERE destination_root_directory_path = '" + DAOBase.EscapeString(deployPackageFileBag.DestinationRootDirectoryPath) + "' AND destination_root_relative_file_path = '" + DAOBase.EscapeString(deployPackageFileBag.DestinationRootRelativeFilePath) + "'";
                                // Looks up a destination by the exact pair of root directory and
                                // relative path. A match can already exist because another package
                                // installs a file to the same place.
                                Fill(sqlDestinationFileData, "deploy_package_file_destination");

                                if (DataSet.Tables["deploy_package_file_destination"].Rows.Count == 1) // A row defining this file destination already exists, use it
                                {
                                    DataRow destinationDataRow = DataSet.Tables["deploy_package_file_destination"].Rows[0];
                                    // An existing destination keeps its stored ref_count and
                                    // existed_initially. The bag's values are used only when a
                                    // destination is created.
                                    int iDestinationDataRowID = GetInteger("deploy_package_file_destination_id", destinationDataRow);

                                    // Find the file entry belonging to the requested file and update the relationship table
                                    foreach (DataRow fileDataRow in DataSet.Tables["deploy_package_file"].Rows)
                                    {
                                        // Source paths are compared with ordinal, case-sensitive
                                        // Equals. This loop has no break, so every file row of the
                                        // package with this source path is linked to the existing
                                        // destination.
                                        string strFileSourcePath = GetString("source_file_path", fileDataRow);
                                        if (strFileSourcePath.Equals(deployPackageFileBag.SourceFilePath))
                                        {
                                            int iFileDataRowID = GetInteger("deploy_package_file_id", fileDataRow);
                                            DataRow dprel = DataSet.Tables["deploy_package_file_deploy_package_file_destination"].NewRow();
                                            SetInteger(dprel, "deploy_package_file_id", iFileDataRowID);
                                            SetInteger(dprel, "deploy_package_file_destination_id", iDestinationDataRowID);
                                            DataSet.Tables["deploy_package_file_deploy_package_file_destination"].Rows.Add(dprel);

                                            // Update
                                            Update();
                                        }
                                    }
                                }
                                else if (DataSet.Tables["deploy_package_file_destination"].Rows.Count == 0) // No file entry for this file destination, need to insert a new one in the database
                                {
                                    // A new destination takes existed_initially and ref_count from
                                    // the bag. It is saved at once so that its ID can be read
                                    // before the link row is built.
                                    DataRow dataRowFileDestination = DataSet.Tables["deploy_package_file_destination"].NewRow();
                                    SetString(dataRowFileDestination, "destination_root_directory_path", deployPackageFileBag.DestinationRootDirectoryPath);
                                    SetString(dataRowFileDestination, "destination_root_relative_file_path", deployPackageFileBag.DestinationRootRelativeFilePath);

                                    // For XE packages this flag is loaded from config file but the context causes preservation instead of overwriting on disk update. Here we want to set true if a file has existed at some point after or during installation
                                    SetBool(dataRowFileDestination, "existed_initially", deployPackageFileBag.DestinationExistedInitially);
                                    SetInteger(dataRowFileDestination, "ref_count", deployPackageFileBag.DestinationRefCount);

                                    DataSet.Tables["deploy_package_file_destination"].Rows.Add(dataRowFileDestination);
                                    Update();

                                    int iDataRowFileDestinationId = GetInteger("deploy_package_file_destination_id", dataRowFileDestination);

                                    // Loop through the deploy_package_file tables to find the entry for the source file
                                    foreach (DataRow fileDataRow in DataSet.Tables["deploy_package_file"].Rows)
                                    {
                                        string strFileSourcePath = GetString("source_file_path", fileDataRow);
                                        if (strFileSourcePath.Equals(deployPackageFileBag.SourceFilePath))
                                        {
                                            int iDatarowFileId = GetInteger("deploy_package_file_id", fileDataRow);

                                            // Link between the file entry and the file destination
                                            DataRow dprel = DataSet.Tables["deploy_package_file_deploy_package_file_destination"].NewRow();
                                            SetInteger(dprel, "deploy_package_file_id", iDatarowFileId);
                                            SetInteger(dprel, "deploy_package_file_destination_id", iDataRowFileDestinationId);
                                            DataSet.Tables["deploy_package_file_deploy_package_file_destination"].Rows.Add(dprel);
                                            Update(); 

                                            // Stops at the first file row with this source path,
                                            // unlike the existing-destination branch, which links
                                            // every match.
                                            break;
                                        }
                                    }
                                }
                                else // >1 file row for this destination path, it should never happen, due to constraints of the file database. If this error occurres either the file database has important constraint errors, or a file has been tampered with
                                {
                                    string strError = "Error registering deploy package " + deployPackageBag.Name +" because there exists multiple database rows with the same destination file " + deployPackageFileBag.DestinationRootDirectoryPath + " + " + deployPackageFileBag.DestinationRootRelativeFilePath +" . This is a integrity error that could be the result of a manual database update of deploy package files, possibly because of an installation directory change. Please check if the same plugins has been installed in different installation directories but currently have the same destination_root_directory_path and destination_root_relative_file_path. The database table deploy_package_file_destination must have a unique combination of destination_root_directory_path and destination_root_relative_file_path in order to preserve file reference count.";
                                    m_nlog.Error(strError);
                                    // The throw happens inside the transaction, so Commit below is
                                    // not reached.
                                    throw new DeployOperationException(strError);
                                }
                            }

                            // The final Update saves any changes still pending in the DataSet.
                            Update();
                        }
                        else
                        {
                            // Reached when the re-read after the delete still finds file rows for
                            // the package. Registration stops here, before any file, link or
                            // dependency row is added.
                            string strError = string.Format("The query to delete deploy package files did not succeed for deploy package {0} having ID {1}", deployPackageBag.Name, iDeployPackageID);
                            throw new DeployOperationException(strError);
                        }
                    }

                    // Dependencies are replaced too: all rows owned by this package are deleted
                    // first, and a bag without dependencies leaves none.
                    ExecuteNonQuery("DELETE FROM deploy_package_dependency WHERE owner_deploy_package_id = " + iDeployPackageID);

                    if (deployPackageBag.DeployPackageDependencies != null && deployPackageBag.DeployPackageDependencies.Count > 0)
                    {
                        foreach (DeployPackageDependency deployPackageDependency in deployPackageBag.DeployPackageDependencies)
                        {
                            // Each dependency keeps its name, namespace, version bounds and
                            // only_if_exists flag as given. The rows are saved together by the
                            // Update below.
                            DataRow dataRow = DataSet.Tables["deploy_package_dependency"].NewRow();
                            SetInteger(dataRow, "owner_deploy_package_id", iDeployPackageID);
                            SetString(dataRow, "name", deployPackageDependency.Name);
                            SetString(dataRow, "namespace", deployPackageDependency.Namespace);
                            SetString(dataRow, "min_package_version", deployPackageDependency.MinPackageVersion);
                            SetString(dataRow, "max_package_version", deployPackageDependency.MaxPackageVersion);
                            SetBool(dataRow, "only_if_exists", deployPackageDependency.OnlyIfExists);
                            DataSet.Tables["deploy_package_dependency"].Rows.Add(dataRow);
                        }

                        Update();
                    }

                    // Package, files, links and dependencies are committed together in this last
                    // step.
                    transaction.Commit();
                }
            }
        }

        # region Private members

        /// <summary>
        /// Returns null for null, and otherwise the first iMaxLength characters. Math.Min keeps
        /// Substring in range for shorter text. For example, a 10-character string with limit 255
        /// comes back whole, while a 300-character string returns its first 255 characters.
        /// </summary>
        private string m_TruncateToMaxLength(string strTargetString, int iMaxLength)
        {
            string strResult = null;
            if (strTargetString != null)
            {
                strResult = strTargetString.Substring(0, Math.Min(strTargetString.Length, iMaxLength));
            }

            return strResult;
        }

        /// <summary>
        /// Builds a statement that deletes every destination row with no link row, across all
        /// packages and not just the one being changed. A destination shared by two packages
        /// survives while either package still links to it. Callers run it after deleting file or
        /// package rows, inside the same transaction.
        /// </summary>
        private string m_GetDeleteOrphanedDeployPackageFilesDestinationSQL()
        {
            return "DELETE dpfd FROM deploy_package_file_destination dpfd " 
                + "LEFT JOIN deploy_package_file_deploy_package_file_destination dpfrel " 
                + "ON dpfrel.deploy_package_file_destination_id = dpfd.deploy_package_file_destination_id " 
                + "WHERE dpfrel.deploy_package_file_id IS NULL";
        }

        # endregion
    }
}
